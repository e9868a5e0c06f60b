/*
 * Extension helpers for showing modal documents. Each builds a document through the
 * IInfrastructure factory resolved from IoC, fills it, awaits the modal service, and returns the
 * document's data only when the dialog result is true; otherwise it returns null or default.
 * ForEach adds an indexed walk over any sequence.
 */
using System.Threading.Tasks;
using Caliburn.Micro;

namespace AppBaseNs.Interfaces
{
    public static class AppExtensions
    {
        public static async Task<string> InputStringAsync(this IModalService modalService, string caption, string valueLabel, string initialValue)
        {


            var infrastructure = IoC.Get<IInfrastructure>();
            // The document comes from the FactoryIds.InputString factory key. Its caption, label
            // and value are set before showing, so the dialog opens with them.
            var doc = infrastructure.MakeDocument<IInputStringDocument>(new VarKey(FactoryIds.InputString));
            doc.Caption = caption;
            doc.ValueLabel = valueLabel;
            doc.Value = initialValue;
            var result = await modalService.ShowModalAsync(doc);
            // A false result drops the edited value and yields null. An accepted empty input comes
            // back as an empty string, not null.
            return result ? doc.Value : null;
        }

        public static async Task<TDoc> ShowModalAsync<TDoc>(this IModalService modalService, VarKey factoryId, System.Action<IDialogContext,TDoc> prepareDialog) where TDoc:class, IDocument
        {


            var infrastructure = IoC.Get<IInfrastructure>();
            TDoc doc = infrastructure.MakeDocument<TDoc>(factoryId);
            // The caller's two-argument callback is wrapped so that the service, which passes only
            // the dialog context, also hands over the created document. Without a callback, null
            // goes on to the service.
            System.Action<IDialogContext> myPrepareDialog = null;
            if (prepareDialog != null)
            {
                myPrepareDialog = dialogContext =>
                {
                    prepareDialog(dialogContext, doc);
                };
            }
            var result = await modalService.ShowModalAsync(doc, myPrepareDialog);
            // For a class type, default is null, so a cancelled dialog returns null.
            return  result ? doc : default;
        }

        /// <summary>Runs the action on each item with the item's position, counted from 0; returns the items.</summary>
        public static System.Collections.Generic.IEnumerable<T> ForEach<T>(this System.Collections.Generic.IEnumerable<T> items, System.Action<T, int> action)
        {
            var index = 0;
            foreach (var item in items) action(item, index++);
            // The same sequence object is returned, so a lazy sequence is enumerated again if the
            // caller walks it.
            return items;
        }
    }
}
