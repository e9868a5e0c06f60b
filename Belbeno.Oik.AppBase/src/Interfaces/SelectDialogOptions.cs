/*
 * Option bags a caller fills before opening the select, multi-select, document and prompt dialogs.
 * Each holds optional title, content and button texts, plus the choices and the starting
 * selection. No property has an initializer, so every collection starts null until the caller sets
 * it.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using Belbeno.Oik.Tm.Interfaces;

namespace AppBaseNs.Interfaces
{
    public class SelectDialogOptions
    {
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? OkButtonContent { get; set; }
        public string? CancelButtonContent { get; set; }
        /// <summary>
        /// Maps each choosable int key to the text shown for it; as a dictionary it holds each key
        /// at most once.
        /// </summary>
        public Dictionary<int, string> Values { get; set; }
        /// <summary>
        /// Null means no preset choice; nothing here checks that a given value is one of the Values
        /// keys.
        /// </summary>
        public int? DefaultValue { get; set; }
        public bool IsFilterVisible { get; set; }
    }

    public class SelectGuidDialogOptions
    {
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? OkButtonContent { get; set; }
        public string? CancelButtonContent { get; set; }
        public Dictionary<Guid, string> Values { get; set; }
        public Guid? DefaultValue { get; set; }
        public bool IsFilterVisible { get; set; }
    }

    public class MultiSelectDialogOptions
    {
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? OkButtonContent { get; set; }
        public string? CancelButtonContent { get; set; }
        public Dictionary<int, string> Values { get; set; }
        /// <summary>
        /// The keys to mark at the start: a collection rather than one nullable value as in the
        /// single-choice bags, and null when unset.
        /// </summary>
        public ICollection<int> DefaultValues { get; set; }
        public bool IsFilterVisible { get; set; }
    }

    public class SelectVarKeyOptions
    {
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? OkButtonContent { get; set; }
        public string? CancelButtonContent { get; set; }
        public IList<VarKeyPresentation> Choices { get; set; }
        /// <summary>
        /// Two forms of the starting choice: one of the Choices items, or a key.
        /// </summary>
        public VarKeyPresentation InitialItem { get; set; }
        public VarKey InitialKey { get; set; }
    }

    public class SelectDocumentOptions
    {
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? OkButtonContent { get; set; }
        public string? CancelButtonContent { get; set; }
        public IEnumerable<DocumentDto> Documents { get; set; }
        /// <summary>
        /// Not nullable, so an unset default reads as Guid.Empty rather than as no default.
        /// </summary>
        public Guid DefaultValueId { get; set; }
        public bool RequiresBindingType { get; set; }
    }

    /// <summary>
    /// Adds only a nullable starting date to the prompt options it derives from.
    /// </summary>
    public class PromptDateTimeDialogOptions : PromptDialogOptions
    {
        public DateTime? DefaultValue { get; set; }
    }

    public class PromptTmAddrOrListDialogOptions
    {
        public string? Title { get; set; }
        public string? Content { get; set; }
        public string? OkButtonContent { get; set; }
        public string? CancelButtonContent { get; set; }
        public TmType TmType { get; set; }
        public TmAddr? DefaultValue { get; set; }
        public int? MaxCount { get; set; }
    }
}
