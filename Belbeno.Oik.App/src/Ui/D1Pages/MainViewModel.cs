/*
 * Three-page wizard that holds one current page number from 1 to 3 and exposes the matching page
 * object for binding. The next and previous commands move that number within its range and are
 * disabled on the last and first page. The OK and Cancel commands close the document with true or
 * false. Each page carries two text fields, preset in the constructor.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Tin.Core.Commands;

namespace AppNs.Ui.D1Pages
{
    /// <summary>
    /// NonShared gives every request its own wizard, so values and page position are not carried
    /// between showings.
    /// </summary>
    [Export(typeof (ID1PagesDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainViewModel : Document, ID1PagesDocument, IPartImportsSatisfiedNotification
    {
        #region IPartImportsSatisfiedNotification members

        void IPartImportsSatisfiedNotification.OnImportsSatisfied() {
        }

        #endregion

        #region Overriden members

        public override string GetFullDisplayName() {
            return "Demo Input Data Of Multiple Pages";
        }

        protected override string GetShortDisplayName() {
            return "InputPages";
        }

        protected override void OnInitialize() {
            base.OnInitialize();
        }

        protected override void OnActivate() {
            base.OnActivate();
        }

        #endregion

        public MainViewModel() {
            Page1 = new Page1()
                    {
                        Text1 = "Jo",
                        Text2 = "La"
                    };

            Page2 = new Page2()
                    {
                        Text1 = "Rivertown",
                        Text2 = "Maple"
                    };

            Page3 = new Page3()
                    {
                        Text1 = "Quuu",
                        Text2 = "Aaaa"
                    };

            // Written to the field directly, so no notifications are raised during construction;
            // the wizard starts on page 1.
            _currentPageNum = 1;

            OkCommand = new RelayCommand(a =>
                                         {
                                             TryClose(true);
                                         });

            CancelCommand = new RelayCommand(a =>
                                             {
                                                 TryClose(false);
                                             });

            NextPageCommand = new RelayCommand(a =>
                                               {
                                                   GoNextPage();
                                               },
                                               cond => !IsLastPage);

            PrevPageCommand = new RelayCommand(a =>
                                               {
                                                   GoPrevPage();
                                               },
                                               cond => !IsFirstPage);
        }

        public Page1 Page1 { get; }

        public Page2 Page2 { get; }

        public Page3 Page3 { get; }

        public ICommand OkCommand { get; }
        public ICommand CancelCommand { get; }

        public ICommand NextPageCommand { get; }
        public ICommand PrevPageCommand { get; }

        [Import]
        private IInfrastructure _infr;

        private int _currentPageNum;

        public int CurrentPageNum {
            get { return _currentPageNum; }
            // CurrentPage, CurrentPageId, IsFirstPage and IsLastPage are all computed from the
            // page number. Each is notified here, or bindings to them would keep showing the
            // previous page's values.
            private set {
                if (_currentPageNum == value) return;
                _currentPageNum = value;
                NotifyOfPropertyChange(() => CurrentPageNum);
                NotifyOfPropertyChange(() => CurrentPage);
                NotifyOfPropertyChange(() => CurrentPageId);
                NotifyOfPropertyChange(() => IsFirstPage);
                NotifyOfPropertyChange(() => IsLastPage);
            }
        }

        public PageBase CurrentPage => GetPage(_currentPageNum);

        public bool IsFirstPage => _currentPageNum == 1;

        /// <summary>
        /// Page 3 is the last page; changing the page count means changing this, GetPage and the
        /// guard in GoNextPage together.
        /// </summary>
        public bool IsLastPage => _currentPageNum == 3;

        /// <summary>
        /// Page 2 gives "P2".
        /// </summary>
        public string CurrentPageId => "P" + _currentPageNum;

        /// <summary>
        /// Any number outside 1 to 3, such as 0 or 4, falls back to Page1.
        /// </summary>
        public PageBase GetPage(int num) {
            switch (num) {
                case 1:
                    return Page1;
                case 2:
                    return Page2;
                case 3:
                    return Page3;
                default:
                    return Page1;
            }
        }

        public void GoNextPage() {
            // Keeps the number within range: from 2 it moves to 3, and at 3 it does nothing.
            if (_currentPageNum == 3) return;
            CurrentPageNum++;
        }

        public void GoPrevPage() {
            // At page 1 it does nothing, so the number never drops below 1.
            if (_currentPageNum == 1) return;
            CurrentPageNum--;
        }
    }
}
