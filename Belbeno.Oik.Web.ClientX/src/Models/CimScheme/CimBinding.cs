using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// A binding of a CIM scheme's equipment to a TM tag, by its binding type.
/// </summary>
public class CimBinding
{
    public Guid EquipmentId { get; set; }

    public CimBindingType BindingType { get; set; }

    public TmTag TmTag { get; set; }

    public bool IsOperLock => BindingType == CimBindingType.TmOperLock;

    public bool IsGroundOperLock => BindingType == CimBindingType.TmGroundOperLock;

    public bool IsEmergencyDelock => BindingType == CimBindingType.TmEmergencyDelock;
}
