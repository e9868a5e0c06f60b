/*
 * Dialog that yields a nullable equipment Guid and is configured through an options object.
 */
using System;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface ISelectCimEquipment : IDialogDocument
    {
        Guid? EquipmentId { get; }

        ISelectCimEquipment SetOptions(SelectCimEquipmentOptions options);
    }
}
