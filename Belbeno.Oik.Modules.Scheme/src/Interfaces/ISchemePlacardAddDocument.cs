using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Interfaces
{
    /// <summary>
    /// Dialog for adding a placard; the selected values are read back after it closes.
    /// </summary>
    public interface ISchemePlacardAddDocument : IDocument
    {
        SchemePlacardType PlacardTypeSelected { get; }

        SchemePlacardScale PlacardScaleSelected { get; }

        SchemePlacardPosition PlacardPositionSelected { get; }

        /// <summary>
        /// Null when no index was chosen.
        /// </summary>
        int? PlacardIndex { get; }

        string PlacardComment { get; }

        /// <summary>
        /// Preselects the placard type with this id when the dialog opens.
        /// </summary>
        ISchemePlacardAddDocument SetDefaultPlacardTypeId(int defaultPlacardTypeId);

        /// <summary>
        /// Устанавливает, можно ли вывести на схему предупредительный плакат "Заземление на <...>"
        /// </summary>
        /// <param name="tob"> Устройство </param>
        /// <param name="position"> Положение плаката </param>
        /// <param name="scale"> Масштаб плаката </param>
        ISchemePlacardAddDocument SetIsPermittedGround(Tob tob, TmPlacardPosition position, float scale);

        /// <summary>
        /// Update visibility
        /// </summary>
        ISchemePlacardAddDocument UpdateTypesVisibility(SchemeSettings schemeSettings, bool isSwitchingDevice, bool canGroundBeAdded);
    }
}
