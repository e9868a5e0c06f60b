/*
 * Links script text and an enabled flag to a document Guid.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class CalcScriptDto
    {
        public Guid DocId { get; set; }

        public string Script { get; set; }

        public bool IsEnabled {  get; set; }
    }
}
