/*
 * Extends the shape editor for rectangular map elements: a location, a width and a height. Width
 * must be greater than zero. This is checked per property for error display and again in OnOk,
 * which refuses to close before the base checks run. A new rectangle is placed at the creation
 * location with a default size of 40 by 40 pixels, converted to geographic units by the host.
 */
#nullable enable

using System;
using System.Windows;

using Caliburn.Micro;
using Telerik.Windows.Controls.Map;

using Tin.Core.Commands;

using AppBaseNs.Interfaces;

using Belbeno.Oik.Modules.Map.Interfaces;

using Belbeno.Oik.Modules.Map.Documents.Common;

namespace Belbeno.Oik.Modules.Map.Editors
{
  internal class EditableEntity4Rectangle : EditableEntity4Shape
  {
    #region Свойства

    public new MapRectangleEntity SourceEntity
    {
      get { return (MapRectangleEntity)base.SourceEntity; }
    }

    public EditableLocation Location { get; } = new EditableLocation(false);
    public double Width { get; set; }
    public double Height { get; set; }

    /// <summary>
    /// Only Width is checked here. Height has no check of its own and falls through to the base
    /// class.
    /// </summary>
    protected override string? GetError(string propertyName)
    {
      if (propertyName == nameof(Width))
      {
        if (!ValidateWidth(out var valueMsg)) return valueMsg;
      }

      return base.GetError(propertyName);
    }

    public override bool OnOk(IEditorDocument editor)
    {
      // A Width of 0 makes this return false, so base.OnOk is never reached.
      if (!ValidateWidth(out string? valueMsg))
      {
        return false;
      }

      return base.OnOk(editor);
    }

    private bool ValidateWidth(out string? error)
    {
      error = null;
      // Zero and negative widths are both rejected, and the same message is returned for either.
      if (this.Width <= 0)
      {
        error = "ошибка";
        return false;
      }
      return true;
    }

    public override string? EntityName => "Прямоугольник";

    protected override Type? LocateEditorInterfaceType()
    {
      return typeof(IEntityEditor4Rectangle);
    }

    #endregion

    #region Конструкторы

    public EditableEntity4Rectangle(IMapDesignerInternal hostServices, MapRectangleEntity sourceEntity)
      : base(hostServices, sourceEntity)
    {
    }

    #endregion

    #region Методы

    protected override void PrepareNewData(CreationContext creationContext)
    {
      // The host converts the fixed pixel size into the geographic units stored in Width and
      // Height.
      var size = this.HostServices.PixelToGeographicSize(40, 40);

      this.Location.UnsafeSetData(creationContext.Location);
      this.Width = size.Width;
      this.Height = size.Height;
    }

    protected override void WriteEditableDataVirtual(MapEntity sample)
    {
      base.WriteEditableDataVirtual(sample);
      WriteEditableDataSpecific((MapRectangleEntity)sample);
    }

    private void WriteEditableDataSpecific(MapRectangleEntity sample)
    {
      this.Location.UnsafeSetData(sample.Location);
      this.Width = sample.Width;
      this.Height = sample.Height;
    }

    public void WriteEditableData(MapRectangleEntity? sample)
    {
      // A null sample is ignored.
      if (sample == null) return;
      WriteEditableDataVirtual(sample);
    }

    protected override MapEntity CreateResultCore()
    {
      return new MapRectangleEntity(this.HostServices.EntityCustomization);
    }

    protected override void ProceedResultBegin(MapEntity baseEntity)
    {
      base.ProceedResultBegin(baseEntity);
      var entity = (MapRectangleEntity)baseEntity;
      // The location, width and height are copied onto the entity after the base class has filled
      // its part.
      entity.Location = this.Location.GetData();
      entity.Width = this.Width;
      entity.Height = this.Height;
    }

    #endregion
  }
}
