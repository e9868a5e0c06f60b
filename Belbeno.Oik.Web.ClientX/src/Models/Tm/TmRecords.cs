/*
 * Compact value records keyed by the packed TMA, built from the API's record DTOs with the numeric
 * flags cast to TmFlags; the tags' UpdateValueFromRecord methods apply them.
 */
using Belbeno.Oik.Web.Shared.EndpointModels;

namespace Belbeno.Oik.Web.ClientX.Models.Tm;

public record struct TmStatusRecord(int Tma, int Status, TmFlags Flags, DateTime? ChangeTime)
{
    public static TmStatusRecord CreateFromDto(TmStatusRecordDto dto) =>
        new(dto.Tma, dto.Status, (TmFlags)dto.Flags, dto.ChangeTime);
}

public record struct TmAccumRecord(int Tma, float Value, TmFlags Flags, DateTime? ChangeTime)
{
    public static TmAccumRecord CreateFromDto(TmAccumRecordDto dto) =>
        new(dto.Tma, dto.Value, (TmFlags)dto.Flags, dto.ChangeTime);
}
