using AppBaseNs.Interfaces;

namespace AppNs.Ui
{
    // The demo documents MyInfrastructure registers ("D1Input", "D1Pages"), exported by their view models.
    public interface ID1InputDocument : IDocument
    {
        string Caption { get; set; }
        string ValueLabel { get; set; }
        string Value { get; set; }
        int NestedLevel { get; set; }
    }

    public interface ID1PagesDocument : IDocument
    {
    }
}
