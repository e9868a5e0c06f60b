/*
 * A single flag, HasTmProviders, whose description repeats its own name.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Webadmin.Models
{
    public enum PseudoFlags
    {
        [Description("HasTmProviders")]
        HasTmProviders,
    }
}
