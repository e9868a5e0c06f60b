/*
 * Dialog view model for choosing a placemark layer name. The user either types a new name or picks
 * one from a list built from existing layers. On confirmation the chosen name is copied into Value
 * and the dialog closes with a true result. A typed name takes precedence over a selected one. The
 * dialog cannot be dismissed by clicking outside it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Modules.Map.V2Model;

namespace Belbeno.Oik.Modules.Map.Documents.MapV2PlacemarkEditor
{
    [Export(typeof(IMapV2PlacemarkEditorLayer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class MapV2PlacemarkEditorLayerViewModel : Document, IMapV2PlacemarkEditorLayer
    {
        private string _NewValue;
        private string _SelectedKnownValue;
        private string _Value;

        public override DialogOptions GetDialogOptions()
        {
            return new DialogOptions(DialogHeaderType.Infrastructural)
            {
                CloseWhenClickOutside = false
            };
        }

        public string NewValue
        {
            get { return _NewValue; }
            set
            {
                if (string.Equals(_NewValue, value))
                {
                    return;
                }

                _NewValue = value;
                // By Caliburn.Micro convention, CanDoOk guards the DoOk action. It depends on both
                // NewValue and SelectedKnownValue, so each of their setters raises its change to
                // refresh the OK button.
                NotifyOfPropertyChange(() => CanDoOk);
                NotifyOfPropertyChange(() => NewValue);
            }
        }

        public string SelectedKnownValue
        {
            get { return _SelectedKnownValue; }
            set
            {
                if (string.Equals(_SelectedKnownValue, value))
                {
                    return;
                }

                _SelectedKnownValue = value;
                NotifyOfPropertyChange(() => CanDoOk);
                NotifyOfPropertyChange(() => SelectedKnownValue);
            }
        }

        public IObservableCollection<string> KnownValues { get; } = new BindableCollection<string>();

        public string Value
        {
            get { return _Value; }
            set
            {
                if (string.Equals(_Value, value))
                {
                    return;
                }

                _Value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }

        /// <summary>
        /// Either source is enough. For example, an empty NewValue with SelectedKnownValue "A"
        /// gives true.
        /// </summary>
        public bool CanDoOk => !string.IsNullOrEmpty(NewValue) || !string.IsNullOrEmpty(SelectedKnownValue);

        public MapV2PlacemarkEditorLayerViewModel()
        {
        }

        /// <summary>
        /// Replaces the list with the layer names in the given order. Duplicates are kept, and a
        /// null list throws.
        /// </summary>
        public void SetKnownLayers(List<MapLayer> layers)
        {
            KnownValues.Clear();
            KnownValues.AddRange(layers.Select(l => l.Name));
        }

        /// <summary>
        /// Example: NewValue "Roads" and SelectedKnownValue "Water" give Value "Roads". If both are
        /// empty, nothing happens and the dialog stays open.
        /// </summary>
        public void DoOk()
        {
            if (!string.IsNullOrEmpty(NewValue))
            {
                Value = NewValue;
                TryClose(true);
                return;
            }

            if (!string.IsNullOrEmpty(SelectedKnownValue))
            {
                Value = SelectedKnownValue;
                TryClose(true);
                return;
            }

            // Do nothing
        }

        public void DoCancel()
        {
            TryClose(false);
        }
    }
}
