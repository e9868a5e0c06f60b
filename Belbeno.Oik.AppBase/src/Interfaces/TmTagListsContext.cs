namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// What the user lists documents are opened with and save: the list to select and whether its
    /// values update by themselves.
    /// </summary>
    public class TmTagListsContext
    {
        public Guid Id { get; set; }
        public bool IsAutoUpdateTagsValuesToggled { get; set; }
    }
}
