using System.Text.Json.Serialization;

namespace Belbeno.Oik.Web.Shared.Models;

// The command enums travel by name, so the API reads them into its own enums of the same names.

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TmControlCommand
{
    Off = 0,
    On = 1,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TmRegulateCommand
{
    StepDown = 0,
    StepUp = 1,
    Code = 2,
    Value = 3,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TmCommandNormalStatus
{
    None = 0,
    On = 1,
    Off = 2,
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TmToggleFlagCommand
{
    NotSelected = 0,
    Auto,
    Raise,
    Clear,
    Switch,
    Leave,
}
