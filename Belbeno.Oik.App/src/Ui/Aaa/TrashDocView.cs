/*
 * Declares a shell document tagged with its factory id, name and view type. It is exported to MEF
 * as non-shared, so each import yields a new instance. It can ask the shell to open another
 * TrashDoc and can show an alert through its modal service.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;


namespace AppNs.Ui.Aaa
{
    [RegularDocument(FactoryId = "TrashDoc", FactoryName = "Trash", DocumentType = typeof(TrashDoc))]
    [ViewType(typeof(TrashDocView))]
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TrashDoc : Document
    {
        private static int _counter1, _counter2;
        public int Num { get; }


        protected override string GetShortDisplayName()
        {
            return $"Trash {DocId}";
        }

        public TrashDoc()
        {
            // The first instance gets 1, the next gets 2, and so on across the process.
            Num = ++_counter1;
        }

        public void LoadNewDocument()
        {
            // Each call passes the next _counter2 value as a key, so successive calls never repeat
            // it.
            Infrastructure.Shell.ShowDocumentH(TryGetWorkspaceHolder(), new VarKey("TrashDoc"), null, new VarKey(++_counter2), null, null);
        }

        public async void ShowModalDialog()
        {
            await GetRelevantModalService().AlertAsync("Hello");
        }
    }

    public partial class TrashDocView : UserControl
    {
    }
}
