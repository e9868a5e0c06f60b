using AppBaseNs.InfrastructureNs;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core;

namespace AppBaseNs.TmServices
{
	public class TmEventProxy : ModelBase
	{
		private readonly TmEventMonitor _owner;

		public TmEventProxy(TmEventMonitor owner, TmEvent ev)
		{
			_owner = owner;
			Event = ev;
			// Starts acked when the event type has no flag in the owner's NeedAckTypes, so those
			// entries never need acknowledging.
			_isLocalAcked = (owner.NeedAckTypes & ev.Type) == 0;
		}

		/// <summary>
		/// An event of a set of the event hub; it stays unacked until the set acknowledges it.
		/// </summary>
		public TmEventProxy(TmEventSet owner, TmEvent ev)
		{
			Event = ev;
		}
		
		public int LocalNum { get; set; }
		public TmEvent Event { get; }

		/// <summary>
		/// Подтверждена локально
		/// </summary>
		private bool _isLocalAcked;
		public bool IsLocalAcked
		{
			get => _isLocalAcked;
			set
			{
				// The notification is raised only on a real change.
				if (_isLocalAcked == value)
					return;

				_isLocalAcked = value;
				NotifyOfPropertyChange(nameof(IsLocalAcked));
			}
		}

		#region                Возможность использования команд

		/// <summary>
		/// Можно ли подтвердить событие локально
		/// </summary>
		public bool CanLocalAck
		{
			get
			{
				return Infrastructure.Instance.UserService.CanAck()
				       && !IsLocalAcked;
			}
		}

		#endregion Возможность использования команд


		/// <summary>
		/// Hashing follows the wrapped event, so proxies over the same event share a hash.
		/// </summary>
		public override int GetHashCode()
		{
			return Event.GetHashCode();
		}
	}
}
