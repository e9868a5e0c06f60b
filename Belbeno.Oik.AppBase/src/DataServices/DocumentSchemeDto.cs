/*
 * A document subtype that ties a scheme number to its JSON content, its Xsde content and its extra
 * info text.
 */
namespace AppBaseNs.DataServices
{
    public class DocumentSchemeDto : DocumentSpecificDto
    {
        public int SchemeId { get; set; }

        public string JsonContent { get; set; }

        public string XsdeContent { get; set; }

        public string ExtraInfo { get; set; }
    }
}
