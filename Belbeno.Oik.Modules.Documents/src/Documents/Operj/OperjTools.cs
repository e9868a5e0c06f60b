using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Экземпляр закладки "Инструменты" для формы ОПЕРЖ.
    /// </summary>
    internal sealed class OperjTools : CustomTools<OperjViewModel, OperjToolsView>
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="owner">Владелец вкладки "Инструменты" для формы.</param>
        internal OperjTools(OperjViewModel owner) : base(owner)
        {
        }
    }
}
