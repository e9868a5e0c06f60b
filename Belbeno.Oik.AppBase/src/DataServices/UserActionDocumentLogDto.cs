/*
 * A log line for a user action on a document, with the document Guid and type, the time, the text
 * and the user name.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class UserActionDocumentLogDto
    {
        public Guid DocId { get; set; }

        public DocumentType DocType { get; set; }

        public DateTime Time { get; set; }

        public string Text { get; set; }

        public string Username { get; set; }
    }
}
