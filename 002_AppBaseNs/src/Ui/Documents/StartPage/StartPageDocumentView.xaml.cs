namespace AppBaseNs.Ui.Documents.StartPage;

public partial class StartPageDocumentView
{
}
