/*
 * Lists plan graphics loaded from the database and lets the user add, edit and delete them through
 * an editor shown in the owner's modal service. Each change is written through the database
 * service and published on the message service, after which the list reloads. Loading maps each
 * DTO to an entity and then refreshes the plan and fact analogs of all plans in one API call.
 * SetOwner must be called before any command or load, because errors are reported through the
 * owner.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.GraphicPlans
{
    [Export(typeof(IReferenceGraphicPlans))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ReferenceGraphicPlansViewModel
        : Document
        , IReferenceGraphicPlans
    {
        private readonly IOikDataApi _api;
        private readonly IInfrastructure _infr;
        private IReferenceDataDocument _owner;
        private bool _isBusy;

        public string Title
        {
            get { return "Плановые графики"; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { SetPropertyValue(ref _isBusy, value); }
        }

        public BindableCollection<GraphicPlan> Plans { get; } = new BindableCollection<GraphicPlan>();

        [ImportingConstructor]
        public ReferenceGraphicPlansViewModel(IInfrastructure infr, IOikDataApi api)
        {
            _infr = infr;
            _api = api;
            DisplayName = "Плановые графики";
        }

        public IReferenceSection SetOwner(IReferenceDataDocument owner)
        {
            _owner = owner;
            return this;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            LoadPlans();
        }

        public async void AddPlan()
        {
            // A new plan starts with 5 percent upper and lower margins and a 1-minute plan step.
            var editor = _infr.MakeDocumentByIoC<IGraphicPlanEditor>()
                .SetInput(new GraphicPlan
                {
                    FaultMarginUpperInPercent = 5,
                    FaultMarginLowerInPercent = 5,
                    PlanStepInMinutes = 1
                })
                .SetOwner(_owner);

            if (!await _owner.GetRelevantModalService().ShowAsync(editor, "Новый плановый график"))
                return;

            try
            {
                // The published id is the one returned by CreateGraphicPlan, not one taken from
                // the editor's plan.
                var id = await _infr.DbService.CreateGraphicPlan(editor.Plan.MapToDto());
                await _infr.MqService.PublishGraphicPlanAdded(id, editor.Plan.Name);
                LoadPlans();
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }

        public async void EditPlan(GraphicPlan plan)
        {
            // The editor gets the plan passed through MapToDto and back instead of the listed
            // instance. IsSamePlan then compares the editor's result against that original.
            var editor = _infr.MakeDocumentByIoC<IGraphicPlanEditor>()
                .SetInput(plan.MapToDto().MapToEntity())
                .SetOwner(_owner);

            if (!await _owner.GetRelevantModalService().ShowAsync(editor, plan.Name))
                return;

            // Saving and publishing are skipped when no compared field differs.
            if (IsSamePlan(editor.Plan, plan))
                return;

            try
            {
                await _infr.DbService.UpdateGraphicPlan(editor.Plan.MapToDto());
                // The original plan's Name goes out as the previous name, alongside the edited
                // name.
                await _infr.MqService.PublishGraphicPlanEdited(editor.Plan.Id, editor.Plan.Name, plan.Name);
                LoadPlans();
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }

        public async void DeletePlan(GraphicPlan plan)
        {
            if (!await _owner.GetRelevantModalService().ConfirmAsync($"Подтвердите удаление планового графика \"{plan.Name}\"", "Удалить график"))
                return;

            try
            {
                await _infr.DbService.DeleteGraphicPlan(plan.Id);
                await _infr.MqService.PublishGraphicPlanRemoved(plan.Id, plan.Name);
                LoadPlans();
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }

        /// <summary>
        /// Analogs are compared only by TmAddr. The null-conditional gives null when an analog is
        /// absent, and the static Equals treats two nulls as equal, so two plans that both lack a
        /// fact analog match on that field.
        /// </summary>
        private static bool IsSamePlan(GraphicPlan left, GraphicPlan right)
        {
            return left.Id == right.Id
                && left.Name == right.Name
                && Equals(left.PlanTmAnalog?.TmAddr, right.PlanTmAnalog?.TmAddr)
                && Equals(left.FactTmAnalog?.TmAddr, right.FactTmAnalog?.TmAddr)
                && left.Nominal == right.Nominal
                && left.FaultMarginUpperInPercent == right.FaultMarginUpperInPercent
                && left.FaultMarginLowerInPercent == right.FaultMarginLowerInPercent
                && left.PlanStepInMinutes == right.PlanStepInMinutes;
        }

        /// <summary>
        /// Clears the list before fetching, so it stays empty while IsBusy is true and also after
        /// an error. The finally block resets IsBusy in both cases.
        /// </summary>
        private async void LoadPlans()
        {
            IsBusy = true;
            Plans.Clear();

            try
            {
                var dtoList = await _infr.DbService.GetGraphicPlans();
                var plans = dtoList.Select(dto => dto.MapToEntity()).ToList();
                await UpdateAnalogs(plans);
                Plans.AddRange(plans);
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gathers the plan and fact analog of every plan and drops the null ones. For example,
        /// three plans with one missing fact analog yield five analogs. The API call is skipped
        /// when none remain.
        /// </summary>
        private async Task UpdateAnalogs(System.Collections.Generic.List<GraphicPlan> plans)
        {
            var analogs = plans
                .SelectMany(plan => new Belbeno.Oik.Tm.Interfaces.TmAnalog[] { plan.PlanTmAnalog, plan.FactTmAnalog })
                .Where(analog => analog != null)
                .ToList();
            if (analogs.Count == 0)
                return;

            await _api.UpdateTagsPropertiesAndClassData(analogs, default(PreferApi));
        }
    }
}
