/*
 * Immutable analog value record, built from its DTO with the raw flags cast to TmFlags.
 */
using System;

using Belbeno.Oik.Web.Shared.EndpointModels;

namespace Belbeno.Oik.Web.ClientX.Models.Tm
{
	public record struct TmAnalogRecord(int Tma, float Value, TmFlags Flags, DateTime? ChangeTime)
	{
		public static TmAnalogRecord CreateFromDto(TmAnalogRecordDto dto)
		{
			return new TmAnalogRecord(dto.Tma, dto.Value, (TmFlags)dto.Flags, dto.ChangeTime);
		}
	}
}
