/*
 * A point map element that owns a list of atoms (markers, widgets, text, tags) drawn at its
 * location. Loading creates atoms by type. When phase 1 completes it computes the element's zoom
 * range from its atoms, activates widgets on input, and looks for latitude and longitude tag
 * slots. If both slots are found the point becomes movable: every poll reads the two analog tags
 * into Location. Each Location change is passed to the point atoms. Widgets activated in phase 1
 * are deactivated when managed resources are released.
 */
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.Resources;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Telerik.Windows.Controls.Map;

namespace Belbeno.Oik.Modules.Map.Documents.Common;

public class MapPointEntity : MapEntity
    {
        private bool _isMovable;
        private Location _location;


        #region Properties

        public override MapEntityType EntityType => MapEntityType.Point;
        public override bool IsMovable => _isMovable;


        public Location Location
            {
            get => _location;
            set
                {
                // Repeated values are ignored, so atoms are only notified of real changes.
                if (_location == value)
                    return;
                // The old value is kept before overwriting so that the event carries both
                // positions.
                var old = _location;
                _location = value;
                var eArgs = new LocationChangedEventArgs(old, value);
                foreach (var atom in Atoms)
                    {
                    var mPa = atom as MapPointAtom;
                    mPa?.OnLocationChanged(eArgs);
                    }
                }
            }

       
        public TagSlot LatitudeSlot { get; private set; }
        public TagSlot LongitudeSlot { get; private set; }

        #endregion



        public override string GetTypeInfo()
            {
            return IsMovable ? "Подвижный элемент" : "Точка";
            }

        public MapPointEntity(ICustomization customization, SharedPointData sharedData = null) : base (customization, sharedData)
            {
            // Shared data supplies the starting position. Without it the point starts empty.
            _location = sharedData?.Location ?? Location.Empty;
            }

        #region Anchor position support

        public override bool CanGetAnchorCoordinates()
            {
            return true;
            }

        public override Location GetAnchorCoordinates()
            {
            return Location;
            }

        public override bool CanAssignAnchorCoordinates()
            {
            return true;
            }

        public override void AssignAnchorCoordinates(Location location)
            {
            Location = location;
            }

        public override bool IntersectsWith(LocationRect geoRect)
            {
			// An empty point or an empty rectangle never intersects.
			return !Location.IsEmpty && !geoRect.IsEmpty && geoRect.Contains(Location);
            }

        #endregion


        #region Resource management

        protected override void ReleaseManagedResources()
            {
            base.ReleaseManagedResources();
            // Undoes the Activate calls made in CompletePhase1Protected for widget atoms.
            if(Atoms != null)
                foreach (var atom in Atoms)
                    if (atom is MapWidgetAtom mWa)
                        mWa.Widget?.Deactivate(true);
            }

        #endregion

        #region Phased loading

        protected override void CompletePhase1Protected(ComleteContext comleteContext)
            {
            base.CompletePhase1Protected(comleteContext);
                // Zoom range and widget activation are done only for the Input context. The slot
                // search below runs for every context.
                if (comleteContext == ComleteContext.Input)
                    {
                    ZoomRange = CalculateZoomRange();
                    if (Atoms != null)
                        foreach (var atom in Atoms)
                            if (atom is MapWidgetAtom mWa)
                                (mWa.Widget as IActivate)?.Activate();
                    }

                if(TagSlots == null)
                    return;
                // Only the first slot of each purpose is kept. The point becomes movable only once
                // both have been found, and the loop stops there. If either purpose is missing,
                // _isMovable stays false and the slot properties keep their previous values.
                var latFound = false;
                var lonFound = false;
                foreach (var slot in TagSlots)
                    {
                    if (!latFound && slot.TagPurpose == TagPurpose.Latitude)
                        {
                        latFound = true;
                        LatitudeSlot = slot;
                        }
                    if (!lonFound && slot.TagPurpose == TagPurpose.Longitude)
                        {
                        lonFound = true;
                        LongitudeSlot = slot;
                        }
                    if(!(latFound && lonFound))
                        continue;
                    _isMovable = true;
                    break;
                    }
            }

        /// <summary>
        /// Объединяет уровни видимости всех атомов и устанавливает как общий уровень видимости для элемента.
        /// </summary>
        private ZoomRange CalculateZoomRange()
            {
            // Takes the largest minimum and the smallest maximum over all atoms that have a zoom
            // range. For example, [2,10] and [5,15] give [5,10]. If there are no atoms, or none
            // has a range, the starting infinities are unchanged and ZoomRange.Empty is returned.
            var maxMin = double.NegativeInfinity;
            var minMax = double.PositiveInfinity;
            if (Atoms != null)
                foreach (var atom in Atoms)
                    {
                    if (atom.ZoomRange.IsEmpty)
                        continue;
                    var atomMin = atom.ZoomRange.Min;
                    var atomMax = atom.ZoomRange.Max;
                    if (maxMin < atomMin)
                        maxMin = atomMin;
                    if (minMax > atomMax)
                        minMax = atomMax;
                    }

            if (double.IsNegativeInfinity(maxMin) && double.IsPositiveInfinity(minMax))
                return ZoomRange.Empty;
            return new ZoomRange(maxMin, minMax);
            }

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
                    // A tag atom is created only when the entity has a main tag slot. Otherwise,
                    // as with unknown types, nothing is added.
                    if (MainTagSlot != null)
                        atom = new MapTagAtom(this);
                    break;
                }
            if (atom == null)
                {
                return;
                }
            // An atom that fails to load from XML is dropped rather than added half-initialised.
            if (!atom.LoadFromXElement(context))
                {
                return;
                }
            Atoms.Add(atom);
            }

        #endregion

        #region Movable support

        public override void OnPollExecuted()
        {
            // Tag values are refreshed by the base poll handling before the position is read from
            // them.
            base.OnPollExecuted();
            UpdateMovableLocation();
        }

        public void UpdateMovableLocation()
            {
	            // Non-movable points keep their stored location. Movable ones need both tags to be
	            // analog, otherwise the update is skipped.
	            if (!_isMovable)
	                return;

	            var lat = LatitudeSlot.TmTag as TmAnalog;
	            if (lat == null)
	                return;
	            var lon = LongitudeSlot.TmTag as TmAnalog;
	            if (lon == null)
	                return;

	            var latVal = lat.Value;
	            var lonVal = lon.Value;
	            // The setter notifies atoms only if the coordinates actually changed.
	            Location = new Location(latVal, lonVal);
            }
        #endregion

        #region Dto

        protected override void FillDto(MapEntityDto dto)
            {
            // An empty location is written as NaN for both coordinates.
            dto.Latitude = !Location.IsEmpty ? Location.Latitude : double.NaN;
            dto.Longitude = !Location.IsEmpty ? Location.Longitude : double.NaN;
            }

        #endregion
    }
