/*
 * Adds the ellipse-specific location and size on top of the shape editor base. A new ellipse takes
 * its location from the creation context and a 40 by 40 pixel size converted to geographic units.
 * An existing one has both copied in. ProceedResultBegin writes them onto the entity from
 * CreateResultCore, after the base fields.
 */
using System;
using System.Windows;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;

namespace Belbeno.Oik.Modules.Map.Editors
{
	internal class EditableEntity4Ellipse : EditableEntity4Shape
	{
		/// <summary>
		/// Hides the base property with a cast, which throws if the source entity is not an
		/// ellipse.
		/// </summary>
		public new MapEllipseEntity SourceEntity => (MapEllipseEntity) base.SourceEntity;


		public double Width { get; set; }

		public double Height { get; set; }

		public override string EntityName => "Эллипс";

		protected override Type LocateEditorInterfaceType()
		{
			return typeof(IEntityEditor4Ellipse);
		}


		public EditableLocation Location { get; } = new EditableLocation(false);


		#region Construction
		public EditableEntity4Ellipse(IMapDesignerInternal hostServices, MapEllipseEntity sourceEntity) : base(hostServices, sourceEntity)
		{
		}

		protected override void PrepareNewData(CreationContext creationContext)
		{
			var hostServices = HostServices;
			// The size is fixed in pixels, so its geographic width and height depend on what
			// PixelToGeographicSize returns for the host.
			var sizeAsPixel = new Size(40.0, 40.0);
			var sizeAsGeo = hostServices.PixelToGeographicSize(sizeAsPixel.Width, sizeAsPixel.Height);
			Location.UnsafeSetData(creationContext.Location);
			Width = sizeAsGeo.Width;
			Height = sizeAsGeo.Height;
		}
		#endregion


		#region Основные коды
		/// <summary>
		/// The base copies shared shape data first; the cast assumes sample is a MapEllipseEntity.
		/// </summary>
		protected override void WriteEditableDataVirtual(MapEntity sample)
		{
			base.WriteEditableDataVirtual(sample);
			WriteEditableDataSpecific((MapEllipseEntity) sample);
		}

		private void WriteEditableDataSpecific(MapEllipseEntity sample)
		{
			// Внешних ссылок нет, используем небезопасный метод
			Location.UnsafeSetData(sample.Location);

			Width = sample.Width;
			Height = sample.Height;
		}

		public void WriteEditableData(MapEllipseEntity sample)
		{
			// A null sample leaves the current values unchanged.
			if (sample == null)
				return;

			WriteEditableDataVirtual(sample);
		}

		protected override MapEntity CreateResultCore()
		{
			return new MapEllipseEntity(HostServices.EntityCustomization, null);
		}

		protected override void ProceedResultBegin(MapEntity baseEntity)
		{
			base.ProceedResultBegin(baseEntity);

			var resultEntity = (MapEllipseEntity) baseEntity;

			resultEntity.Location = Location.GetData();

			resultEntity.Width = Width;
			resultEntity.Height = Height;
		}
		#endregion
	}
}
