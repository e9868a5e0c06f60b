/*
 * Holders passed around while iterating documents: a document with its decorator, and a cancel
 * flag.
 */
using Belbeno.Oik.Utils.Services;

namespace AppBaseNs.Interfaces
{
    public class DocumentWithLocation
    {
        public IDocumentBase Document { get; set; }
        public IDocumentDecorator Decorator { get; set; }

        /// <summary>
        /// Clears both references so the holder can be reused without keeping the previous document
        /// alive.
        /// </summary>
        public void Clear()
        {
            Document = null;
            Decorator = null;
        }
    }

    public class DocumentIterationContext
    {
        public bool WasCancelled { get; set; }
        /// <summary>
        /// Get-only and created once, so every step of an iteration reuses and overwrites the same
        /// holder.
        /// </summary>
        public DocumentWithLocation DocumentWithLocation { get; } = new DocumentWithLocation();
    }
}
