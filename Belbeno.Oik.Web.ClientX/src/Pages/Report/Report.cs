/*
 * Shows a server-side report, chosen by DocId, in a Telerik report viewer. Initialization fetches
 * an auth token and the report's name and specialty, then merges them with the report context
 * shared through Infrastructure. HandleReportContext fills the parameter dictionary the viewer
 * receives and returns a new context, which replaces the shared one. A busy indicator shows until
 * that finishes, and any exception replaces the viewer with its error message. When DocId changes
 * on the same component instance, OnParametersSetAsync runs initialization again.
 */
using System.Collections.Generic;
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Interfaces;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Reports;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Shared;
using Belbeno.Oik.Web.ClientX.Util;
using L = Belbeno.Oik.Web.ClientX.Resources.Localization.L;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq;
using System.Threading.Tasks;
using Telerik.ReportViewer.Blazor;

namespace Belbeno.Oik.Web.ClientX.Pages.Report
{
    [Authorize]
    public class Report : OikComponent
    {
        [Parameter]
        [EditorRequired]
        public Guid DocId { get; set; }

        [Inject] private IOikHttpApi Api { get; set; }

        [Inject] private IInfrastructure Infrastructure { get; set; }

        [Inject] private ITokenService TokenService { get; set; }

        /// <summary>
        /// HandleReportContext clears and refills this dictionary on every load, and the viewer
        /// receives the same instance through ReportSource.
        /// </summary>
        private readonly Dictionary<string, object> _reportParameters = new();

        /// <summary>
        /// _isInit gates rendering, and _loadedDocId records which DocId the current state belongs
        /// to, so a parameter change can be detected.
        /// </summary>
        private bool _isInit;
        private string _loadErrorMessage = string.Empty;
        private Guid _loadedDocId;
        private string _token;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!_isInit)
            {
                builder.OpenComponent<BusyIndicator>(0);
                builder.CloseComponent();
                return;
            }

            if (!string.IsNullOrEmpty(_loadErrorMessage))
            {
                builder.OpenComponent<CenteredErrorMessage>(1);
                builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(3, string.Format(L.Report_LoadErrorWithMessage, _loadErrorMessage))));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<ReportViewer>(4);
            builder.AddComponentParameter(5, "ViewerId", "k-report-viewer");
            builder.AddComponentParameter(6, "ServiceUrl", "/api/report");
            // The report service identifies the report by the string form of DocId.
            builder.AddComponentParameter(7, "ReportSource", new ReportSourceOptions
            {
                Report     = DocId.ToString(),
                Parameters = _reportParameters,
            });
            builder.AddComponentParameter(8, "Parameters", new ParametersOptions
            {
                Editors = new EditorsOptions
                {
                    MultiSelect  = EditorType.ComboBox,
                    SingleSelect = EditorType.ComboBox,
                },
            });
            builder.AddComponentParameter(9, "ScaleMode", ScaleMode.Specific);
            builder.AddComponentParameter(10, "PageMode", PageMode.SinglePage);
            builder.AddComponentParameter(11, "ViewMode", ViewMode.Interactive);
            builder.AddComponentParameter(12, "Scale", 1d);
            builder.AddComponentParameter(13, "ClientEvents", new ClientEventsOptions
            {
                Ready = "trvEventHandlers.ready",
            });
            // The report service (016's ReportController) takes the signed-in user's token.
            builder.AddComponentParameter(14, "AuthenticationToken", _token);
            builder.CloseComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            // Recorded first so that OnParametersSetAsync, which Blazor calls after initialization
            // completes, does not treat the first DocId as a change.
            _loadedDocId = DocId;
            // Runs before the fetches, so HandleReportContext sees only a context for this DocId,
            // a context with an empty DocId, or none.
            ResetContextIfNewReport();

            // Reset so that a reload for a new DocId starts from the loading state with no earlier
            // error.
            _isInit = false;
            _loadErrorMessage = string.Empty;
            try
            {
                _token = await TokenService.GetToken();
                var (name, specialty) = await Api.GetReportInfo(DocId);
                // If GetReportInfo or HandleReportContext throws, the shared context keeps
                // whatever ResetContextIfNewReport left in it.
                var reportContext = HandleReportContext(name, specialty, Infrastructure.ReportContext);
                Infrastructure.ReportContext = reportContext;
            }
            catch (Exception ex)
            {
                _loadErrorMessage = ex.Message;
            }
            finally
            {
                // Set even on failure, so the render ends on either the viewer or the error
                // message.
                _isInit = true;
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // The router reuses this component for another report, so load it again.
            if (DocId != _loadedDocId)
                await OnInitializedAsync();
        }

        /// <summary>
        /// A context with an empty DocId is kept and applied to the next report opened; a context
        /// for another report is dropped. Example: with context DocId A, opening B clears it, while
        /// opening A again keeps it.
        /// </summary>
        private void ResetContextIfNewReport()
        {
            if (Infrastructure.ReportContext == null) return;
            if (Infrastructure.ReportContext.DocId == Guid.Empty ||
                Infrastructure.ReportContext.DocId == DocId) return;

            Infrastructure.ReportContext = null;
        }

        /// <summary>
        /// A non-blank Name in the passed-in context takes priority over the fetched report name
        /// for both the title and the new context.
        /// </summary>
        private ReportContext HandleReportContext(string name, ReportSpecialty specialty, ReportContext context)
        {
            _reportParameters.Clear();
            var newContext = new ReportContext { DocId = DocId };

            // Base properties
            if (!string.IsNullOrWhiteSpace(context?.Name))
            {
                SetTitle(context.Name);
                newContext.Name = context.Name;
            }
            else
            {
                SetTitle(name);
                newContext.Name = name;
            }

            // ReportName reaches the report as its Title parameter and is carried into the new
            // context only when it is not blank.
            if (!string.IsNullOrWhiteSpace(context?.ReportName))
            {
                _reportParameters.Add("Title", context.ReportName);
                newContext.ReportName = context.ReportName;
            }

            // Specific properties
            switch (specialty)
            {
                // Only the first address becomes the Addr parameter, but the whole list is kept in
                // the new context. A missing or empty list adds no parameter and does not fail.
                case ReportSpecialty.HasSingleParameter:
                    var tmAddr = context?.TmAddrList?.FirstOrDefault();
                    if (tmAddr != null)
                        _reportParameters.Add("Addr", tmAddr.ToSqlTmaStr());
                    newContext.TmAddrList = context?.TmAddrList;
                    break;

                // A missing or empty list aborts loading with an error message. Otherwise each
                // address becomes a numbered parameter starting at 1, so three addresses give
                // Addr1, Addr2 and Addr3.
                case ReportSpecialty.HasMultipleParameters:
                    if (context?.TmAddrList == null || context.TmAddrList.Count == 0)
                        throw new Exception(L.Report_ErrorNeedsTmAddrList);

                    context.TmAddrList
                        .ForEach((tmAddr, idx) => _reportParameters.Add($"Addr{idx + 1}", tmAddr.ToSqlTmaStr()));
                    newContext.TmAddrList = context.TmAddrList;
                    break;

                case ReportSpecialty.FromEvents:
                case ReportSpecialty.FromAlerts:
                case ReportSpecialty.FromStatuses:
                case ReportSpecialty.FromAnalogs:
                case ReportSpecialty.FromPlacards:
                case ReportSpecialty.FromSwitchForm:
                case ReportSpecialty.FromFrequencyContol:
                    // These specialties need a ReportDataId from the context; without one, loading
                    // fails with the service-only message.
                    if (context?.ReportDataId == null)
                        throw new Exception(L.Report_ErrorIsServiceOnly);

                    _reportParameters.Add("ReportDataId", context.ReportDataId);
                    newContext.ReportDataId = context.ReportDataId;
                    break;

                // Every TmUserActionCategory value is passed, as display names joined with ";".
                // This case copies no addresses or data id into the new context.
                case ReportSpecialty.HasUserActionsCategories:
                    // all categories
                    var categories =
                        from TmUserActionCategory category in Enum.GetValues(typeof(TmUserActionCategory))
                        select category.ToDisplayName();
                    var categoryParmeter = string.Join(";", categories);
                    _reportParameters.Add("User_action_categories", categoryParmeter);
                    break;
            }

            // Specialties not listed above add no parameters beyond Title, and their context keeps
            // only DocId, Name and ReportName.
            return newContext;
        }
    }
}
