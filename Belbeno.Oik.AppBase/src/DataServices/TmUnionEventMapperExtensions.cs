/*
 * Flattens a union event proxy into a display DTO, copying time, text, state, type, user,
 * acknowledgement details and importance.
 */
using AppBaseNs.TmServices;

namespace AppBaseNs.DataServices;

public static class TmUnionEventMapperExtensions
{
    public static TmUnionEventDto MapToDto(this TmUnionEventProxy proxy)
    {
        // Num becomes a string through ToString, so the DTO holds text rather than the number.
        return new TmUnionEventDto()
        {
            Num = proxy.Num.ToString(),
            Time = proxy.Time,
            Text = proxy.Text,
            StateString = proxy.StateString,
            TypeString = proxy.TypeString,
            Username = proxy.Username,
            IsAcked = proxy.IsAcked,
            AckTime = proxy.AckTime,
            AckUser = proxy.AckUser,
            Importance = proxy.Importance
        };
    }
}
