using Belbeno.Oik.Web.ClientX.Models.Tm;

namespace Belbeno.Oik.Web.ClientX.Models.Scheme
{
    /// <summary>
    /// Список телеметрических тегов подстанции со значениями</summary>
    /// <remarks>
    /// Существующие три списка (сигнал, измерение и накопительный) сделаны отдельными</remarks>
    public class SchemeTmTagList
    {
        /// <summary>
        /// Идентификатор подстанции для легкого поиска</summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// Имя подстанции</summary>
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// The three lists are kept separate by tag type and are get-only, so callers fill them in
        /// place rather than replacing them.
        /// </summary>
        public List<TmStatus> TmStatuses { get; } = new();
        public List<TmAnalog> TmAnalogs { get; } = new();
        public List<TmAccum> TmAccums { get; } = new();
    }
}
