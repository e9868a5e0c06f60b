/*
 * Answers who the logged-in user is and which actions that user may take. The Can methods are the
 * checks made before telecontrol, acknowledgement, manual status or analog changes and document
 * access.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    /// <summary>The logged-in user and the rights the desktop checks (TmServices/UserService).</summary>
    public interface IUserService
    {
        EventHandlerCollection UserInfoChanged { get; }
        int GetUserId();
        int GetGroupId();
        string GetName();
        string GetCategory();
        /// <summary>
        /// The optional docGroupId, which the other telecontrol and manual-change checks also take,
        /// adds a document's group to the check; it defaults to null.
        /// </summary>
        bool CanTelecontrol(int? docGroupId = null);
        bool CanTeleregulate(int? docGroupId = null);
        bool CanOverrideControlScript();
        bool CanAck();
        bool CanBlockManually();
        bool CanSwitchStatusManually(int? docGroupId = null);
        bool CanSkipSwitchStatusManuallyConfirmation();
        bool CanSetAnalogManually(int? docGroupId = null);
        bool CanUpdateAlarms();
        bool CanEditGlobalClientSettings();
        bool CanCreateDocument(DocumentOwnership ownership);
        /// <summary>
        /// The owner ids are nullable, so a document with no owning user or group can still be
        /// checked.
        /// </summary>
        bool CanAccessDocument(DocumentValidationAction action, int? docUserId, int? docGroupId);
        bool CanReadAllDocuments();
        bool CanReadCollectiveDocuments();
        bool CanReadGroupDocuments();
        bool CanUpdateCollectiveDocuments();
        bool CanUpdateGroupDocuments();
        bool CanDeleteCollectiveDocuments();
        bool CanDeleteGroupDocuments();
    }
}
