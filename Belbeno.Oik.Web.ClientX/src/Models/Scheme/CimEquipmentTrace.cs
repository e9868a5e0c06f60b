/*
 * Container for a list of equipment info records, empty when created.
 */
namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    public class CimEquipmentTrace
    {
        public List<CimEquipmentInfo> Equipment { get; set; } = new List<CimEquipmentInfo>();
    }
}
