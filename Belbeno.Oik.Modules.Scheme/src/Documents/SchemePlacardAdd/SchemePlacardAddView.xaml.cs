using System.Windows.Controls;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemePlacardAdd;

/// <summary>
/// Логика взаимодействия для SchemePlacardAddView.xaml
/// </summary>
public partial class SchemePlacardAddView : UserControl
{
    public SchemePlacardAddView()
    {
        InitializeComponent();
    }
}
