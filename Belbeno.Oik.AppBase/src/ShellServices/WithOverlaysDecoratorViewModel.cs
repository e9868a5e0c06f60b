/*
 * Concrete subclass of the overlay decorator that adds nothing and passes its document to the
 * base.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.ShellServices
{
    public class WithOverlaysDecoratorViewModel : WithOverlaysDecorator
    {
        public WithOverlaysDecoratorViewModel(IWithOverlaysDocument document) : base(document)
        {
        }
    }
}
