/*
 * Input document with a caption, a labelled string value and OK and Cancel actions that close it
 * with a true or false result. Its test methods create a child copy of the same document type one
 * NestedLevel deeper and show it through a modal service. They copy the child's Value back when
 * the dialog returns true. Other tests show the pages document, a password prompt and a prefilled
 * input-string document.
 */
using System.ComponentModel.Composition;
using System.Windows;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.ShellServices;
using AppNs.Ui.D1Pages;
using Caliburn.Micro;

namespace AppNs.Ui.D1Input
{
    /// <summary>
    /// NonShared makes MEF create a new instance for each request, which the nested tests rely on
    /// to show a fresh child inside each dialog.
    /// </summary>
    [Export(typeof (ID1InputDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MainViewModel : Document, ID1InputDocument, IPartImportsSatisfiedNotification
    {
        #region IPartImportsSatisfiedNotification members

        void IPartImportsSatisfiedNotification.OnImportsSatisfied() {
        }

        #endregion

        public MainViewModel() {
            // Centers the document in its host.
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
        }

        protected override string GetShortDisplayName() {
            // With no Caption set, the tab falls back to a fixed title.
            return Caption ?? "Ввод строки";
        }

        public string Caption { get; set; }

        public string ValueLabel { get; set; }

        private string _value;
        public string Value {
            get { return _value; }
            set {
                // Skipping equal values avoids change notifications for no change.
                if (_value == value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        public int NestedLevel { get; set; }

        /// <summary>
        /// Filled by MEF after construction, so it is not available in the constructor, only in the
        /// test methods.
        /// </summary>
        [Import]
        private IInfrastructure _infr;

        /// <summary>
        /// Callback form of the nested test. The result callback copies the child's Value only on a
        /// true dialog result. The third argument changes the dialog caption once this level
        /// exceeds 3: at NestedLevel 4 the child is level 5 and its dialog reads "Уровень = 5 Ай
        /// йай".
        /// </summary>
        public void TestNestedShowModal_v1() {
            var doc = _infr.MakeDocument<ID1InputDocument>(new VarKey(FactoryIds.D1Input));

            doc.NestedLevel = NestedLevel + 1;
            doc.Caption = "Уровень = " + doc.NestedLevel;
            doc.ValueLabel = "Строка";
            // Concatenating with an empty string turns the level into text; level 2 gives "2".
            doc.Value = "" + doc.NestedLevel;
            //show 
            GetGlobalModalService().ShowModal(doc,
                                              (dialogResult, docx) => {
                                                  if (dialogResult) {
                                                      Value = doc.Value;
                                                  }
                                              },
                                              dlg => {
                                                  if (NestedLevel > 3) {
                                                      dlg.Caption = doc.Caption + " Ай йай";
                                                  }
                                              });
        }

        public void TestNestedShowModal() {
            // Shares the core with TestNestedWindow; only the modal service differs.
            TestNestedShowModalCore(GetGlobalModalService());
        }

        public void TestNestedWindow() {
            TestNestedShowModalCore(_infr.WindowModalService);
        }

        /// <summary>
        /// Awaitable form of the same nested test. Being async void, it returns to the caller at
        /// the first await. It copies the child's Value only when the awaited result is true.
        /// </summary>
        private async void TestNestedShowModalCore(IGlobalModalService modalService)
        {
            var doc = _infr.MakeDocument<ID1InputDocument>(new VarKey(FactoryIds.D1Input));

            doc.NestedLevel = NestedLevel + 1;
            doc.Caption = "Уровень = " + doc.NestedLevel;
            doc.ValueLabel = "Строка";
            doc.Value = "" + doc.NestedLevel;
            //show 
            bool result = await modalService.ShowAsync(doc,
                                    dlg => {
                                                      if (NestedLevel > 3) {
                                                          dlg.Caption = doc.Caption + " Ай йай";
                                                      }
                                                  });
            if (result)
            {
                Value = doc.Value;
            }
        }

        /// <summary>
        /// Shows the three-page document modally; its page values are not read back here.
        /// </summary>
        public async void TestPages() {
            var doc = _infr.MakeDocument<ID1PagesDocument>(new VarKey(FactoryIds.D1Pages));
            //show 
            bool result = await GetGlobalModalService().ShowAsync(doc);
        }

        public async void Test2() {
            string password = await GetGlobalModalService().InputStringAsync("Ввод пароля", "Пароль", "Выходи");
            // A null result leaves Value unchanged.
            if (password == null) {
                return;
            }

            Value = password;
        }

        /// <summary>
        /// Creates the input-string document by its string key, and the callback fills caption,
        /// label and value before it shows. A null result means no document came back and Value
        /// stays as it was.
        /// </summary>
        public async void Test3() {
            var captioned = await GetGlobalModalService()
                .ShowAsync<IInputStringDocument>(new VarKey("InputString"), (dlg, docx) => {
                                 docx.Caption = "Контрольный вопрос";
                                 docx.ValueLabel = "Как зовут вашу кошку";
                                 docx.Value = "Челси";
                             });
                                           
            if (captioned == null) {
                return;
            }

            Value = captioned.Value;
        }
        public void DoOk() {
            // The true or false passed to TryClose becomes the result the opener receives from its
            // modal service.
            TryClose(true);
        }

        public void DoCancel() {
            TryClose(false);
        }
    }
}
