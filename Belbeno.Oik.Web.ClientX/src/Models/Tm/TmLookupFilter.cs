/*
 * Holds the choices of the status and analog lookup filter, toggles them and resets them to their
 * defaults.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Tm;

/// <summary>The filter of the status and analog lookups.</summary>
public class TmLookupFilter
{
    public int? S2Status { get; set; }
    public TmFlags Flags { get; set; }
    public TmTagFilterTimeOption? ChangeTimeOption { get; set; }
    /// <summary>
    /// IsDefault ignores the minutes. ClearFilter puts them back to 60, the same value these
    /// initialisers give.
    /// </summary>
    public int ChangeTimeMinutes { get; set; } = 60;
    public TmTagFilterTimeOption? UpdateTimeOption { get; set; }
    public int UpdateTimeMinutes { get; set; } = 60;
    public List<int> ClassIdList { get; set; } = new();

    /// <summary>Nothing chosen: the lookup is not run.</summary>
    public bool IsDefault => S2Status is null && Flags == TmFlags.None && ChangeTimeOption is null &&
                             UpdateTimeOption is null && ClassIdList.Count == 0;

    /// <summary>
    /// XOR flips each bit given: toggling LevelA twice returns the flags to None.
    /// </summary>
    public void ToggleFlag(TmFlags flag) => Flags ^= flag;

    public void ToggleClass(int classId)
    {
        // Remove reports whether the id was present, so a toggle removes an id that is in the list
        // and adds one that is not, never making a duplicate.
        if (!ClassIdList.Remove(classId))
        {
            ClassIdList.Add(classId);
        }
    }

    public void ClearFilter()
    {
        S2Status = null;
        Flags = TmFlags.None;
        ChangeTimeOption = null;
        ChangeTimeMinutes = 60;
        UpdateTimeOption = null;
        UpdateTimeMinutes = 60;
        ClassIdList.Clear();
    }
}
