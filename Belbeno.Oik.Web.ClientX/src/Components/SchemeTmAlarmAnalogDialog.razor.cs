/*
 * Loads the alarm setpoints of one analog value through the HTTP API and shows them in a grid,
 * with each row tinted by the alarm's importance. The first load happens during initialization,
 * and if it fails or returns no setpoints the dialog asks its parent to close. The refresh button
 * runs the same load but leaves the dialog open whatever the outcome. Both paths report problems
 * only through toasts.
 */
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;

namespace Belbeno.Oik.Web.ClientX.Components
{
    [Authorize]
    public partial class SchemeTmAlarmAnalogDialog : OikComponent
    {
        private List<TmAlarm> _alarms = new();

        [Inject] private IOikHttpApi Api { get; set; } = null!;

        [Parameter, EditorRequired]
        public TmAnalog? TmAnalog { get; set; }

        [Parameter] public EventCallback OnCloseRequested { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // Refresh returns false for an empty result or an exception, so a dialog with nothing
            // to show closes itself right away.
            if (!await Refresh())
            {
                await OnCloseRequested.InvokeAsync();
            }
        }

        private async Task OnRefreshButtonClick()
        {
            await Refresh();
        }

        private async Task<bool> Refresh()
        {
            try
            {
                // TmAnalog must be set by the parent. If this call throws, _alarms keeps its
                // previous contents.
                _alarms = await Api.GetTmAnalogAlarms(TmAnalog!);

                if (_alarms.Count == 0)
                {
                    ShowToast($"Отсутствую уставки для {TmAnalog!.Name}");
                    return false;
                }
            }
            catch
            {
                ShowToastError("Ошибка при загрузке уставок");
                return false;
            }

            return true;
        }

        private void OnRowRenderHandler(GridRowRenderEventArgs args)
        {
            if (args.Item is not TmAlarm alarm)
            {
                return;
            }

            // The importance class from TmUtil is joined with a fixed opacity modifier, so every
            // row keeps its importance colour but lighter.
            args.Class = TmUtil.GetTmImportanceClass(alarm.Importance) + " !bg-opacity-30";
        }
    }
}
