/*
 * Declares the operations a chart view exposes: adding a series, switching dark mode, printing and
 * setting a cid value.
 */
namespace Belbeno.Oik.Modules.Chart.Interfaces
{
    public interface IGraphXView
    {
        void SetCidAndConnectionIsActive(int cid);
        void SetDarkMode(bool value);
        void Print();
        void AddSeries(string title, int ch, int rtu, int point, bool isStatus);
    }
}
