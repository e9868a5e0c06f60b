/*
 * Keeps the summary alert state for one importance level, built from a digest DTO or directly. The
 * state can later be updated in place through TryChangeState, which reports whether anything
 * actually changed.
 */
using Belbeno.Oik.Web.Shared.EndpointModels.Alerts;

namespace Belbeno.Oik.Web.ClientX.Models.Tm
{
	public class TmAlertDigest
	{
		public int Importance { get; }
		public bool IsActive { get; private set; }
		public bool IsActiveUnacked { get; private set; }

		public TmAlertDigest(int importance, bool isActive = false, bool isUnacked = false)
		{
			Importance = importance;
			IsActive = isActive;
			IsActiveUnacked = isUnacked;
		}

		public static TmAlertDigest CreateFromDto(AlertsDigestResponse.Dto dto)
		{
			return new TmAlertDigest(dto.Importance, dto.IsActive, dto.IsActiveUnacked);
		}

		/// <summary>
		/// Each flag is compared on its own, so the result is true if either differs; for example,
		/// going from (true, false) to (true, true) returns true, and the same values return false.
		/// </summary>
		public bool TryChangeState(bool isActive, bool isActiveUnacked)
		{
			bool fChanged = false;

			if (IsActive != isActive)
			{
				IsActive = isActive;
				fChanged = true;
			}

			if (IsActiveUnacked != isActiveUnacked)
			{
				IsActiveUnacked = isActiveUnacked;
				fChanged = true;
			}

			return fChanged;
		}
	}
}
