/*
 * Dialog that yields a nullable substation Guid and is configured through an options object.
 */
using System;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface ISelectCimSubstation : IDialogDocument
    {
        Guid? SubstationId { get; }

        ISelectCimSubstation SetOptions(SelectCimSubstationOptions options);
    }
}
