namespace Belbeno.Oik.Tm.Interfaces
{
    /// <summary>
    /// Действие плаката на топологию. None = 0: по умолчанию плакат на топологию не влияет.
    /// </summary>
    public enum TmPlacardAction
    {
        None,
        Ground,
        Gap,
    }
}
