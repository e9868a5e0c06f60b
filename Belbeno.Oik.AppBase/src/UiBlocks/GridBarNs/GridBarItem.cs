/*
 * A view model for one bar entry that wraps an ICellDocument. Its position, alignment and
 * visibility raise change notifications through ModelBase. Grid placement depends on the owner: in
 * design mode GridColumn and GridRow return XIndex and YIndex, otherwise they return the stored
 * values. Template items get no RemoveCommand.
 */
using System.Windows.Input;
using System.Xml.Serialization;
using AppBaseNs.Interfaces;
using Tin.Core;

namespace AppBaseNs.UiBlocks.GridBarNs 
{
    public class GridBarItem : ModelBase, IGridBarItem 
    {
        private readonly GridBar _owner;
        private bool _visible = true;
        private readonly bool _isTemplate;
        
        public ICellDocument Document { get; }
        public ICommand RemoveCommand { get; }
        public IGridBar Owner { get { return _owner; } }

        public GridBarItem(GridBar owner, bool isTemplate, ICellDocument document) {
            ArgumentNullException.ThrowIfNull(owner, nameof(owner));
            ArgumentNullException.ThrowIfNull(document, nameof(document));

            _isTemplate = isTemplate;
            _owner = owner;
            Document = document;
            
            // Template items leave RemoveCommand null.
            if (isTemplate) {
                return;
            }                       
            RemoveCommand = owner.ItemRemoveCommand;
        }

        private bool _isDesignItem;
        public bool IsDesignItem { 
            get { return _isDesignItem;
            }
            set {
                SetPropertyValue(ref _isDesignItem, value);
            }
        }

        private bool _isFarAlign;
        public bool IsFarAlign { 
            get { return _isFarAlign;
            }
            set {
                SetPropertyValue(ref _isFarAlign, value);
            }
        }

        private int _xIndex;
        public int XIndex {
            get { return _xIndex;
            }
            set {
                if (_xIndex.Equals(value)) {
                    return;
                }
                _xIndex = value;
                // Notifies GridColumn instead of XIndex, because in design mode GridColumn reads
                // this value.
                NotifyOfPropertyChange(() => GridColumn);
            }
        }

        private int _yIndex;
        public int YIndex {
            get { return _yIndex;
            }
            set {
                if (_yIndex.Equals(value)) {
                    return;
                }
                _yIndex = value;
                // Notifies GridRow for the same reason XIndex notifies GridColumn.
                NotifyOfPropertyChange(() => GridRow);
            }
        }

        private int _gridColumn;
        public int GridColumn {
            // Example: with _gridColumn 3 and XIndex 5, this returns 3 normally and 5 in design
            // mode. The setter always writes _gridColumn, whatever the mode.
            get {
                if (!_owner.IsDesignMode) {
                    return _gridColumn;
                }
                return XIndex;
            }
            set {
                SetPropertyValue(ref _gridColumn, value);
            }
        }

        private int _gridRow;
        public int GridRow {
            // Same rule as GridColumn, using _gridRow and YIndex.
            get {
                if (!_owner.IsDesignMode) {
                    return _gridRow;
                }
                return YIndex;
            }
            set {
                SetPropertyValue(ref _gridRow, value);
            }
        }

        public bool Visible {
            get { return _visible;
            }
            set {
                SetPropertyValue(ref _visible, value);
            }
        }
    }
}
