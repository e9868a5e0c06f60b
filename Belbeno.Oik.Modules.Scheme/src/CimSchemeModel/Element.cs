using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SkiaSharp;
using Belbeno.Oik.Modules.Scheme.CimSchemeModel.Elements;
using AppBaseNs.DataServices;
using AppBaseNs.DataPresentation;
using Belbeno.Oik.Modules.Scheme.Model;
using JintEngine = global::Jint.Engine;
using Belbeno.Oik.Tm.Interfaces;
using System.Text;
using System.Text.RegularExpressions;
using Belbeno.Oik.Utils;

namespace Belbeno.Oik.Modules.Scheme.CimSchemeModel
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public abstract class Element
	{
		public const float BoundMargin = 2;

		private SKRect _bound;
		private JintEngine _scriptEngine;

		public Scene Scene { get; set; }
		public SKRect Bound { get => _bound; }
		public bool IsHidden { get; private set; }
		public Guid Id { get; set; }
		public NodeClassId ClassId { get; set; }
		public ushort Z { get; set; }
		public DetailLevel DetailLevel { get; set; }
		public VoltageLevel VoltageLevel { get; set; }
		public string Name { get; set; }
		public float X { get; set; }
		public float Y { get; set; }
		public float X1 { get; set; }
		public float Y1 { get; set; }
		public float X2 { get; set; }
		public float Y2 { get; set; }
		public bool IsMirrored { get; set; }
		public short RotateAngle { get; set; }
		public float Scale { get; set; } = 1f;
		public float MinScaleFromDetailLevel { get; set; }
		public SKColor ColorDefault { get; set; }
		public SKColor Color { get; set; }
		public SKColor BgColor { get; set; }
		public SKColor BorderColor { get; set; }

		public ElementLabel Label { get; set; }
		public bool ArePointerEventsDisabled { get; set; }

		public TmStatus MainTmStatus { get; set; }
		public TmAnalog MainTmAnalog { get; set; }
		public TmAccum MainTmAccum { get; set; }
		public ElementPlacard PermittedGround { get; set; }
		public List<ElementPlacard> Placards { get; } = new List<ElementPlacard>();
		public List<CimBinding> Bindings { get; } = new List<CimBinding>();
		public CimTopologyStatus TopologyStatus { get; set; }
		public bool IsInTopologyTrace { get; set; }

		public bool HasMainTmStatus { get => MainTmStatus != null; }
		public bool HasMainTmAnalog { get => MainTmAnalog != null; }
		public bool HasMainTmAccum { get => MainTmAccum != null; }
		public bool HasMainTmTag { get => HasMainTmStatus || HasMainTmAnalog || HasMainTmAccum; }

		public TmTag MainTmTag { get => MainTmStatus as TmTag ?? MainTmAnalog ?? MainTmAccum as TmTag; }
		public TmAddr MainTmAddr { get => MainTmStatus?.TmAddr ?? MainTmAnalog?.TmAddr ?? MainTmAccum?.TmAddr; }
		public CimBinding HyperlinkBinding { get => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.OpenCimLink); }
		public CimBinding DocumentForClickBinding { get => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.DocumentForClick || b.BindingType == CimBindingType.PamDocumentForClick || b.BindingType == CimBindingType.RastrDocumentForClick || b.BindingType == CimBindingType.IdsDocumentForClick); }
		public CimBinding ProcessForClickBinding { get => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.ProcessForClick); }
		public CimBinding ScriptForClickBinding { get => Bindings.FirstOrDefault(b => b.BindingType == CimBindingType.ScriptForClick); }
		
		public List<CimBinding> TechParamBindings { get => Bindings.Where(b => b.BindingType == CimBindingType.RtpValue).ToList(); }

		/// <summary>
		/// True for 0 and 180; also for -180, since C# remainder keeps the sign.
		/// </summary>
		protected bool IsNotPerpendicular => RotateAngle % 180 == 0;

		public bool HasPlacards => Placards.Any();
		public bool HasGroundPlacard => Placards.Any(pl => pl.Placard.Type.IsGround);
		public bool HasGapPlacard => Placards.Any(pl => pl.Placard.Type.IsGap);

		public bool HasDocumentForClickBinding { get => DocumentForClickBinding != null; }
		public bool HasHyperlinkBinding { get => HyperlinkBinding != null; }
		public bool IsGroundPermitted { get => PermittedGround != null; }

		public string DisplayName { get => !string.IsNullOrEmpty(Name) ? Name : (!string.IsNullOrEmpty(MainTmTag?.Name) ? MainTmTag.Name : string.Empty); }

		/// <summary>
		/// Analog elements are never dimmed by an active topology trace.
		/// </summary>
		public bool IsDummy { get => !(this is AnalogElement) && Scene.IsTopologyTraceActive && !IsInTopologyTrace; }

		public abstract int Width { get; }
		public abstract int Height { get; }

		public abstract bool IsRotateEnabled { get; }
		public abstract bool IsMirrorEnabled { get; }

		public abstract void Paint(SKCanvas c);

		public virtual void PaintDummy(SKCanvas c)
		{
			using (var p = new SKPaint())
			{
				p.IsStroke = false;
				p.Color = Scene.InvertedBgColorTransparent;
				c.DrawRect(Bound, p);
			}
		}

		public virtual void PaintForNavigator(SKCanvas canvas)
		{
			using (var p = new SKPaint())
			{
				p.IsStroke = false;
				p.Color = BgColor != SKColor.Empty ? BgColor : Color;
				canvas.DrawRect(Bound, p);
			}
		}

		public void PaintLabel(SKCanvas canvas)
		{
			Label?.Paint(canvas);
		}

		public void PaintPlacards(SKCanvas canvas)
		{
			Placards.ForEach(pl => pl.Paint(canvas));
		}

		public bool IsVisibleOnScreen(SKRect screen)
		{
			// An element counts as visible when only its label is on screen.
			return screen.IntersectsWith(_bound) || (Label != null && (screen.IntersectsWith(Label.Bound)));
		}

		public bool IsDetailLevelVisibleNow(float sceneScale)
		{
			return sceneScale >= MinScaleFromDetailLevel;
		}

		public void AddBinding(CimBinding binding)
		{
			Bindings.Add(binding);
		}

		public void ClearPlacards()
		{
			Placards.Clear();
		}

		public void AddPlacard(Placard placard)
		{
			// Create may return null; such placards are not added.
			var elementPlacard = ElementPlacard.Create(this, placard);
			if (elementPlacard != null)
			{
				Placards.Add(elementPlacard);
			}
		}

		public void ClearBindings()
		{
			Bindings.Clear();
		}

		public virtual void SetCustomizations()
		{
			var sizeCust = FindMatchingCustomization(SchemeCustomizationId.Size, string.Empty);
			if (sizeCust?.Color != null)
			{
				ColorDefault = Belbeno.Oik.Modules.Scheme.Model.Util.GetSkColor(sizeCust.Color);
				Color = ColorDefault;
			}
		}

		private SchemeCustomization FindMatchingCustomization(SchemeCustomizationId id, string value)
		{
			// Except for size, an empty value never matches, so null is returned without scanning.
			if (id != SchemeCustomizationId.Size && string.IsNullOrEmpty(value))
			{
				return null;
			}
			// A size customisation that matches the element's voltage level wins for any requested
			// id, before exact id and value matches are checked.
			foreach (var cust in Scene.Customizations)
			{
				// Voltage-level customisations are skipped for elements with no voltage level,
				// since the key is then null.
				if (cust.CustomizationId == SchemeCustomizationId.Size &&
					!string.IsNullOrWhiteSpace(cust.VoltageLevel) &&
					cust.VoltageLevel.EqualsIgnoreCase(VoltageLevel?.Key))
				{
					return cust;
				}
				if (cust.CustomizationId == id && cust.Value.EqualsIgnoreCase(value))
				{
					if (!string.IsNullOrWhiteSpace(cust.VoltageLevel))
					{
						if (!cust.VoltageLevel.EqualsIgnoreCase(VoltageLevel?.Key))
						{
							continue;
						}
					}
					return cust;
				}
			}
			return null;
		}

		protected void UpdatePaintWeight(SKPaint paint)
		{
			var weight = this switch
			{
				Transformer => Scene.SchemeSettings.SchemeTransformerWeight,
				BusBar => Scene.SchemeSettings.SchemeBusBarWeight,
				Junction or NonIntersection or ForkBus or ForkSection or ForkCablePack or Link => Scene.SchemeSettings.SchemeJunctionWeight,
				CableLine => Scene.SchemeSettings.SchemeCableLineWeight,
				AirLine => Scene.SchemeSettings.SchemeAirLineWeight,
				CommunicationLine => Scene.SchemeSettings.SchemeCommunicationLineWeight,
				PipeLine or PipePlug or PipePlugFlanged or PipePlugThreaded or PipeConnector or PipeConnectorFlanged or PipeConnectorUnion or PipeConnectorMuft => Scene.SchemeSettings.SchemePipeLineWeight,
				IDeviceElement => Scene.SchemeSettings.SchemeDeviceWeight,
				_ => Scene.SchemeSettings.SchemeEquipmentWeight
			};
			// Stroke width takes both the configured weight and that weight at the current scene
			// scale.
			Draw.SetStrokeWidth(paint, weight, weight * Scene.SchemeCurrentScale);
		}

		protected void UpdatePaintStyle(SKPaint paint)
		{
			switch (this)
			{
				case CableLine:
					Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeCableLineStyle,
						Scene.SchemeSettings.SchemeCableLineWeight * Scene.SchemeCurrentScale);
					break;
				case AirLine:
					Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeAirLineStyle,
						Scene.SchemeSettings.SchemeAirLineWeight * Scene.SchemeCurrentScale);
					break;
				case CommunicationLine:
					Draw.SetPathEffect(paint, Scene.SchemeSettings.SchemeCommunicationLineStyle,
						Scene.SchemeSettings.SchemeCommunicationLineWeight * Scene.SchemeCurrentScale);
					break;
			}
		}

        public void PaintHasAbnormalStatus(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasAbnormalStatus);
        }

        public void PaintHasNormalOffStatus(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorHasNormalOffStatus);
        }

        public void PaintIsInTopologyTrace(SKCanvas canvas)
        {
            PaintHighlight(canvas, Draw.ColorIsInTopologyTrace);
        }

        public void PaintIsSelected(SKCanvas canvas)
        {
            PaintHighlight(canvas, Scene.InvertedBgColor);
        }

        protected void BasePaintHighlight(SKCanvas canvas, SKColor color)
        {
            using (var p = new SKPaint())
            {
                p.IsStroke = true;
                p.Color = color;
                p.StrokeWidth = 3;

                // Inflating a copy leaves the stored bound untouched.
                var bound = Model.Util.CopyRect(Bound);
                bound.Inflate(BoundMargin, BoundMargin);
                canvas.DrawRect(bound, p);

                if (Label != null)
                {
                    var labelBound = Model.Util.CopyRect(Label.Bound);
                    labelBound.Inflate(BoundMargin, BoundMargin);
                    canvas.DrawRect(labelBound, p);
                }
            }
        }

        protected virtual void PaintHighlight(SKCanvas canvas, SKColor color)
		{
            BasePaintHighlight(canvas, color);
        }

		public virtual void UpdateTopology()
		{ }

		public virtual void UpdateForHighlightMode(bool isHighlightActive)
		{
			// In highlight mode the element is dimmed, and leaving it restores the default colour.
			Color = isHighlightActive ? Scene.InvertedBgColorTransparent : ColorDefault;
		}

		public void ClearPermittedGround()
		{
			PermittedGround = null;
		}

		public void AddPermittedGround(PlacardType type, PlacardPosition position, float scale)
		{
			PermittedGround = ElementPlacard.CreatePermittedGround(this, type, position, scale);
		}

		public bool CanPortableGroundBeAdded()
		{
			if (!Scene.SchemeSettings.IsSchemeGroundAllowedForCustomElements && !IsGroundPermitted)
			{
				return false;
			}
			// The first grounding-lock binding with a status signal decides the result; later
			// bindings are not checked. Without such a binding grounding is allowed.
			foreach (var binding in Bindings)
			{
				if (binding.IsGroundOperLock &&
					(binding.TmTag as TmStatus) is TmStatus tmStatus)
				{
					var isMarkNormalStatusOff = Scene.SchemeSettings.SchemeMarkOperLockStatus == SettingsSchemeMarkOperLockStatus.NormalOff;
					// With the NormalOff marking the lock status must be off to allow grounding;
					// otherwise it must be on.
					return (!isMarkNormalStatusOff && tmStatus.IsOn) ||
						(isMarkNormalStatusOff && tmStatus.IsOff);
				}
			}
			return true;
		}

		/// <summary>
		/// Bounds for point elements are centred on X,Y; line elements use the X1,Y1 to X2,Y2 span.
		/// Both include BoundMargin, and the label's bound is refreshed with it.
		/// </summary>
		public void PrepareBound()
		{
			if (this is IXyElement)
			{
				// Margin is added before scaling, so it scales too: a 20x10 element at scale 2
				// gets half-sizes (10+2)*2=24 and (5+2)*2=14.
				var w2 = Width / 2.0f + BoundMargin;
				var h2 = Height / 2.0f + BoundMargin;
				if (!Scale.Equals(1.0f))
				{
					w2 *= Scale;
					h2 *= Scale;
				}
				// Quarter turns swap the half-sizes exactly; other angles use the rotated extent,
				// and 0 or 180 leave them unchanged.
				if (RotateAngle != 0 && RotateAngle != 180)
				{
					if (RotateAngle == 90 || RotateAngle == 270)
					{
						(w2, h2) = (h2, w2);
					}
					else
					{
						(w2, h2) = Model.Util.GetUpdatedSizesAfterRotation(w2, h2, RotateAngle);
					}
				}
				_bound = new SKRect(X - w2, Y - h2, X + w2, Y + h2);
			}
			else
			{
				if (RotateAngle != 0)
				{
					// The span is rotated about X1,Y1, and Standardized keeps Left<=Right and
					// Top<=Bottom for negative directions.
					var (dx, dy) = Model.Util.GetUpdatedCoordsAfterRotation(X2 - X1, Y2 - Y1, RotateAngle);
					_bound = new SKRect(X1, Y1, X1 + dx, Y1 + dy).Standardized;
				}
				else
				{
					_bound = new SKRect(X1, Y1, X2, Y2).Standardized;
				}
				_bound.Inflate(BoundMargin, BoundMargin);
			}
			Label?.PrepareBound();
		}

		protected bool BaseContainsPoint(float x, float y)
		{
			// A point on the label counts as a hit on the element.
			if (!_bound.Contains(x, y))
			{
				if (Label != null)
				{
					return Label.Bound.Contains(x, y);
				}
				return false;
			}
			return true;
		}

		public virtual bool ContainsPoint(float x, float y)
		{
			return BaseContainsPoint(x, y);
		}

		protected void DrawAnalogMarks(SKCanvas canvas, float bottomX, float bottomY)
		{
			if ((MainTmAnalog?.HasTmProvider ?? false) || (MainTmAccum?.HasTmProvider ?? false))
			{
				if (Scene.SchemeSettings.SchemeMarkAnalogHasTmProviderIsVisible)
				{
					DrawHasTmProviderMark(canvas, bottomX, bottomY);
				}
			}
			if ((MainTmAnalog?.IsManuallySet ?? false) || (MainTmAccum?.IsManuallySet ?? false))
			{
				if (Scene.SchemeSettings.SchemeMarkAnalogManuallySetIsVisible)
				{
					DrawManuallySetMark(canvas, bottomX, bottomY);
				}
			}
		}

		protected void DrawDeviceMarks(SKCanvas canvas, DeviceStatus deviceStatus,
			float bottomX, float bottomY, float topX, float topY)
		{
			if (deviceStatus.HasTmProvider)
			{
				if (Scene.SchemeSettings.SchemeMarkHasTmProviderIsVisible)
				{
					DrawHasTmProviderMark(canvas, bottomX, bottomY);
				}
			}
			if (deviceStatus.IsManuallySet)
			{
				if (Scene.SchemeSettings.SchemeMarkManuallySetIsVisible)
				{
					DrawManuallySetMark(canvas, bottomX, bottomY);
				}
			}
			if (deviceStatus.IsManuallyBlocked)
			{
				if (Scene.SchemeSettings.SchemeMarkManuallyBlockedIsVisible)
				{
					DrawManuallyBlockedMark(canvas, bottomX, bottomY);
				}
			}
			// Emergency delock takes precedence, so a device shows the oper-lock mark only when
			// the delock mark is not drawn.
			if (deviceStatus.IsEmergencyDelocked && Scene.SchemeSettings.SchemeMarkEmergencyDelockIsVisible)
			{
				DrawEmergencyDelockMark(canvas, bottomX, bottomY);
			}
			else if (deviceStatus.IsOperLocked && Scene.SchemeSettings.SchemeMarkOperLockIsVisible)
			{
				DrawOperLockMark(canvas, bottomX, bottomY);
			}
			if (deviceStatus.IsNormalStatusOff)
			{
				if ((this is IGroundingDeviceElement && Scene.SchemeSettings.SchemeMarkNormalOffForGroundingIsVisible) ||
					(this is not IGroundingDeviceElement && Scene.SchemeSettings.SchemeMarkNormalOffForNonGroundingIsVisible))
				{
					DrawNormalOffMark(canvas, topX, topY);
				}
			}
			if (deviceStatus.IsAbnormal)
			{
				if (Scene.SchemeSettings.SchemeMarkAbnormalIsVisible)
				{
					DrawAbnormalMark(canvas, topX, topY);
				}
			}
		}

		private void DrawManuallySetMark(SKCanvas canvas, float x, float y)
		{
			// Counter-rotating by the element's angle keeps marks upright; the canvas is assumed
			// already rotated for the element.
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
			if (scale > 0)
			{
				canvas.Save();
				canvas.Scale(scale);
				// Scaling about the origin moves the mark; this translate brings x,y back: at
				// scale 2, x=100 ends at (100+100*(0.5-1))*2=100.
				canvas.Translate(x * (1f / scale - 1), y * (1f / scale - 1));
			}

			using (var path = new SKPath())
			using (var p = new SKPaint())
			{
				var xLeft = x - 6;
				var yTop = y + 6;

				path.MoveTo(xLeft + 2, yTop - 0);
				path.LineTo(xLeft + 2, yTop - 1);
				path.LineTo(xLeft + 1, yTop - 1);
				path.LineTo(xLeft + 1, yTop - 2);
				path.LineTo(xLeft + 0, yTop - 2);
				path.LineTo(xLeft + 0, yTop - 8);
				path.LineTo(xLeft + 1, yTop - 8);
				path.LineTo(xLeft + 1, yTop - 9);
				path.LineTo(xLeft + 2, yTop - 9);
				path.LineTo(xLeft + 2, yTop - 10);
				path.LineTo(xLeft + 4, yTop - 10);
				path.LineTo(xLeft + 4, yTop - 11);
				path.LineTo(xLeft + 6, yTop - 11);
				path.LineTo(xLeft + 6, yTop - 10);
				path.LineTo(xLeft + 8, yTop - 10);
				path.LineTo(xLeft + 8, yTop - 9);
				path.LineTo(xLeft + 10, yTop - 9);
				path.LineTo(xLeft + 10, yTop - 2);
				path.LineTo(xLeft + 9, yTop - 2);
				path.LineTo(xLeft + 9, yTop - 0);
				path.Close();

				p.Color = Draw.ColorManuallySet;
				p.IsStroke = false;
				canvas.DrawPath(path, p);

				p.Color = SKColors.White;
				p.IsStroke = true;
				p.StrokeWidth = 1;
				canvas.DrawPath(path, p);

				canvas.DrawLine(xLeft + 2, yTop - 10, xLeft + 2, yTop - 6, p);
				canvas.DrawLine(xLeft + 4, yTop - 11, xLeft + 4, yTop - 7, p);
				canvas.DrawLine(xLeft + 6, yTop - 11, xLeft + 6, yTop - 7, p);
				canvas.DrawLine(xLeft + 8, yTop - 10, xLeft + 8, yTop - 8, p);
			}

			// Restores pop in reverse order of their saves only because both save counts are
			// popped; paired calls must stay balanced.
			if (RotateAngle != 0)
			{
				canvas.Restore();
			}

			if (scale > 0)
			{
				canvas.Restore();
			}
		}

		private void DrawManuallyBlockedMark(SKCanvas canvas, float x, float y)
		{
			DrawManuallySetMark(canvas, x, y);
		}

		public void DrawOperLockMark(SKCanvas canvas, float x, float y)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
			if (scale > 0)
			{
				canvas.Save();
				canvas.Scale(scale);
				canvas.Translate(x * (1f / scale - 1), y * (1f / scale - 1));
			}

			using (var path = new SKPath())
			using (var p = new SKPaint())
			{
				var xLeft = x - 6;
				var yTop = y + 6;

				path.MoveTo(xLeft + 0, yTop - 0);
				path.LineTo(xLeft + 10, yTop);
				path.LineTo(xLeft + 10, yTop - 7);
				path.LineTo(xLeft + 0, yTop - 7);
				path.Close();

				p.Color = new SKColor(249, 228, 150);
				p.IsStroke = false;
				canvas.DrawPath(path, p);

				p.Color = new SKColor(220, 134, 47);
				p.IsStroke = true;
				p.StrokeWidth = 1;
				canvas.DrawPath(path, p);

				p.Color = new SKColor(220, 134, 47);
				canvas.DrawLine(xLeft + 2, yTop - 2, xLeft + 3, yTop - 2, p);
				canvas.DrawLine(xLeft + 2, yTop - 5, xLeft + 3, yTop - 5, p);
				canvas.DrawLine(xLeft + 7, yTop - 2, xLeft + 8, yTop - 2, p);
				canvas.DrawLine(xLeft + 7, yTop - 5, xLeft + 8, yTop - 5, p);
				canvas.DrawLine(xLeft + 5, yTop - 2, xLeft + 5, yTop - 5, p);

				p.Color = new SKColor(210, 210, 210);
				canvas.DrawLine(xLeft + 1, yTop - 8, xLeft + 3, yTop - 8, p);
				canvas.DrawLine(xLeft + 1, yTop - 9, xLeft + 3, yTop - 9, p);
				canvas.DrawLine(xLeft + 7, yTop - 8, xLeft + 9, yTop - 8, p);
				canvas.DrawLine(xLeft + 7, yTop - 9, xLeft + 9, yTop - 9, p);
				canvas.DrawLine(xLeft + 1, yTop - 10, xLeft + 9, yTop - 10, p);
				canvas.DrawLine(xLeft + 2, yTop - 11, xLeft + 8, yTop - 11, p);
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}

			if (scale > 0)
			{
				canvas.Restore();
			}
		}

		private void DrawEmergencyDelockMark(SKCanvas canvas, float x, float y)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
			if (scale > 0)
			{
				canvas.Save();
				canvas.Scale(scale);
				canvas.Translate(x * (1f / scale - 1), y * (1f / scale - 1));
			}

			using (var path = new SKPath())
			using (var p = new SKPaint())
			{
				var xLeft = x - 6;
				var yTop = y + 6;

				path.MoveTo(xLeft + 0, yTop - 0);
				path.LineTo(xLeft + 10, yTop);
				path.LineTo(xLeft + 10, yTop - 7);
				path.LineTo(xLeft + 0, yTop - 7);
				path.Close();

				p.Color = Draw.ColorManuallySet;
				p.IsStroke = false;
				canvas.DrawPath(path, p);

				p.Color = SKColors.White;
				p.IsStroke = true;
				p.StrokeWidth = 1;
				canvas.DrawPath(path, p);

				p.Color = SKColors.White;
				canvas.DrawLine(xLeft + 3, yTop - 3, xLeft + 4, yTop - 2, p);
				canvas.DrawLine(xLeft + 4, yTop - 2, xLeft + 7, yTop - 5, p);

				p.Color = new SKColor(210, 210, 210);
				canvas.DrawLine(xLeft + 7, yTop - 8, xLeft + 9, yTop - 8, p);
				canvas.DrawLine(xLeft + 7, yTop - 9, xLeft + 9, yTop - 9, p);
				canvas.DrawLine(xLeft + 1, yTop - 10, xLeft + 9, yTop - 10, p);
				canvas.DrawLine(xLeft + 2, yTop - 11, xLeft + 8, yTop - 11, p);
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}

			if (scale > 0)
			{
				canvas.Restore();
			}
		}

		private void DrawAbnormalMark(SKCanvas canvas, float x, float y)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
			if (scale > 0)
			{
				canvas.Save();
				canvas.Scale(scale);
				canvas.Translate(x * (1f / scale - 1), y * (1f / scale - 1));
			}

			using (var p = new SKPaint())
			{
				p.Color = Draw.ColorAbnormalStatus;
				p.IsStroke = false;

				Draw.DrawRectWithCoords(canvas, x - 5, y - 5, x + 5, y + 5, p);

				p.Color = SKColors.White;
				Draw.DrawRectWithCoords(canvas, x - 1, y + 4, x + 1, y + 2, p);
				Draw.DrawRectWithCoords(canvas, x - 1, y + 1, x + 1, y - 4, p);
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}

			if (scale > 0)
			{
				canvas.Restore();
			}
		}

		private void DrawNormalOffMark(SKCanvas canvas, float x, float y)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
			if (scale > 0)
			{
				canvas.Save();
				canvas.Scale(scale);
				canvas.Translate(x * (1f / scale - 1), y * (1f / scale - 1));
			}

			using (var p = new SKPaint())
			{
				p.Color = Draw.ColorNormalStatusOff;
				p.IsStroke = false;

				Draw.DrawRectWithCoords(canvas, x - 6, y - 6, x + 6, y + 6, p);

				p.Color = SKColors.White;
				Draw.DrawRectWithCoords(canvas, x - 3, y - 1, x + 3, y + 1, p);
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}

			if (scale > 0)
			{
				canvas.Restore();
			}
		}

		private void DrawHasTmProviderMark(SKCanvas canvas, float x, float y)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			var scale = Scene.SchemeSettings.SchemeMarksScale.GetScale();
			if (scale > 0)
			{
				canvas.Save();
				canvas.Scale(scale);
				canvas.Translate(x * (1f / scale - 1), y * (1f / scale - 1));
			}

			using (var path = new SKPath())
			using (var p = new SKPaint())
			{
				p.Color = Draw.ColorHasTmProvider;
				p.IsStroke = false;
				Draw.DrawRectWithCoords(canvas, x - 5, y - 5, x + 5, y + 5, p);

				p.Color = SKColors.White;
				Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x - 1, y + 3, p);
				Draw.DrawRectWithCoords(canvas, x - 3, y - 2, x + 3, y + 0, p);

				path.MoveTo(x + 4, y - 1);
				path.LineTo(x + 1, y - 4);
				path.LineTo(x + 1, y + 2);
				path.Close();
				canvas.DrawPath(path, p);
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}

			if (scale > 0)
			{
				canvas.Restore();
			}
		}

		protected void DrawUnreliableMark(SKCanvas canvas, DeviceStatus deviceStatus,
			float x, float y, float radius, SKColor? fillColor = null, SKColor? questionMarkColor = null)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			using (var p = new SKPaint())
			{
				p.Color = fillColor ?? Draw.ColorUnreliable;
				if (this is Pump or Valve or Blinker or ButtonRed or ButtonKey or ButtonOrdinal or Lamp)
				{
					if (this is Pump or Blinker or ButtonRed or ButtonKey or ButtonOrdinal or Lamp)
					{
						canvas.DrawCircle(x, y, radius - 1, p);
					}
					else if (this is Valve)
					{
						Draw.DrawSquare(canvas, x, y, radius - 1, p);
					}
				}
			}

			using (var p = new SKPaint())
			{
				p.IsAntialias = true;
				p.Typeface = FontUtil.GetTypeface();
				p.TextAlign = SKTextAlign.Center;
				p.IsStroke = false;
				if (this is Pump)
				{
					p.Color = questionMarkColor ?? Draw.ColorProcessDevice;
					// Pump's question mark uses half the radius for size and baseline.
					radius /= 2;
				}
				else if (this is Valve)
				{
					p.Color = questionMarkColor ?? Draw.ColorProcessDevice;
				}
				else if (this is Blinker or ButtonRed or ButtonKey or ButtonOrdinal or Lamp)
				{
					p.Color = questionMarkColor ?? SKColors.Black;
				}
				else
				{
					p.Color = questionMarkColor ?? ColorDefault;
				}
				// When the unreliable-status setting is on the text also shows the device's
				// reported state before the question mark, with a smaller font.
				if (Scene.SchemeSettings.SchemeMarkUnreliableStatusIsVisible)
				{
					p.TextSize = (radius * 2 - 6).FontPtToPx();
					canvas.DrawText((deviceStatus.IsOn ? "В" : "О") + "?", x, y + radius - 3, p);
				}
				else
				{
					p.TextSize = (radius * 2 - 4).FontPtToPx();
					canvas.DrawText("?", x, y + radius - 2, p);
				}
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}
		}

		protected void DrawFailureMark(SKCanvas canvas, float x1, float y1, float x2, float y2)
		{
			if (RotateAngle != 0)
			{
				canvas.Save();
				canvas.RotateDegrees(-RotateAngle);
			}

			using (var p = new SKPaint())
			{
				p.Color = Draw.ColorFailure;
				p.IsStroke = true;
				p.StrokeWidth = 2;
				canvas.DrawLine(x1, y1, x2, y2, p);
			}

			if (RotateAngle != 0)
			{
				canvas.Restore();
			}
		}

		public override string ToString()
		{
			return $"Element={GetType().Name}, ClassId={ClassId}, ID={Id}, Bound=[{Bound.Left}:{Bound.Top}]-[{Bound.Right},{Bound.Bottom}], Tm={MainTmTag}";
		}

		public string Script { get; set; }
		public bool IsScriptInit { get; private set; }
		public bool IsScriptUpdatable { get; private set; }

		public void InitScriptEngine()
		{
			if (string.IsNullOrEmpty(Script))
			{
				return;
			}

			_scriptEngine = new JintEngine();
			_scriptEngine
				.SetValue(SchemeScriptFn.LogDebug.ToLowerFirstChar(), new Action<string>(LogMessage))
				.SetValue(SchemeScriptFn.InitTmStatus.ToLowerFirstChar(), new Func<int, int, int, int>(InitTmStatus))
				.SetValue(SchemeScriptFn.InitTmStatusMain.ToLowerFirstChar(), new Func<int>(InitMainTmStatus))
				.SetValue(SchemeScriptFn.InitTmAnalog.ToLowerFirstChar(), new Func<int, int, int, int>(InitTmAnalog))
				.SetValue(SchemeScriptFn.IsTmStatusOn.ToLowerFirstChar(), new Func<int, bool>(IsTmStatusOn))
				.SetValue(SchemeScriptFn.IsTmStatusFlagRaised.ToLowerFirstChar(), new Func<int, TmFlags, bool>(IsTmStatusFlagRaised))
				.SetValue(SchemeScriptFn.SetProperty.ToLowerFirstChar(), new Action<string, string>(SetProperty))
				.SetValue(SchemeScriptFn.GetProperty.ToLowerFirstChar(), new Func<string, object>(GetProperty));

			foreach (var info in SchemeScriptTmFlags.KnownFlags)
			{
				_scriptEngine.SetValue(info.Name, (int)info.TmFlag);
			}

			try
			{
				// The script is parsed and run once here; its top-level code executes immediately,
				// so host functions and flag constants must be registered before this call.
				// Tolerant parsing lets minor syntax slips through instead of failing the whole
				// script.
				_scriptEngine.Execute(PrepareScriptWithMacros(), new global::Jint.Parser.ParserOptions { Tolerant = true });
				IsScriptInit = true;
				// Only scripts that define a global "update" function take part in cyclic updates;
				// scripts without it still run once at load.
				IsScriptUpdatable = _scriptEngine.Global.HasProperty(SchemeScriptFn.Update.ToLowerFirstChar());
			}
			catch (Exception ex)
			{
				LogMessage("Ошибка загрузки скрипта дорасчета элемента: " + ex.Message);
			}
			finally
			{
				// The source text is dropped whether loading succeeded or failed, so a second call
				// returns early and never builds a second engine.
				Script = null;
			}
		}

		private string PrepareScriptWithMacros()
		{
			var sb = new StringBuilder();
			// Empty and whitespace-only lines are removed and every line is trimmed before macro
			// expansion.
			var lines = Script.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

			foreach (var line in lines)
			{
				var hasMatch = false;
				foreach (var macros in Scene.ScriptMacros)
				{
					// A macro matches only when its call ends the line; the single capture takes
					// everything up to the last closing parenthesis, so nested calls stay inside
					// the argument text.
					var match = Regex.Match(line, @"\b" + macros.Name + @"\((.*)\)$");
					if (match.Success)
					{
						hasMatch = true;
						// Arguments split on commas, except that a segment of the form name(...)
						// is kept whole, so "f(a), b" yields "f(a)" and "b"; a comma inside a
						// nested call's parentheses still splits.
						var args = Regex.Matches(match.Groups[1].Value, @"([^,]+\(.+?\))|([^,]+)");
						var content = macros.Content;
						// Indexing args by the macro's declared argument count throws when the
						// call passes fewer arguments than the macro declares.
						for (int i = 0; i < macros.Args.Count; i++)
						{
							if (!string.IsNullOrEmpty(args[i].Value))
							{
								content = content.Replace(macros.Args[i], args[i].Value);
							}
						}
						// Only the first macro that matches a line is applied; the rest are not
						// tried for that line.
						sb.AppendLine(line.Replace(match.Groups[0].Value, content));
						break;
					}
				}
				if (!hasMatch)
				{
					sb.AppendLine(line);
				}
			}

			return sb.ToString();
		}

		public void InvokeScriptUpdate()
		{
			if (_scriptEngine == null || !IsScriptInit || !IsScriptUpdatable)
			{
				return;
			}

			try
			{
				_scriptEngine.Invoke("update");
			}
			catch (Exception ex)
			{
				LogMessage("Ошибка выполнения циклической функции скрипта дорасчета: " + ex.Message);
			}
		}

		private void LogMessage(string message)
		{
			Scene.ScriptMessageLogged.RaiseOnBackgroundThread(message);
		}

		/// <summary>
		/// Registers the status signal in the scene index on first use, so repeated calls with the
		/// same address share one entry; the returned index is what the other script functions
		/// take.
		/// </summary>
		private int InitTmStatus(int ch, int rtu, int point)
		{
			var addr = new TmAddr(TmType.Status, ch, rtu, point);
			var tma = addr.ToTma();
			if (!Scene.IndexedTmStatuses.ContainsKey(tma))
			{
				Scene.IndexedTmStatuses.Add(tma, new TmStatus(addr));
			}
			return tma;
		}

		private int InitMainTmStatus()
		{
			if (MainTmStatus == null)
			{
				// Scripts that rely on the main signal fail to load when none is bound, since this
				// throws during the script's top-level run.
				throw new Exception("Не привязан основной сигнал");
			}
			return MainTmStatus.TmAddr.ToTma();
		}

		private int InitTmAnalog(int ch, int rtu, int point)
		{
			var addr = new TmAddr(TmType.Analog, ch, rtu, point);
			var tma = addr.ToTma();
			if (!Scene.IndexedTmAnalogs.ContainsKey(tma))
			{
				Scene.IndexedTmAnalogs.Add(tma, new TmAnalog(addr));
			}
			return tma;
		}

		/// <summary>
		/// Reading a signal that was never registered through the init functions throws into the
		/// script.
		/// </summary>
		private bool IsTmStatusOn(int idx)
		{
			if (!Scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
			{
				throw new Exception($"Не найден запрошенный сигнал: {idx}");
			}
			return tmStatus.IsOn;
		}

		private bool IsTmStatusFlagRaised(int idx, TmFlags flag)
		{
			if (!Scene.IndexedTmStatuses.TryGetValue(idx, out var tmStatus))
			{
				throw new Exception($"Не найден запрошенный сигнал: {idx}");
			}
			return tmStatus.HasFlag(flag);
		}

		private void SetProperty(string propertyName, string value)
		{
			try
			{
				if (TrySetProperty(propertyName, value))
				{
					// The change event is raised only when a value actually changed; parse and
					// range errors are logged and never reach the script.
					Scene.ScriptPropertyChanged.RaiseOnCurrentThread(this, (propertyName, value));
				}
			}
			catch (Exception ex)
			{
				LogMessage($"'{propertyName}' <- '{value}' ОШИБКА: {ex.Message}");
			}
		}

		public bool TrySetProperty(string propertyName, string value)
		{
			if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
			{
				throw new Exception("Неизвестное имя свойства");
			}

			switch (prop)
			{
				case SchemeScriptProp.Z:
					return TrySetNumericOrBoolProperty(value, Z, newValue => Z = newValue);
				case SchemeScriptProp.X:
					return TrySetNumericOrBoolProperty(value, X, newValue => X = newValue);
				case SchemeScriptProp.X1:
					return TrySetNumericOrBoolProperty(value, X1, newValue => X1 = newValue);
				case SchemeScriptProp.X2:
					return TrySetNumericOrBoolProperty(value, X2, newValue => X2 = newValue);
				case SchemeScriptProp.Y:
					return TrySetNumericOrBoolProperty(value, Y, newValue => Y = newValue);
				case SchemeScriptProp.Y1:
					return TrySetNumericOrBoolProperty(value, Y1, newValue => Y1 = newValue);
				case SchemeScriptProp.Y2:
					return TrySetNumericOrBoolProperty(value, Y2, newValue => Y2 = newValue);
				case SchemeScriptProp.IsMirrored:
					return TrySetNumericOrBoolProperty(value, IsMirrored, newValue => IsMirrored = newValue);
				case SchemeScriptProp.RotateAngle:
					return TrySetNumericOrBoolProperty(value, RotateAngle, newValue => RotateAngle = newValue);
				case SchemeScriptProp.Scale:
					return TrySetNumericOrBoolProperty(value, Scale, newValue => Scale = newValue);
				case SchemeScriptProp.Color:
					return TrySetColorProperty(value);
				case SchemeScriptProp.BgColor:
					return TrySetBgColorProperty(value);
				case SchemeScriptProp.BorderColor:
					return TrySetBorderColorProperty(value);
				case SchemeScriptProp.Text:
					return TrySetMainTextProperty(value);
				case SchemeScriptProp.IsHidden:
					return TrySetNumericOrBoolProperty(value, IsHidden, newValue => IsHidden = newValue);
				default:
					throw new Exception("Неизвестное имя свойства");
			}
		}

		private bool TrySetStringProperty(string strValue, string propValue, Action<string> setResultValue)
		{
			if (propValue == strValue)
			{
				return false;
			}
			setResultValue(strValue);
			return true;
		}

		private bool TrySetNumericOrBoolProperty<T>(string strValue, T propValue, Action<T> setResultValue)
		{
			var converter = TypeDescriptor.GetConverter(typeof(T));
			if (!converter.CanConvertFrom(typeof(string)))
			{
				throw new Exception("Недопустимое значение свойства");
			}

			// For ushort or short targets, values out of range or with a fraction make the
			// converter throw; SetProperty catches and logs this.
			var newValue = (T)converter.ConvertFrom(strValue);
			if (newValue == null)
			{
				throw new Exception("Недопустимое значение");
			}

			// Returning false on an equal value keeps unchanged script writes from raising
			// ScriptPropertyChanged or recomputing the bound.
			if (propValue.Equals(newValue))
			{
				return false;
			}
			setResultValue(newValue);

			// Every numeric or boolean change recomputes the bound, including Z and IsHidden which
			// do not affect geometry, so hit-testing and visibility follow moved or scaled
			// elements at once.
			PrepareBound();
			return true;
		}

		private bool TrySetColorProperty(string value)
		{
			SKColor newValue;
			// An empty or null string clears the colour to SKColor.Empty rather than failing.
			if (string.IsNullOrEmpty(value))
			{
				newValue = SKColor.Empty;
			}
			else if (!SKColor.TryParse(value, out newValue))
			{
				throw new Exception("Недопустимое значение свойства цвета");
			}

			// No change is reported only when both the default and the current colour already
			// equal the new value; Color itself is updated only through
			// IAnalogElement.UpdateColorIfChanged.
			if (ColorDefault.Equals(newValue) && Color.Equals(newValue))
			{
				return false;
			}

			ColorDefault = newValue;
			if (this is IAnalogElement analogElement)
			{
				analogElement.UpdateColorIfChanged(newValue);
			}
			return true;
		}

		private bool TrySetBgColorProperty(string value)
		{
			SKColor newValue;
			if (string.IsNullOrEmpty(value))
			{
				newValue = SKColor.Empty;
			}
			else if (!SKColor.TryParse(value, out newValue))
			{
				throw new Exception("Недопустимое значение свойства цвета");
			}

			if (BgColor.Equals(newValue))
			{
				return false;
			}

			BgColor = newValue;
			return true;
		}

		private bool TrySetBorderColorProperty(string value)
		{
			SKColor newValue;
			if (string.IsNullOrEmpty(value))
			{
				newValue = SKColor.Empty;
			}
			else if (!SKColor.TryParse(value, out newValue))
			{
				throw new Exception("Недопустимое значение свойства цвета");
			}

			if (BorderColor.Equals(newValue))
			{
				return false;
			}

			BorderColor = newValue;
			return true;
		}

		private bool TrySetMainTextProperty(string value)
		{
			if (this is not AnalogElement analogElement)
			{
				throw new Exception("Свойство не поддерживается для данного типа элемента");
			}

			if (analogElement.MainText == value)
			{
				return false;
			}
			analogElement.MainText = value;
			// Text changes alter the element's size, so resizable elements recompute their layout
			// right after.
			if (this is IResizableElement resizableElement)
			{
				resizableElement.Resize();
			}
			return true;
		}

		/// <summary>
		/// Errors are logged and null is returned, so a script reading an unknown name gets null
		/// instead of an exception.
		/// </summary>
		public object GetProperty(string propertyName)
		{
			try
			{
				return GetPropertyOrThrow(propertyName);
			}
			catch (Exception ex)
			{
				LogMessage("ОШИБКА получения '" + propertyName + "': " + ex.Message);
				return null;
			}
		}

		public object GetPropertyOrThrow(string propertyName)
		{
			if (!SchemeScriptProperties.TryParseProperty(propertyName, out var prop))
			{
				throw new Exception("Неизвестное имя свойства");
			}

			switch (prop)
			{
				case SchemeScriptProp.Z:
					return Z;
				case SchemeScriptProp.X:
					return X;
				case SchemeScriptProp.X1:
					return X1;
				case SchemeScriptProp.X2:
					return X2;
				case SchemeScriptProp.Y:
					return Y;
				case SchemeScriptProp.Y1:
					return Y1;
				case SchemeScriptProp.Y2:
					return Y2;
				case SchemeScriptProp.IsMirrored:
					return IsMirrored;
				case SchemeScriptProp.RotateAngle:
					return RotateAngle;
				case SchemeScriptProp.Scale:
					return Scale;
				case SchemeScriptProp.Color:
					return ColorDefault.ToString();
				case SchemeScriptProp.BgColor:
					return BgColor.ToString();
				case SchemeScriptProp.BorderColor:
					return BorderColor.ToString();
				case SchemeScriptProp.Text:
					// Text exists only on AnalogElement; other elements read it as null, while
					// writing it throws.
					return this is AnalogElement analogElement ? analogElement.MainText : null;
				case SchemeScriptProp.IsHidden:
					return IsHidden;
				default:
					throw new Exception("Неизвестное имя свойства");
			}
		}
	}
}
