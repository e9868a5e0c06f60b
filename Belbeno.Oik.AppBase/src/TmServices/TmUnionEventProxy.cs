using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.InfrastructureNs;
using System;
using Tin.Core;

namespace AppBaseNs.TmServices
{
	/// <summary>событие телесигнализации или действие пользователя, упакованное в виде объекта </summary>
	/// <remarks> класс предназначен для вывода в визуальном грид событий, полученных с сервера с помощью ТМ-протокола 
	/// </remarks>
	public class TmUnionEventProxy : ModelBase
	{
		/// <summary>признак "квитированное" для не-квитируемого локально события. 
		/// </summary>
		/// <remarks> 
		/// если "true", то событие не будет участвовать в локальном алгоритме 
		///	определения неквитированного события.
		/// Применяется, например, события с типами BadOikStatus (Ошибка связи с ОИК) и Отслеживание команд 
		/// </remarks>
		private bool _isLocalAcked;

		/// <summary>событие телесигнализации или действие пользователя </summary>
		public TmEvent TmEvent { get; }
		/// <summary> действие пользователя </summary>
		public TmUserAction UserAction { get; }

		/// <summary>true - объект содержит TmEvent(событие телесигнализации) </summary>
		public bool IsTmEvent => TmEvent != null;

		/// <summary>true - объект содержит UserAction (действие пользователя) </summary>
		public bool IsUserAction => UserAction != null;

		/// <summary>Номер в списке (в БД) </summary>
		public int Num => IsTmEvent ? TmEvent.Num : UserAction.Num;

		/// <summary>Номер, сдвинутый влево на 16 бит.
		/// Требуется для оптимизации поиска события для линковки при вставке новых 
		/// событий 
		/// </summary>
		public int UnionNum => IsTmEvent ? TmEvent.Num : (UserAction.Num << 16);

		/// <summary>Номер в списке (в БД) в текстовом формате для показа в визуальном гриде </summary>
		public string NumString => IsTmEvent ? TmEvent.Num.ToString() : ("п-" + UserAction.Num);

		/// <summary> Время события </summary>
		public DateTime? Time => IsTmEvent ? TmEvent.Time : UserAction.Time;

		/// <summary> Текст события </summary>
		public string Text => IsTmEvent ? TmEvent.Text : UserAction.Text;

        /// <summary>Текстовое состояния параметра телесигнализации для показа в визуальном гриде </summary>
		public string StateString => IsTmEvent ? TmEvent.StateString : UserAction.StateString;

		/// <summary>Текстовое представление типа события для показа в визуальном гриде </summary>
		public string TypeString => IsTmEvent ? TmEvent.TypeString : UserAction.TypeString;

		/// <summary>Имя пользователя (если событие связано с действием пользователя) </summary>
		public string Username => IsTmEvent ? TmEvent.Username : UserAction.Username;

		/// <summary>признак "квитированное" для квитируемого события по алгоритму ОИК 
		/// (см. <see cref="TmEvent.NeedAck"/> <see cref="TmEvent.IsAcked"/>) 
		/// </summary>
		public bool IsAcked => IsTmEvent ? TmEvent.IsAcked : UserAction.IsAcked;

		/// <summary> время квитирования (удаление из медленного буфера оперативной АРМ) </summary>
		public DateTime? AckTime => IsTmEvent ? TmEvent.AckTime : UserAction.AckTime;

		/// <summary> имя пользователя, квитировавшего событие  </summary>
		public string AckUser => IsTmEvent ? TmEvent.AckUser : UserAction.AckUser;

		/// <summary> важность события как целое число </summary>
		public int Importance => IsTmEvent ? TmEvent.Importance : UserAction.Importance;

		/// <summary> важность события в текстовом представлении </summary>
		public string ImportanceName => TmEvent.ImportanceToName(Importance);

		/// <summary> аббревиатура важности события </summary>
		public string ImportanceAlias => TmEvent.ImportanceToAlias(Importance);

		/// <summary> важность события в виде флагового значения  </summary>
		public TmEventImportances ImportanceFlag => TmEvent.ImportanceToFlag(Importance);

		/// <summary> пользовательские примечания к событию  </summary>
		public string NoteComment => IsTmEvent ? TmEvent.NoteComment : UserAction.NoteComment;

		/// <summary> время записи примечаний  </summary>
		public DateTime? NoteTime => IsTmEvent ? TmEvent.NoteTime : UserAction.NoteTime;

		/// <summary> Id тега примечаний  </summary>
		public Guid? NoteTagId => IsTmEvent ? TmEvent.NoteTagId : UserAction.NoteTagId;

		/// <summary> имя тега примечаний  </summary>
		public string NoteTagName { get; set; }

		/// <summary> признак наличия примечаний у события  </summary>
		public bool HasNote => !string.IsNullOrEmpty(NoteComment)
			|| NoteTime.HasValue 
			|| NoteTagId.HasValue;

		/// <summary> адрес сигнала, к которому относится событие </summary>
		public string TmAddrString => IsTmEvent ? TmEvent.TmAddrString : UserAction.TmAddrString;

		/// <summary>
		/// True when the wrapped event or user action carries a signal address; only TmEvent
		/// addresses make CanBlockEvents true.
		/// </summary>
		public bool HasTmAddr => IsTmEvent ? TmEvent.HasTmAddr : UserAction.HasTmAddr;

		/// <summary> событие содержит значение параметра ТС </summary>
		public bool HasTmStatus => IsTmEvent ? TmEvent.HasTmStatus : UserAction.HasTmStatus;
		
		/// <summary> CSS класс, специфичный для ТС событий </summary>
		public bool HasTmStatusClass => IsTmEvent && TmEvent.HasTmStatus;

		/// <summary> событие содержит значение параметра ТИ (в UserAction - имя канала) </summary>
		public bool HasTmAnalog => IsTmEvent ? TmEvent.HasTmAnalog : UserAction.HasTmAnalog;

		/// <summary> событие с адресацией, может быть заблокировано </summary>
		public bool CanBlockEvents => IsTmEvent && TmEvent.HasTmAddr;

		/// <summary> User action с прикрепленной карточкой оборудования </summary>
		public bool HasActionPlacard => IsUserAction && (UserAction.Category == TmUserActionCategory.Placard);

		/// <summary> User action с прикрепленной привязкой </summary>
		public bool HasActionBinding => IsUserAction && UserAction.Category == TmUserActionCategory.Binding;

		/// <summary> User action с прикрепленным документом </summary>
		public bool HasActionDocument => IsUserAction && (UserAction.Category == TmUserActionCategory.Change);

		/// <summary> User action с прикрепленным документом или карточкой оборудования </summary>
		public bool HasActionEquipment => HasActionPlacard || HasActionBinding;

		/// <summary> локальный номер, для работы "в уме" </summary>
		public int LocalNum { get; set; }

		/// <summary> Признак квитированного события на стороне клиента </summary>
		/// <remarks> для событий, которые квитируются "из ума" пользователя </remarks>
		public bool IsLocalAcked
		{
			get => _isLocalAcked;
			set
			{
				// Skipping equal values keeps the grid from receiving change notifications that
				// alter nothing.
				if (_isLocalAcked == value)
					return;
				_isLocalAcked = value;
				NotifyOfPropertyChange(nameof(IsLocalAcked));
			}
		}

		/// <summary> Признак, возможности локального квитирования для пользователя </summary>
		public bool CanLocalAck => Infrastructure.Instance.UserService.CanAck() && !IsLocalAcked;

		/// <summary>
		/// Exactly one of TmEvent and UserAction is set by each constructor; every forwarding
		/// property relies on that and throws if the wrapped object is null.
		/// </summary>
		public TmUnionEventProxy(TmEventMonitor owner, TmEvent ev)
		{
			TmEvent = ev;
			// The monitor's NeedAckTypes flags decide local acknowledgement: an event type outside
			// those flags starts as already acked and never counts as unacknowledged locally.
			_isLocalAcked = !owner.NeedAckTypes.HasFlag(ev.Type);
		}

		public TmUnionEventProxy(TmEventMonitor owner, TmUserAction ev)
		{
			UserAction = ev;
			// User actions are never locally acknowledgeable, so they always start as acked.
			_isLocalAcked = true;
		}

		/// <summary>
		/// This and the next constructor leave _isLocalAcked false, so such proxies count as
		/// unacknowledged until IsLocalAcked is set.
		/// </summary>
		public TmUnionEventProxy(TmEvent ev, string tagName = null)
		{
			TmEvent = ev;
			if (!string.IsNullOrEmpty(tagName))
				NoteTagName = tagName;
		}

		public TmUnionEventProxy(TmUserAction ev, string tagName = null)
		{
			UserAction = ev;
			if (!string.IsNullOrEmpty(tagName))
				NoteTagName = tagName;
		}

		/// <summary>
		/// The hash is taken from the wrapped object, so two proxies over the same event or action
		/// hash alike; Equals is not overridden here.
		/// </summary>
		public override int GetHashCode()
		{
			return (TmEvent != null) ?
				TmEvent.GetHashCode() :
				UserAction.GetHashCode();
		}
	}
}
