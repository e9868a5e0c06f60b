namespace AppBaseNs.Interfaces
{
    /// <summary>
    /// Внутренний документ, которым рулит владелец, поэтому свойствам тут можно дать сеттеры.
    /// </summary>
    internal interface IDocumentInternal : IDocument, IDocumentBaseInternal
    {
        //основное свойство через которое открывающий документы код сообщает владельцу о результате показа документа
        public new bool DialogResult { get; set; }

        /// <summary>
        /// Read-only, even inside this internal interface.
        /// </summary>
        public bool OverviewIsHitTestVisible { get; }
    }
}
