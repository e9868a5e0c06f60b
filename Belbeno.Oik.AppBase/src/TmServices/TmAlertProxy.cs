/*
 * Wraps a TmAlert for UI binding, with change notification for the alert, its lifespan and an
 * optional sparkline of micro-series. Both constructors go through UpdateAlert, which swaps the
 * alert and recomputes these derived values. Equality hashing uses only the event id.
 */
using System;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using Tin.Core;



namespace AppBaseNs.TmServices; 

public class TmAlertProxy : ModelBase {
	private readonly bool _areMicroSeriesEnabled;
	private TimeSpan? _lifeSpan;

	
	public TmEventElix Id {get;}
	
	public TmAlert Alert {get; private set;}

	public int Num {get;set;}

	
	public string TmAddrString => $"{Alert.TmAddr}";

	/// <summary>
	/// Needs both the user's right to acknowledge and an unacknowledged alert.
	/// </summary>
	public bool CanAck => InfrastructureNs.Infrastructure.Instance.UserService.CanAck() && Alert.IsUnacked;
	


	#region Графики
	public UiServices.SparklineScreen SparklineScreen {get; private set;}

	public bool HasMicroSeries => SparklineScreen?.Points.Count > 0;
	#endregion Графики


	#region ModelBase Property
	public TimeSpan? LifeSpan {
		get => _lifeSpan;
		set => SetPropertyValue(ref _lifeSpan, value, nameof(LifeSpan));
	}
	#endregion ModelBase Property
		
		
	public TmAlertProxy(TmAlert alert, bool areMicroSeriesEnabled) 
		: this(TmEventElix.CreateFromByteArray(alert.Id), alert, areMicroSeriesEnabled)
	{
	}

	public TmAlertProxy(TmEventElix id, TmAlert alert, bool areMicroSeriesEnabled) {
		Id = id;
		_areMicroSeriesEnabled = areMicroSeriesEnabled;

		UpdateAlert(alert);
	}

	/// <summary>
	/// The lifespan runs from OnTime to OffTime, or to now while the alert is still on, and is
	/// recomputed only here. Example: on at 10:00, not off, updated at 10:15 gives 15 minutes.
	/// </summary>
	public void UpdateAlert(TmAlert alert) {
		Alert = alert;
		NotifyOfPropertyChange(() => Alert);

		TimeSpan? lifeSpan = null;
		if (alert.OnTime != null) {
			lifeSpan = (alert.OffTime ?? DateTime.Now).Subtract(alert.OnTime.Value);
		}

		LifeSpan = lifeSpan;


		// The sparkline is created once per proxy. Errors while updating it are ignored, and
		// HasMicroSeries is still notified.
		if (_areMicroSeriesEnabled && Alert.HasTmAnalog) {
			if (SparklineScreen == null) {
				SparklineScreen = new(Interfaces.AppearanceType.DataGrid);
				NotifyOfPropertyChange(() => SparklineScreen);
			}

			try {
				SparklineScreen.UpdateParameters(Alert.AnalogTechParameters);
				SparklineScreen.UpdatePoints(Alert.MicroSeries);
			}
			catch (Exception) {
			}

			NotifyOfPropertyChange(() => HasMicroSeries);
		}
	}


	/// <inheritdoc/>
	public override int GetHashCode() {
		// Hashes only on Id, so proxies for the same event hash alike even after UpdateAlert.
		return Id.GetHashCode();
	}
}
