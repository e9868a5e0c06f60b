namespace AppBaseNs.ShellServices
{
    /// <summary>The texts a document asks for by id (Document.GetText): the noun of its container.</summary>
    public enum TextId
    {
        CloseWhat,
        ConfirmCloseWhat,
    }
}
