/*
 * Defines the kinds of step and the kinds of comparison; each comparison other than None has its
 * operator symbol as its Description.
 */
using System.ComponentModel;

namespace Belbeno.Oik.Modules.Documents.Documents.SwitchForm {

  public enum SwitchFormStepType {
    Lookup,
    Monitor,
    StopMonitor,
    Switch,
    Message
  }

  public enum SwitchFormCompareType {
    [Description("")]
    None,
    [Description("=")]
    Equal,
    [Description(">")]
    GreaterThan,
    [Description("<")]
    LessThan
  }
}
