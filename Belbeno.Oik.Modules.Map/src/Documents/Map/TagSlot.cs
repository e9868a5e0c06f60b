using JetBrains.Annotations;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Тэг, вид тэга а также его заметка.
    /// </summary>
    [PublicAPI]
    public class TagSlot
    {
        /// <summary>
        /// Вид тэга.
        /// </summary>
        public TagPurpose TagPurpose { get; set; }

        /// <summary>
        /// Заметка.
        /// </summary>
        [CanBeNull]
        public string Caption { get; set; }

        /// <summary>
        /// Тэг.
        /// </summary>
        [CanBeNull]
        public TmAddr TmAddr { get; set; }


        /// <summary>
        /// Заметка или имя тэга, если <see cref="Caption"/> равно нулю.
        /// </summary>
        [NotNull]
        public string CaptionOrName => string.IsNullOrEmpty(Caption) ? (TmTag?.Name ?? string.Empty) : Caption;

        /// <summary>
        /// Тэг.
        /// </summary>
        [CanBeNull]
        public TmTag TmTag { get; set; }


        /// <summary>
        /// Определяет, является ли данный слот определенным, то есть является 
        /// ли он осмысленным для использования.
        /// </summary>
        public bool IsValidDefinition()
        {
            // A slot is usable only when it has a purpose other than Unknown and an address. A
            // TmTag is not required.
            return TagPurpose != TagPurpose.Unknown && TmAddr != null;
        }
    }
}
