/*
 * Declares four interfaces, each exposing only a read-only integer Id property.
 */
namespace AppBaseNs.InfrastructureNs;

public interface IDummyModel
{
    public int Id { get; }
}

public interface IDummyModel1
{
    public int Id { get; }
}

public interface IDummyModel2
{
    public int Id { get; }
}

public interface IDummyModel3
{
    public int Id { get; }
}
