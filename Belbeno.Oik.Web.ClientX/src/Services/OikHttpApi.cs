/*
 * Client-side command sender for the server. Each public method turns domain objects into a
 * request model, wraps it in the matching command data object and awaits SendCommand with it.
 * These objects include statuses, analogs, alerts, placards and tags. Tag addresses are sent as
 * strings, mostly from ToShortString, but the two event-blocking methods use ToString. No method
 * returns data, and a few exit without sending anything: RemoveAlerts on an empty list and Ack on
 * a tag that is neither status nor analog.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.Shared.EndpointModels;
using Belbeno.Oik.Web.Shared.EndpointModels.Commands;
using Belbeno.Oik.Web.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Belbeno.Oik.Web.ClientX.Services
{
	public partial class OikHttpApi : IOikHttpApi
	{
		#region Dependencies

		/// <summary>
		/// Фабрика HTTP-клиентов (фабрика — по сути, просто паттерн для класса, который создаёт основные классы)
		/// </summary>
		private readonly IHttpClientFactory _httpClientFactory;
		/// <summary>
		/// These three fields, like the factory above, are readonly, so only the constructor
		/// assigns them.
		/// </summary>
		private readonly ITokenService _tokenService;
		private readonly IEventBus _eventBus;
		private readonly SecurityConfig _securityConfig;

		#endregion

		/// <summary>
		/// Sends one control command for a status address, and overrideScript is copied unchanged
		/// into OverrideControlScript.
		/// </summary>
		public async Task Telecontrol(TmStatus tmStatus, TmControlCommand command, bool overrideScript) {
			TelecontrolData data = new()
			{
				Request = new TelecontrolRequest
				{
					Status = tmStatus.TmAddr.ToShortString(),
					Command = command,
					OverrideControlScript = overrideScript
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The four Teleregulate methods share one request type and differ in Command. Only this
		/// Code variant sets Code, and only the Value variant sets Value, so the step variants
		/// leave both at their defaults.
		/// </summary>
		public async Task TeleregulateByCode(TmAnalog tmAnalog, int code, bool overrideScript) {
			TeleregulateData data = new()
			{
				Request = new TeleregulateRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Command = TmRegulateCommand.Code,
					Code = code,
					OverrideControlScript = overrideScript
				}
			};

			await SendCommand(data);
		}
		public async Task TeleregulateByValue(TmAnalog tmAnalog, float value, bool overrideScript) {
			TeleregulateData data = new()
			{
				Request = new TeleregulateRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Command = TmRegulateCommand.Value,
					Value = value,
					OverrideControlScript = overrideScript
				}
			};

			await SendCommand(data);
		}
		public async Task TeleregulateByStepDown(TmAnalog tmAnalog, bool overrideScript) {
			TeleregulateData data = new()
			{
				Request = new TeleregulateRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Command = TmRegulateCommand.StepDown,
					OverrideControlScript = overrideScript
				}
			};

			await SendCommand(data);
		}
		public async Task TeleregulateByStepUp(TmAnalog tmAnalog, bool overrideScript) {
			TeleregulateData data = new()
			{
				Request = new TeleregulateRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Command = TmRegulateCommand.StepUp,
					OverrideControlScript = overrideScript
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The request carries only the password and no tag address.
		/// </summary>
		public async Task InputTelecontrolPassword(string password) {
			InputTelecontrolPasswordData data = new()
			{
				Request = new InputTelecontrolPasswordRequest
				{
					Password = password
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The single address and single value go into parallel one-element collections, so
		/// position 0 of Statuses pairs with position 0 of Values.
		/// </summary>
		public async Task SetStatus(TmStatus tmStatus, int status) {
			SetStatusesData data = new()
			{
				Request = new SetStatusesRequest
				{
					Statuses = [tmStatus.TmAddr.ToShortString()],
					Values = [status]
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// alsoBlockManually is forwarded as given, and this method does no other processing.
		/// </summary>
		public async Task SwitchStatusManually(TmStatus tmStatus, bool alsoBlockManually) {
			SwitchStatusManuallyData data = new()
			{
				Request = new SwitchStatusManuallyRequest
				{
					Status = tmStatus.TmAddr.ToShortString(),
					AlsoBlockManually = alsoBlockManually
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The time is sent as given, and this method does not convert its DateTime kind.
		/// </summary>
		public async Task SetStatusBackdateManually(TmStatus tmStatus, int status, DateTime time) {
			SetStatusBackdateManuallyData data = new()
			{
				Request = new SetStatusBackdateManuallyRequest
				{
					Status = tmStatus.TmAddr.ToShortString(),
					Value = status,
					Time = time
				}
			};

			await SendCommand(data);
		}
		public async Task SetNormalStatus(TmStatus tmStatus, TmCommandNormalStatus normalStatus) {
			SetNormalStatusData data = new()
			{
				Request = new SetNormalStatusRequest
				{
					Status = tmStatus.TmAddr.ToShortString(),
					NormalStatus = normalStatus
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The flags are cast to their integer value for the request, and command defaults to Auto
		/// when the caller omits it.
		/// </summary>
		public async Task ToggleStatusFlags(TmStatus tmStatus, TmFlags flags, TmToggleFlagCommand command = TmToggleFlagCommand.Auto) {
			ToggleStatusFlagsData data = new()
			{
				Request = new ToggleStatusFlagsRequest
				{
					Status = tmStatus.TmAddr.ToShortString(),
					Flags = (int)flags,
					Command = command
				}
			};

			await SendCommand(data);
		}
		public async Task ToggleAnalogFlags(TmAnalog tmAnalog, TmFlags flags, TmToggleFlagCommand command = TmToggleFlagCommand.Auto) {
			ToggleAnalogFlagsData data = new()
			{
				Request = new ToggleAnalogFlagsRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Flags = (int)flags,
					Command = command
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// This builds the same pairing as SetStatus, one address at position 0 matched with one
		/// value at position 0.
		/// </summary>
		public async Task SetAnalog(TmAnalog tmAnalog, float value) {
			SetAnalogsData data = new()
			{
				Request = new SetAnalogsRequest
				{
					Analogs = [tmAnalog.TmAddr.ToShortString()],
					Values = [value]
				}
			};

			await SendCommand(data);
		}
		public async Task SetAnalogManually(TmAnalog tmAnalog, float value, bool alsoBlockManually) {
			SetAnalogManuallyData data = new()
			{
				Request = new SetAnalogManuallyRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Value = value,
					AlsoBlockManually = alsoBlockManually
				}
			};

			await SendCommand(data);
		}
		public async Task SetAnalogBackdateManually(TmAnalog tmAnalog, float value, DateTime time) {
			SetAnalogBackdateManuallyData data = new()
			{
				Request = new SetAnalogBackdateManuallyRequest
				{
					Analog = tmAnalog.TmAddr.ToShortString(),
					Value = value,
					Time = time
				}
			};

			await SendCommand(data);
		}
		public async Task RemoveAlert(TmAlert alert) {
			RemoveAlertData data = new()
			{
				Request = new RemoveAlertRequest
				{
					Id = alert.Id,
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// An empty list returns at once with no request sent, and a null list throws when Count is
		/// read.
		/// </summary>
		public async Task RemoveAlerts(List<TmAlert> tmAlerts) {
			if (tmAlerts.Count == 0)
				return;

			// Only the alert identifiers are sent, in list order, and duplicates are kept as they
			// are.
			RemoveAlertsData data = new()
			{
				Request = new RemoveAlertsRequest
				{
					Ids = tmAlerts.Select(x => x.Id).ToList()
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The tag is rebuilt from the alert's address and passed to the tag overload, so an alert
		/// whose tag is neither status nor analog is not acknowledged.
		/// </summary>
		public async Task Ack(TmAlert alert) {
			await Ack(TmTag.Create(alert.TmAddr));
		}
		public async Task Ack(TmTag tmTag) {
			AckData data = new()
			{
				Request = new AckRequest()
			};

			// The runtime type decides which one of Statuses or Analogs is filled. Any other tag
			// type returns before SendCommand, so nothing is sent.
			switch (tmTag) {
				case TmStatus:
					data.Request.Statuses = tmTag.TmAddr.ToShortString();
					break;

				case TmAnalog:
					data.Request.Analogs = tmTag.TmAddr.ToShortString();
					break;

				default: return;
			}

			await SendCommand(data);
		}
		/// <summary>
		/// The addresses are comma-joined: two statuses give "a,b", an empty list gives an empty
		/// string, and a null list throws inside Select.
		/// </summary>
		public async Task Ack(List<TmStatus> tmStatuses, List<TmAnalog> tmAnalogs) {
			AckData data = new()
			{
				Request = new AckRequest()
				{
					Statuses = string.Join(",", tmStatuses.Select(s => s.TmAddr.ToShortString())),
					Analogs = string.Join(",", tmAnalogs.Select(a => a.TmAddr.ToShortString()))
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The request is an EmptyEndpointRequest, so the command type is the only distinguishing
		/// part.
		/// </summary>
		public async Task AckAll() {
			AckAllData data = new()
			{
				Request = new EmptyEndpointRequest()
			};

			await SendCommand(data);
		}
		/// <summary>
		/// The object reference is split into its Scheme, Type and Object parts, and position is
		/// sent as its integer enum value. The index may be null and is passed on unchanged.
		/// </summary>
		public async Task AddPlacard(Tob tob, int type, int? index, string comment, float scale, TmPlacardPosition position, string equipmentName) {
			AddPlacardData data = new()
			{
				Request = new AddPlacardRequest()
				{
					TypeId = type,
					Index = index,
					Comment = comment,
					TobScheme = tob.Scheme,
					TobType = tob.Type,
					TobObject = tob.Object,
					Scale = scale,
					Position = (int)position,
					EquipmentName = equipmentName
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// Unlike AddPlacard, the placard is identified only by its id, so its object reference and
		/// type are not sent.
		/// </summary>
		public async Task UpdatePlacard(Guid id, int? index, string comment, float scale, TmPlacardPosition position, string equipmentName) {
			UpdatePlacardData data = new()
			{
				Request = new UpdatePlacardRequest
				{
					Id = id,
					Index = index,
					Comment = comment,
					Scale = scale,
					Position = (int)position,
					EquipmentName = equipmentName
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// Either offset may be null, and both are forwarded unchanged.
		/// </summary>
		public async Task MovePlacard(Guid id, int? offsetX, int? offsetY, string equipmentName) {
			MovePlacardData data = new()
			{
				Request = new MovePlacardRequest()
				{
					Id = id,
					OffsetX = offsetX,
					OffsetY = offsetY,
					EquipmentName = equipmentName
				}
			};

			await SendCommand(data);
		}
		public async Task RemovePlacard(Guid id, string equipmentName) {
			RemovePlacardData data = new()
			{
				Request = new RemovePlacardRequest()
				{
					Id = id,
					EquipmentName = equipmentName
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// This method and UnblockTagEvents serialize the address with ToString, while the other
		/// methods here use ToShortString.
		/// </summary>
		public async Task BlockTagEventsTemporarily(TmAddr addr, DateTime endBlockTime, string reason) {
			BlockTagEventsTemporarilyData data = new()
			{
				Request = new BlockTagEventsTemporarilyRequest()
				{
					Tag = addr.ToString(),
					EndBlockTime = endBlockTime,
					Reason = reason
				}
			};

			await SendCommand(data);
		}
		public async Task UnblockTagEvents(TmTag tag) {
			UnblockTagEventsData data = new()
			{
				Request = new UnblockTagEventsRequest()
				{
					Tag = tag.TmAddr.ToString()
				}
			};

			await SendCommand(data);
		}
		/// <summary>
		/// Every nullable argument is passed through as null when absent, and this method does no
		/// checking.
		/// </summary>
		public async Task SetEventNotes(TmEventElixDto elix, Guid? userActionId, DateTime? eventTime, string comment, DateTime? time, Guid? tagId) {
			SetEventNotesData data = new()
			{
				Request = new SetEventNotesRequest()
				{
					Elix = elix,
					UserActionId = userActionId,
					EventTime = eventTime,
					Comment = comment,
					Time = time,
					TagId = tagId
				}
			};

			await SendCommand(data);
		}

		/// <summary>
		/// The constructor only stores the four dependencies and makes no call on them.
		/// </summary>
		public OikHttpApi(IHttpClientFactory httpClientFactory, ITokenService tokenService, IEventBus eventBus, SecurityConfig securityConfig) {
			_httpClientFactory = httpClientFactory;
			_tokenService = tokenService;
			_eventBus = eventBus;
			_securityConfig = securityConfig;
		}
	}
}
