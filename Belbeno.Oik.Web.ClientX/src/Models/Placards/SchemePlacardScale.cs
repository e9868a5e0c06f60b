namespace Belbeno.Oik.Web.ClientX.Models.Placards;

/// <summary>A size a placard can be drawn at on a scheme.</summary>
public class SchemePlacardScale
{
    public float Scale { get; }
    public string Name { get; }

    public SchemePlacardScale(float scale, string name)
    {
        Scale = scale;
        Name = name;
    }

    /// <summary>A fresh array on every call: factor 1.2 steps around the normal size.</summary>
    public static IEnumerable<SchemePlacardScale> CreateCollection()
    {
        return new[]
        {
            new SchemePlacardScale(0.69f, "Ещё меньше"),
            new SchemePlacardScale(0.83f, "Меньше"),
            new SchemePlacardScale(1f, "Обычный"),
            new SchemePlacardScale(1.2f, "Больше"),
            new SchemePlacardScale(1.44f, "Ещё больше")
        };
    }
}
