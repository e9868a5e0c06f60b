/*
 * Document message payloads: the base carries Id, numeric type, name and ownership. One subclass
 * adds NewName and the other a Tag string.
 */
using System;

namespace Belbeno.Oik.Tm.Dto
{
    /// <summary>
    /// Документ. DocType и Ownership - числовые значения перечислений клиента.
    /// </summary>
    public class MqttDocumentDto
    {
        public Guid Id { get; set; }
        public int DocType { get; set; }
        public string Name { get; set; }
        public int Ownership { get; set; }
    }

    public class MqttDocumentWithNewNameDto : MqttDocumentDto
    {
        public string NewName { get; set; }
    }

    public class MqttDocumentWithTagDto : MqttDocumentDto
    {
        public string Tag { get; set; }
    }
}
