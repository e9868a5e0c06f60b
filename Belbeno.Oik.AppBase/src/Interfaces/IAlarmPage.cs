using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// A page of limit alarms that the shell's OpenAlarmPages brings up: Tag says which kind of TM
    /// points it lists, Filter narrows its list to one address (null: all present alarms).
    /// </summary>
    public interface IAlarmPage : IDocument
    {
        AlarmPageTag Tag { get; }

        TmAddr Filter { get; set; }
    }

    /// <summary>The kind of TM points an alarm page lists.</summary>
    public sealed class AlarmPageTag
    {
        public AlarmPageTag(TmType tmType) => TmType = tmType;

        public TmType TmType { get; }
    }
}
