using AppBaseNs.Interfaces;
using System.Runtime.CompilerServices;
using Tin.Core;
using AppBaseNs.DataPresentation;
using Telerik.Windows.Controls;

namespace Belbeno.Oik.Modules.Documents.Interfaces {
    /* Начало DynVM-модели интерфейса "IWordDashboardView" */
    public interface IWordDashboardView {
    	/* Свойства и методы  */
       void SetTheme(SettingsTheme themeId);
       /// <summary>
       /// Takes DOCX bytes; ExportDocxContent returns the same format.
       /// </summary>
       void ImportDocxContent(byte[] input);
       void Print(string title);
       byte[] ExportDocxContent();
       /// <summary>
       /// Gives PDF bytes, a different format from the DOCX that ImportDocxContent takes.
       /// </summary>
       byte[] ExportPdfContent();

    }
    /* Конец модели интерфейса "IWordDashboardView" */
}
