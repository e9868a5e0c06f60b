/*
 * Backs the editor for a point element on the map: it holds the element's coordinates, a movable
 * flag, two telemetry address fields for live longitude and latitude, and an ordered list of atom
 * editors. PrepareNewData or WriteEditableDataVirtual fill these fields from a creation location
 * or from an existing MapPointEntity. ProceedResultBegin copies them back onto a MapPointEntity
 * passed to it. The atom list is changed through three commands that are shared by every
 * EditableAtom it holds.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Caliburn.Micro;
using Telerik.Windows.Controls.Map;

using Tin.Core.Commands;


using AppBaseNs.Interfaces;
using AppBaseNs.DataPresentation;

using Belbeno.Oik.Modules.Map.Interfaces;

using Belbeno.Oik.Modules.Map.Documents.Common;

namespace Belbeno.Oik.Modules.Map.Editors
{
  internal class EditableEntity4Point : EditableEntityBaseEh
  {
    #region Свойства

    public new MapPointEntity SourceEntity
    {
      get { return (MapPointEntity)base.SourceEntity; }
    }

    public ICommand AddAtomCommand { get; private set; }
    public ICommand RemoveAtomCommand { get; private set; }
    public ICommand EditAtomCommand { get; private set; }

    /// <summary>
    /// Both address fields accept empty input. They are loaded only when the sample is movable and
    /// are read only when IsMovable is set.
    /// </summary>
    public EditableTma LongitudeTma { get; } = new EditableTma(TmaType.Analog, isNullInputAllowed: true);
    public EditableTma LatitudeTma { get; } = new EditableTma(TmaType.Analog, isNullInputAllowed: true);

    private bool _isMovable;
    public bool IsMovable
    {
      get { return _isMovable; }
      set { SetPropertyValue(ref _isMovable, value); }
    }

    public double Longitude { get; set; }
    public double Latitude { get; set; }

    public BindableCollection<EditableAtom> Atoms { get; } = new BindableCollection<EditableAtom>();

    public override string? EntityName => "Элемент схемы";

    protected override Type? LocateEditorInterfaceType()
    {
      return typeof(IEntityEditor4Point);
    }

    #endregion

    #region Конструкторы

    public EditableEntity4Point(IMapDesignerInternal hostServices, MapPointEntity sourceEntity)
        : base(hostServices, sourceEntity)
    {
      // A new atom joins Atoms only when AddAsync returns true. If that dialog is cancelled, the
      // atom is dropped.
      this.AddAtomCommand = new RelayCommand(async p =>
      {
        var atom = CreateEditableAtom(atom: null);

        if (!await atom.AddAsync()) return;

        Atoms.Add(atom);
      });

      this.RemoveAtomCommand = RelayCommand.Create<EditableAtom>(atom =>
      {
        Atoms.Remove(atom);
      });

      this.EditAtomCommand = RelayCommand.Create<EditableAtom>(async atom =>
      {
        // The result is not used. The edit works on the atom in place, and a cancel restores its
        // original data.
        var result = await atom.EditAsync(restoreOriginalDataWhenCancel: true);
      });
    }

    #endregion

    #region Методы

    protected override void PrepareNewData(CreationContext creationContext)
    {
      var location = creationContext.Location;
      this.Longitude = location.Longitude;
      this.Latitude = location.Latitude;
    }

    protected override void WriteEditableDataVirtual(MapEntity sample)
    {
      base.WriteEditableDataVirtual(sample);
      WriteEditableDataSpecific((MapPointEntity)sample);
    }

    private void WriteEditableDataSpecific(MapPointEntity sample)
    {
      this.IsMovable = sample.IsMovable;
      this.Longitude = sample.Location.Longitude;
      this.Latitude = sample.Location.Latitude;

      // For a non-movable sample the address fields are not cleared, so they keep whatever they
      // held before.
      if (sample.IsMovable)
      {
        this.LongitudeTma.UnsafeSetData(TmaStruct.FromTmAddr(sample.LongitudeSlot?.TmAddr));
        this.LatitudeTma.UnsafeSetData(TmaStruct.FromTmAddr(sample.LatitudeSlot?.TmAddr));
      }

      // Clearing first means repeated calls replace the list instead of adding duplicates. Every
      // atom in the sample must be a MapPointAtom, or the cast throws.
      this.Atoms.Clear();

      foreach (var atom in sample.Atoms)
      {
        this.Atoms.Add(CreateEditableAtom(atom: (MapPointAtom)atom));
      }
    }

    public void WriteEditableData(MapPointEntity? sample)
    {
      // A null sample is ignored and leaves the current editable data unchanged.
      if (sample == null) return;
      WriteEditableDataVirtual(sample);
    }

    private EditableAtom CreateEditableAtom(MapPointAtom? atom)
    {
      // Each atom receives this editor's shared Remove and Edit commands, so its actions act on
      // this Atoms collection.
      var returnValue = new EditableAtom(this.HostServices, atom)
      {
        Parent = this,
        DialogPlace = DialogPlace.MainWindow,

        RemoveCommand = this.RemoveAtomCommand,
        EditCommand = this.EditAtomCommand,
      };

      returnValue.Configure();

      return returnValue;
    }

    protected override MapEntity CreateResultCore()
    {
      return new MapPointEntity(this.HostServices.EntityCustomization);
    }

    protected override void ProceedResultBegin(MapEntity baseEntity)
    {
      base.ProceedResultBegin(baseEntity);
      var entity = (MapPointEntity)baseEntity;
      // Zoom range and z-index are reset on every result, overwriting any values already on the
      // entity.
      entity.ZoomRange = ZoomRange.Empty;
      entity.ZIndex = entity.DefaultZIndex;

      // Location takes latitude first, the reverse of the order in which the editor's properties
      // are declared.
      entity.Location = new Location(this.Latitude, this.Longitude);

      // Longitude and latitude tag slots are added only for a movable point, each holding the
      // address converted from its telemetry field.
      if (this.IsMovable)
      {
        entity.AddTagSlot(new TagSlot
        {
          TagPurpose = TagPurpose.Longitude,
          TmAddr = this.LongitudeTma.GetData().ToTmAddr(),
        });

        entity.AddTagSlot(new TagSlot
        {
          TagPurpose = TagPurpose.Latitude,
          TmAddr = this.LatitudeTma.GetData().ToTmAddr(),
        });
      }

      foreach (var atom in this.Atoms)
      {
        var atomEntity = atom.CreateResult(entity);
        // Atoms whose CreateResult returns null are skipped, so the result can hold fewer atoms
        // than the editor.
        if (atomEntity != null)
        {
          entity.Atoms.Add(atomEntity);
        }
      }
    }

    #endregion
  }
}
