using Belbeno.Oik.Webadmin.Models.PropertyGrid.Attributes;

namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Stored as short, so the values must fit in 16 bits. The numbers 0, 1 and 2 are fixed and
    /// should not be renumbered. Each value maps to a localized name through its resource key.
    /// </summary>
    public enum ReserveType : short
    {

        /// <summary>
        ///  Сервер не является резервным.
        /// </summary>
        /// 
        [LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__ReserveType_NoReserve")]
        NoReserve = 0,
        /// <summary>
        /// Сервер является основным.
        /// </summary>
        [LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__ReserveType_Main")]
        Main = 1,
        /// <summary>
        /// Сервер является резервным.
        /// </summary>
        [LocalizedName(ResourceKey = "ReservedNodePropertyPresentation__ReserveType_Reserve")]
        Reserve = 2
    }
}
