/*
 * A stored UI item whose key is a string rather than a number, paired with XML text.
 */
namespace AppBaseNs.DataServices
{
    public class DbUiItemDto
    {
        public string Id { get; set; }

        public string Xml1 { get; set; }
    }
}
