/*
 * Named script flag holding an on state plus unreliable and manually-set markers, all false at
 * creation.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Svg
{
    public class Variable
    {
        public string Id { get; set; }
        public bool IsOn { get; set; }
        public bool IsUnreliable { get; set; }
        public bool IsManuallySet { get; set; }

        public Variable(string id)
        {
            Id = id;
        }
    }
}
