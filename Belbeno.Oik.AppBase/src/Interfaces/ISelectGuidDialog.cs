using System;
using System.Collections.Generic;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Диалог выбора одного из предоставленных значений
    /// </summary>
    public interface ISelectGuidDialog : IDialogDocument
    {
        Guid Value { get; }
        Dictionary<Guid, string> Values { get; set; }
        ISelectGuidDialog SetOptions(SelectGuidDialogOptions options);
    }
}
