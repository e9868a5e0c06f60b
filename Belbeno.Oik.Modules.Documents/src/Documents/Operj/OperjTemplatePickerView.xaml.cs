namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Представление выбора шаблона записи ОП ДС
    /// </summary>
    public partial class OperjTemplatePickerView
    {
        public OperjTemplatePickerView()
        {
            // Builds the filter text box declared in the markup.
            InitializeComponent();
        }
    }
}
