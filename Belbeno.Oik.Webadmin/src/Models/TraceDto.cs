/*
 * Carries a trace target's name, comment, display name, process id and thread id as an
 * ITmServerTraceable, all set only at initialization.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Webadmin.Models;

public class TraceDto : ITmServerTraceable
{
    public string Name { get; init; } = string.Empty;

    public string Comment { get; init; } = string.Empty;

    public string DisplayName { get; init; } = string.Empty;

    public uint ProcessId { get; init; }

    public uint ThreadId { get; init; }
}
