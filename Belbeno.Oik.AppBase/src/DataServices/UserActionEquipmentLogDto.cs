/*
 * A log line for a user action on equipment, with the equipment Guid, the time, the user name and
 * the text.
 */
using System;

namespace AppBaseNs.DataServices
{
    public class UserActionEquipmentLogDto
    {
        public Guid EquipmentId { get; set; }
        public DateTime Time { get; set; }
        public string Username { get; set; }
        public string Text { get; set; }
    }
}
