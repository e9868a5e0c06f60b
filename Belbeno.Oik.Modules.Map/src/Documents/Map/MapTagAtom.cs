using AppBaseNs.Resources;
using System;
using System.Xml.Linq;
using Telerik.Windows.Controls.Map;
using JetBrains.Annotations;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Modules.Map.DataServices;
using AppBaseNs.IO;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    /// <summary>
    /// Текстовый (вообще говоря) атом тэга. Его тип атома требуется именно
    /// для его автоматической настройки (подбора цветов заливки, оформления).
    /// </summary>
    [PublicAPI]
    public class MapTagAtom : MapTextAtom
    {
        /// <summary>
        /// Тип данного атома карты.
        /// </summary>
        public override MapAtomType AtomType => MapAtomType.PointTag;

        /// <summary>
        /// Данные тэга-описателя атома.
        /// </summary>
        [NotNull]
        public TagSlot MainTagSlot => Owner.MainTagSlot;


        public MapTagAtom([NotNull] MapPointEntity owner)
            : base(owner)
        {
            Stroke = ResourceDescriptor.Create(() => ArKeys.MapStrokeBrushLight1);

            // MainTagSlot.TmAddr must be set before construction, otherwise this throws. Tlm tags
            // get fill brush 4 and every other type gets brush 2.
            Fill = MainTagSlot.TmAddr.Type == TmType.Tlm
                ? ResourceDescriptor.Create(() => ArKeys.MapFillBrush4)
                : ResourceDescriptor.Create(() => ArKeys.MapFillBrush2);
        }
        
        
        protected override bool LoadRootAttribute(LoadingContext context, XAttribute attr)
        {
            switch (attr.Name.LocalName)
            {
                // A Text attribute is consumed and discarded, so the base class never assigns it
                // to a tag atom.
                case nameof(Text):
                    return true;
            }

            return base.LoadRootAttribute(context, attr);
        }

    }
}
