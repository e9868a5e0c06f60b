using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Events.Interfaces
{
    /// <inheritdoc cref="IDocument"/>
    /// <summary>
    /// Документ, отображающий каналы, в которых отключена запись событий
    /// </summary>
    public interface ITagsWithBlockedEvents : IDocument
    {
       /// <summary>
       /// Returns an IDocument rather than void, so the call can be chained after setting the owner
       /// document.
       /// </summary>
       IDocument SetOwner(IDocument owner);
    }
}
