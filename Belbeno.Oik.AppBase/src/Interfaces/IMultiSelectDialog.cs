/*
 * Contract for a dialog that collects a set of integer selections and is configured through an
 * options object.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    public interface IMultiSelectDialog : IDialogDocument, IOrderParentContextResources
    {
        ICollection<int> SelectedValues { get; }

        IMultiSelectDialog SetOptions(MultiSelectDialogOptions options);
    }
}
