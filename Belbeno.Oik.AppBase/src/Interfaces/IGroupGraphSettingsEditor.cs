/*
 * A document that edits group graph widget settings: caption, power station, chart time span and
 * parameter list. Items are loaded through ApplyItems and read back as an array through GetItems.
 */
using Belbeno.Oik.Utils;
using System.Collections.Generic;
using AppBaseNs.DataServices;
using AppBaseNs.UiServices;

namespace AppBaseNs.Interfaces
{
    public interface IGroupGraphSettingsEditor : IDocument
    {
        string WidgetCaption { get; set; }
        string PowerStation { get; set; }
        ChartTimeSpan ChartTimeSpan { get; set; }
        public List<KeyValueParameter> ParamList { get; set; }

        void ApplyItems(IReadOnlyCollection<GroupGraphSettingsDto> dtos);
        GroupGraphSettingsDto[] GetItems();
    }
}
