namespace AppBaseNs.Interfaces
{
    public partial interface IInfrastructure
    {
        /// <summary>The arguments of an external program with their substitutions made, before it is started.</summary>
        string ProcessServiceArguments(string arguments);
    }
}
