/*
 * Holds a user message text with an event importance that defaults to Imp0.
 */
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Dto
{
    public class MqttUserMessageDto
    {
        public string Message { get; set; }
        public TmEventImportances Importance { get; set; } = TmEventImportances.Imp0;
    }
}
