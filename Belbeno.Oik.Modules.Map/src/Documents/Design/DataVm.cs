/*
 * View model for a side document that shows the designer's data list, exported through MEF with a
 * new instance for each import. It keeps the DataView once that view is attached and forwards
 * filter and refresh requests to it; while no view is attached these requests do nothing. The
 * owning designer arrives later through SetOwner and is exposed as Designer. Refreshes requested
 * through the interface run only while the document is active, and showing the side document
 * always refreshes.
 */
namespace Belbeno.Oik.Modules.Map.Documents.Design
{
    using System.ComponentModel.Composition;
    using System.Windows.Input;
    using AppBaseNs.Interfaces;
    using AppBaseNs.ShellServices;
    using Caliburn.Micro;
    using Belbeno.Oik.Modules.Map.Documents.Common;
    using Belbeno.Oik.Modules.Map.Interfaces;
    using Misc;

    [Export(typeof(IMapDesignerDataDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class DataVm: Document, IMapDesignerDataDocument
    {
        private readonly IInfrastructure _infr;
        private IMapDesignerInternal _owner;
        private DataView _view;
        private bool _useFilter;

        public IMapDesignerInternal Designer => _owner;
        public ICommand AddEntityCommand { get; set; }

        public bool UseFilter
        {
            get { return _useFilter; }

            // Equal values return early, so the view is filtered again and the change raised only
            // on a real change.
            set
            {
                if (value == _useFilter)
                {
                    return;
                }

                _useFilter = value;
                _view?.ApplyFilter(_useFilter);
                NotifyOfPropertyChange(nameof(UseFilter));
            }
        }

        [ImportingConstructor]
        public DataVm(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "";
        }

        protected override void OnBaseCreated()
        {
            base.OnBaseCreated();
            OverrideViewType(typeof(DataView));
        }

        protected override void OnViewAttached(object view, object context)
        {
            // The cast throws for a view of any other type; the stored view is what GetView
            // returns and what filter and refresh calls act on.
            _view = (DataView)view;
        }

        public override object GetView(object context = null)
        {
            return _view;
        }

        void IMapDesignerDataDocument.SetOwner(IMapDesignerInternal owner)
        {
            _owner = owner;
        }

        void IMapDesignerDataDocument.RefreshList()
        {
            // Inactive documents skip the refresh, because SideDocument_OnShow refreshes when the
            // document is shown again.
            if (!IsActive)
            {
                return;
            }

            RefreshListCore();
        }


        protected override bool SideDocument_OnShow()
        {
            RefreshListCore();
            return base.SideDocument_OnShow();
        }

        private void RefreshListCore()
        {
            _view?.RefreshList();
        }
    }
}
