using AppBaseNs.Interfaces;

namespace AppNs.Ui
{
    // The demo documents MyInfrastructure registers ("D1Input", "D1Pages"), exported by their view models.
    public interface ID1InputDocument : IDocument
    {
    }

    public interface ID1PagesDocument : IDocument
    {
    }
}
