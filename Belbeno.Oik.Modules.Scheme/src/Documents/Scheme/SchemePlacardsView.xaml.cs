using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme;

/// <summary>
/// Вкладка "Плакаты и значки" для клиентской части мнемосхем
/// </summary>
public partial class SchemePlacardsView : UserControl
{
    public SchemePlacardsView()
    {
        InitializeComponent();
    }
}
