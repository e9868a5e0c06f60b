using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

/// <summary>
/// Вкладка "Привязки" в инструментах к схеме
/// </summary>
public partial class SchemeBindingsView : UserControl
{
    public SchemeBindingsView()
    {
        InitializeComponent();
    }
}
