/*
 * A document subtype that carries its content as text, not as bytes.
 */
namespace AppBaseNs.DataServices
{
    public class DocumentCimSchemeDto : DocumentSpecificDto
    {
        public string Content { get; set; }
    }
}
