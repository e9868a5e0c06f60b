/*
 * Answers permission questions about the current user from the user info held by the
 * infrastructure, and passes user-info updates on to UI subscribers. Each Can method reduces to
 * HasAccess, a permission checked for the user as a whole, or HasGroupAccess, a permission that
 * counts only for a document in the user's own group. Document checks branch on ownership: a
 * document user id means personal, otherwise a group id means group, otherwise collective.
 * GetUserId and GetGroupId return 0 when user info is absent.
 */
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils.Services;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace AppBaseNs.TmServices
{
	public class UserService : IUserService
	{
		private readonly IInfrastructure _infr;
		public EventHandlerCollection UserInfoChanged { get; } = new EventHandlerCollection();

		public UserService(IInfrastructure infr)
		{
			_infr = infr;

			// Each user-info update from the data API re-raises UserInfoChanged on the UI thread,
			// so subscribers can refresh state that depends on permissions.
			infr.OikDataApi.UserInfoUpdated +=
				(s, ea) => UserInfoChanged.RaiseOnUIThread();
		}

		/// <summary> id пользователя на сервере </summary>
		public int GetUserId() => _infr?.TmUserInfo?.Id ?? 0;

		/// <summary> id текущей группы пользователя </summary>
		public int GetGroupId() => _infr?.TmUserInfo?.GroupId ?? 0;

		/// <summary> Текстовое имя пользователя </summary>
		public string GetName() => _infr?.TmUserInfo?.Name;

		/// <summary> Категория пользователя (на любителя) </summary>
		public string GetCategory() => _infr?.TmUserInfo?.Category;

		/// <summary>
		/// The global permission allows telecontrol everywhere. The group permission allows it only
		/// when docGroupId equals the user's group. With no docGroupId, only the global permission
		/// counts.
		/// </summary>
		public bool CanTelecontrol(int? docGroupId = null)
		{
			return HasAccess(TmUserPermissions.Telecontrol) ||
				HasGroupAccess(TmUserPermissions.GroupTelecontrol, docGroupId);
		}

		/// <summary>
		/// Checks the same permission pair as CanTelecontrol.
		/// </summary>
		public bool CanTeleregulate(int? docGroupId = null)
		{
			return HasAccess(TmUserPermissions.Telecontrol) ||
				HasGroupAccess(TmUserPermissions.GroupTelecontrol, docGroupId);
		}

		public bool CanOverrideControlScript()
		{
			return HasAccess(TmUserPermissions.ExecuteScriptTelecontrols);
		}

		public bool CanAck()
		{
			return HasAccess(TmUserPermissions.Ack);
		}
		public bool CanBlockManually()
		{
			return HasAccess(TmUserPermissions.BlockManually);
		}

		public bool CanSwitchStatusManually(int? docGroupId = null)
		{
			return HasAccess(TmUserPermissions.SimulateStatusChanges) ||
				HasGroupAccess(TmUserPermissions.SimulateGroupStatusChanges, docGroupId);
		}

		/// <summary>
		/// Read from the user settings in the data context, not from the user's server permissions.
		/// </summary>
		public bool CanSkipSwitchStatusManuallyConfirmation()
		{
			return _infr.DataContext.GetUserSettings().CanSkipSwitchStatusManuallyConfirmation;
		}

		public bool CanSetAnalogManually(int? docGroupId = null)
		{
			return HasAccess(TmUserPermissions.SetAnalogManually) ||
				HasGroupAccess(TmUserPermissions.SetGroupAnalogManually, docGroupId);
		}

		public bool CanUpdateAlarms()
		{
			return HasAccess(TmUserPermissions.UpdateAlarms);
		}

		public bool CanEditGlobalClientSettings()
		{
			return HasAccess(TmUserPermissions.EditGlobalClientSettings);
		}

		/// <summary>
		/// Personal ownership, and any value not listed here, returns true without checking any
		/// permission.
		/// </summary>
		public bool CanCreateDocument(DocumentOwnership ownership)
		{
			switch (ownership)
			{
				case DocumentOwnership.Collective:
					return HasAccess(TmUserPermissions.DocumentCollectiveModification);
				case DocumentOwnership.Group:
					return HasAccess(TmUserPermissions.DocumentGroupModification);
				case DocumentOwnership.Personal:
				default:
					return true; // Любой пользователь может создать документ в своем каталоге
			}
		}

		/// <summary>
		/// Any action other than read, update or delete is denied.
		/// </summary>
		public bool CanAccessDocument(DocumentValidationAction action, int? docUserId, int? docGroupId)
		{
			switch (action)
			{
				case DocumentValidationAction.Read:
					return CanReadDocument(docUserId, docGroupId);
				case DocumentValidationAction.Update:
					return CanUpdateDocument(docUserId, docGroupId);
				case DocumentValidationAction.Delete:
					return CanDeleteDocument(docUserId, docGroupId);
				default:
					return false;
			}
		}

		/// <summary>
		/// Only reading has the read-all bypass. Otherwise docUserId takes precedence over
		/// docGroupId: a document with docUserId 5 is readable only by user 5, whatever its group.
		/// </summary>
		private bool CanReadDocument(int? docUserId, int? docGroupId)
		{
			if (CanReadAllDocuments())
				return true;

			if (docUserId != null)
				return docUserId.Value == GetUserId();
			else if (docGroupId != null)
				return HasGroupAccess(TmUserPermissions.DocumentGroupAccess, docGroupId);
			else
				return HasAccess(TmUserPermissions.DocumentCollectiveAccess);
		}

		/// <summary>
		/// Same branching as reading but with no read-all bypass, so a personal document is
		/// updatable only by its owning user.
		/// </summary>
		private bool CanUpdateDocument(int? docUserId, int? docGroupId)
		{
			if (docUserId != null)
				return docUserId.Value == GetUserId();
			else if (docGroupId != null)
				return HasGroupAccess(TmUserPermissions.DocumentGroupModification, docGroupId);
			else
				return HasAccess(TmUserPermissions.DocumentCollectiveModification);
		}

		/// <summary>
		/// Deletion mirrors update, using the removal permissions instead of the modification ones.
		/// </summary>
		private bool CanDeleteDocument(int? docUserId, int? docGroupId)
		{
			if (docUserId != null)
				return docUserId.Value == GetUserId();
			else if (docGroupId != null)
				return HasGroupAccess(TmUserPermissions.DocumentGroupRemoval, docGroupId);
			else
				return HasAccess(TmUserPermissions.DocumentCollectiveRemoval);
		}

		public bool CanReadAllDocuments()
		{
			return HasAccess(TmUserPermissions.ReadAllDocuments);
		}

		public bool CanReadCollectiveDocuments()
		{
			return HasAccess(TmUserPermissions.DocumentCollectiveAccess);
		}

		public bool CanReadGroupDocuments()
		{
			return HasAccess(TmUserPermissions.DocumentGroupAccess);
		}

		public bool CanUpdateCollectiveDocuments()
		{
			return HasAccess(TmUserPermissions.DocumentCollectiveModification);
		}

		public bool CanUpdateGroupDocuments()
		{
			return HasAccess(TmUserPermissions.DocumentGroupModification);
		}

		public bool CanDeleteCollectiveDocuments()
		{
			return HasAccess(TmUserPermissions.DocumentCollectiveRemoval);
		}

		public bool CanDeleteGroupDocuments()
		{
			return HasAccess(TmUserPermissions.DocumentGroupRemoval);
		}

		private bool HasAccess(TmUserPermissions permission)
		{
			return _infr.TmUserInfo.HasAccess(permission);
		}

		/// <summary>
		/// Returns false when docGroupId is null. Example: the user is in group 2; docGroupId 2
		/// plus the permission gives true, while docGroupId 7 gives false even with the permission.
		/// </summary>
		private bool HasGroupAccess(TmUserPermissions permission, int? docGroupId)
		{
			return docGroupId != null && 
				GetGroupId() == docGroupId.Value &&
				HasAccess(permission);
		}
	}
}
