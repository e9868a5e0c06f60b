/*
 * Pairs a TmaStruct with a name.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataServices
{
    public class GroupGraphSettingsDto
    {
        public TmaStruct TmaStruct { get; set; }

        public string Name { get; set; }
    }
}
