/*
 * Binds one XML text body to a user number.
 */
namespace AppBaseNs.DataServices
{
    public class EnvironmentDto
    {
        public int UserId { get; set; }

        public string XmlContent { get; set; }
    }
}
