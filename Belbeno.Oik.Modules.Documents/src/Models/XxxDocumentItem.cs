/*
 * Holds a document record with its tags and ownership. Ownership is not stored but derived from
 * which of UserId and GroupId is set. SetOwnership writes them so that at most one is non-null,
 * and the IsPersonal and IsGroup flags read them back.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using System;
using System.Collections.Generic;


namespace Belbeno.Oik.Modules.Documents.Models
{

    public class XxxDocumentItem
    {

        #region Свойства.

        public Guid Id { get; set; }

        public DocumentType DocType { get; set; }

        public string Name { get; set; }

        public List<XxxDocumentTag> Tags { get; set; } = new();

        public int? UserId { get; set; }

        public int? GroupId { get; set; }

        public bool IsEditingAllowed { get; set; }

        public bool IsPersonal => GetOwnership() == DocumentOwnership.User;

        public bool IsGroup => GetOwnership() == DocumentOwnership.Group;

        public string PersonalToolTip => $"Личный документ пользователя №{UserId}";

        public string GroupToolTip => $"Документ группы №{GroupId}";

        #endregion


        #region Методы принадлежности к пользователю или группе.

        public DocumentOwnership GetOwnership()
        {
            return GetOwnership(UserId, GroupId);
        }

        /// <summary>
        /// The id that does not fit the chosen ownership is ignored, and any other value clears
        /// both. For example, Group with userId 5 and groupId 7 leaves UserId null and GroupId 7.
        /// </summary>
        public void SetOwnership(DocumentOwnership ownership, int userId, int groupId)
        {
            if (ownership == DocumentOwnership.Group)
            {
                UserId = null;
                GroupId = groupId;
            }
            else if (ownership == DocumentOwnership.User)
            {
                UserId = userId;
                GroupId = null;
            }
            else
            {
                UserId = null;
                GroupId = null;
            }
        }

        public static DocumentOwnership GetOwnership(int? userId, int? groupId)
        {
            // UserId wins when both are set, because the setters are public and both can be
            // assigned. So UserId 3 with GroupId 7 counts as personal.
            if (userId.HasValue) return DocumentOwnership.User;
            if (groupId.HasValue) return DocumentOwnership.Group;
            return DocumentOwnership.Server;
        }

        #endregion

    }
}
