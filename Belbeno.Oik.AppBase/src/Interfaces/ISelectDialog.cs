using System.Collections.Generic;
using AppBaseNs.InfrastructureNs;

namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Диалог выбора одного из предоставленных значений
    /// </summary>
    public interface ISelectDialog : IDialogDocument
    {
        /// <summary>
        /// Value is a key from Values; the strings are display text.
        /// </summary>
        int Value { get; }
        Dictionary<int, string> Values { get; set; }
        ISelectDialog SetOptions(SelectDialogOptions options);
    }
}
