/*
 * Turns one alert DTO from the alerts endpoint into an immutable client-side alert. The private
 * constructor and init-only setters mean CreateFromDto is the only way to build one, and it copies
 * every field straight across except the address, which is parsed. Derived properties are computed
 * on each read from the stored fields: removability, the importance display name and the address
 * kind.
 */
using Belbeno.Oik.Web.ClientX.Util;

using Belbeno.Oik.Web.Shared;
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;

namespace Belbeno.Oik.Web.ClientX.Models.Tm
{
	public class TmAlert
	{
		public byte[] Id { get; private init; } = Array.Empty<byte>();
		public int Importance { get; private init; }
		public string Name { get; private init; } = string.Empty;
		public string Type { get; private init; } = string.Empty;
		public DateTime? OnTime { get; private init; }
		public DateTime? OffTime { get; private init; }
		public string CurrentValueString { get; private init; } = string.Empty;
		public bool IsActive { get; private init; }
		public bool IsUnacked { get; private init; }
		public TmAddr TmAddr { get; private init; }
		public DateTime? CurrentValueTime { get; private init; }
		public DateTime? AckTime { get; private init; }
		public string? AckUser { get; private init; }

		/// <summary>
		/// Removable only when the alert is neither active nor unacknowledged; for example, an
		/// inactive but still unacknowledged alert gives false.
		/// </summary>
		public bool CanRemove => !IsActive && !IsUnacked;
		public string ImportanceName => TmUtil.ImportanceToName(Importance);

		public bool HasTmStatus => TmAddr.Type == TmType.Status;
		public bool HasTmAnalog => TmAddr.Type == TmType.Analog;

		private TmAlert() { }

		public static TmAlert CreateFromDto(AlertsResponse.Dto dto)
		{
			return new TmAlert
			{
				Id = dto.Id,
				Importance = dto.Importance,
				Name = dto.Name,
				Type = dto.Type,
				OnTime = dto.OnTime,
				OffTime = dto.OffTime,
				IsActive = dto.IsActive,
				IsUnacked = dto.IsUnacked,
				CurrentValueString = dto.CurrentValueString,
				TmAddr = TmAddr.Parse(dto.TmAddr, TmType.Unknown),
				CurrentValueTime = dto.CurrentValueTime,
				AckTime = dto.AckTime,
				AckUser = dto.AckUser
			};
		}
	}
}
