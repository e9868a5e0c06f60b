/*
 * A stored item keyed by an int Id, with a short content type, an owner number and XML text.
 */
namespace AppBaseNs.DataServices
{
    public class DbItemDto
    {
        public int Id { get; set; }

        public short ContentType { get; set; }

        public int OwnerId { get; set; }

        public string Xml1 { get; set; }
    }
}
