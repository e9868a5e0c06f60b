/*
 * Map entity placed at a single location, which starts from the shared data and is pushed to every
 * point atom when it changes. After loading, the entity is movable only if both a Latitude and a
 * Longitude tag slot exist. Each poll then reads both analog values and moves the entity.
 */
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.Map;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Documents.Map
{
    public class MapPointEntity : MapEntity
    {
        private bool _isMovable;
        private TagSlot _latitudeSlot;
        private TagSlot _longitudeSlot;
        private Location _location;

        /// <inheritdoc />
        public override MapEntityType EntityType => MapEntityType.Point;

        public new SharedPointData SharedData => (SharedPointData) base.SharedData;

        /// <inheritdoc />
        public override bool IsMovable => _isMovable;

        public Location Location
        {
            get => _location;
            set
            {
                // Equal locations return early, so atoms are not notified on polls that read
                // unchanged values.
                if (_location == value) return;
                var previousLocation = _location;
                _location = value;
                NotifyOfPropertyChange(nameof(Location));

                // Notify all point atoms
                var args = new LocationChangedEventArgs(previousLocation, value);
                foreach (var a in Atoms)
                    if (a is MapPointAtom pointAtom)
                        pointAtom.OnLocationChanged(args);
            }
        }

        public MapPointEntity(SharedPointData sharedData) : base(sharedData)
        {
            _location = sharedData.Location;
        }

        /// <inheritdoc />
        protected override void Complete()
        {
            base.Complete();
            if (TagSlots == null) return;
            // The first Latitude slot and the first Longitude slot are kept, and the loop stops
            // once both are found. If either is missing, the entity stays fixed.
            var latitudeFinded = false;
            var longitudeFinded = false;
            foreach (var tag in TagSlots)
            {
                if (!latitudeFinded && tag.TagPurpose == TagPurpose.Latitude)
                {
                    latitudeFinded = true;
                    _latitudeSlot = tag;
                }

                if (!longitudeFinded && tag.TagPurpose == TagPurpose.Longitude)
                {
                    longitudeFinded = true;
                    _longitudeSlot = tag;
                }

                if (latitudeFinded && longitudeFinded)
                {
                    _isMovable = true;
                    break;
                }
            }
        }

        /// <inheritdoc />
        protected override void LoadAtom(LoadingContext context, MapAtomType atomType)
        {
            MapAtom atom = null;
            switch (atomType)
            {
                case MapAtomType.PointMarker:
                    atom = new MapMarkerAtom(this);
                    break;

                case MapAtomType.PointWidget:
                    atom = new MapWidgetAtom(this);
                    break;

                case MapAtomType.PointText:
                    atom = new MapTextAtom(this);
                    break;

                case MapAtomType.PointTag:
                    // A tag atom needs a main tag slot, which LoadTagSlots sets before atoms are
                    // loaded; without one the atom is dropped.
                    if (MainTagSlot != null)
                        atom = new MapTagAtom(this);
                    break;
            }

            if (atom == null) return;
            // Atoms that fail to load from their element are discarded instead of added.
            if (!atom.LoadFromXElement(context)) return;
            Atoms.Add(atom);
        }

        /// <inheritdoc />
        public override void OnPollExecuted()
        {
            base.OnPollExecuted();
            UpdateMovableLocation();
        }

        public void UpdateMovableLocation()
        {
            if (!_isMovable) return;

            // Both slot tags are read as TmAnalog values, and latitude goes first into Location.
            // For example, 55.7 and 37.6 give Location(55.7, 37.6).
            var latitude = ((TmAnalog) _latitudeSlot.TmTag).Value;
            var longitude = ((TmAnalog) _longitudeSlot.TmTag).Value;
            Location = new Location(latitude, longitude);
        }
    }
}
