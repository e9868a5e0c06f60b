/*
 * View contract that takes untyped datasets as graphs and steps its width.
 */
namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    public interface  IOscillogramDocumentView
    {
        void AddGraph(object dataset);
        
        void IncWidth();
        
        void DecWidth();
    }
}
