/*
 * Holds one scheme page in memory (its drawable elements, widgets, levels, active zones and the
 * telemetry objects bound to them) and draws it with SkiaSharp. Content arrives through
 * LoadFromString and the Add methods. Telemetry bindings are attached with SetBindings, which
 * shares one tag instance per address, and are later refreshed by the Update methods. Paint draws
 * visible elements in list order under a per-element transform, then overlays placards,
 * portable-ground marks and binding marks. PaintToFile and PaintUnacked reuse the same visibility
 * tests for a PNG export and a red highlight layer. SortElementsByZ and SetBound belong before
 * drawing or hit testing, because hit testing walks Elements from the end and
 * IsAnythingVisibleOnCanvasScreen tests against Bound.
 */
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Belbeno.Oik.Utils.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SkiaSharp;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Scheme.Models
{
    public class Scene
    {
        public List<Element> Elements { get; }
        public List<SceneWidget> Widgets { get; }
        public List<VoltageLevel> VoltageLevels { get; }
        public List<DetailLevel> DetailLevels { get; }
        public List<TmStatus> TmStatuses { get; }
        public List<TmAnalog> TmAnalogs { get; }
        public List<TmTechObject> TmTechObjects { get; }
        public List<SchemeActiveZone> ActiveZones { get; }
        /// <summary>
        /// Pool filled by AddBinding that holds at most one TmStatus per TmAddr; every later
        /// binding for that address is repointed to the pooled instance.
        /// </summary>
        public List<TmStatus> BindingsTmStatuses { get; }
        /// <summary>
        /// Same pooling as BindingsTmStatuses, for analog tags.
        /// </summary>
        public List<TmAnalog> BindingsTmAnalogs { get; }

        public int Id { get; set; }
        public SceneLevel Level { get; set; }
        public SceneFlags Flags { get; set; }
        public string Version { get; set; }
        public string FullVersion { get; set; }
        public string Title { get; set; }
        public int SizeX { get; set; }
        public int SizeY { get; set; }
        public SKColor BgColor { get; set; }
        public SKColor InvertedBgColor { get; set; }
        /// <summary>
        /// Scene extent computed by SetBound; it stays the default empty rectangle until SetBound
        /// runs, and IsAnythingVisibleOnCanvasScreen tests against it.
        /// </summary>
        public SKRect Bound { get; set; }
        public SchemeObjectBindingMode ObjectBindingMode { get; set; }
        public bool IsEditMode { get; set; }

        /// <summary>
        /// Portable-ground marks are drawn in PortableGround binding mode and always in edit mode.
        /// </summary>
        private bool ShowPortableGrounds => ObjectBindingMode == SchemeObjectBindingMode.PortableGround ||
                                            IsEditMode;

        /// <summary>
        /// Raised with the changed object whenever any property of a status added through
        /// AddTmStatus changes; the next two collections do the same for analogs and tech objects.
        /// </summary>
        public EventHandlerCollection<TmStatus, object> TmStatusChanged { get; }
        public EventHandlerCollection<TmAnalog, object> TmAnalogChanged { get; }
        public EventHandlerCollection<TmTechObject, object> TmTechObjectChanged { get; }

        /// <summary>
        /// Inset that SetBound applies on every side.
        /// </summary>
        public const float BoundMargin = 50;

        public Scene()
        {
            Elements = new List<Element>();
            Widgets = new List<SceneWidget>();
            VoltageLevels = new List<VoltageLevel>();
            DetailLevels = new List<DetailLevel>();
            TmStatuses = new List<TmStatus>();
            TmAnalogs = new List<TmAnalog>();
            TmTechObjects = new List<TmTechObject>();
            BindingsTmStatuses = new List<TmStatus>();
            BindingsTmAnalogs = new List<TmAnalog>();
            ActiveZones = new List<SchemeActiveZone>();
            TmStatusChanged = new EventHandlerCollection<TmStatus, object>();
            TmAnalogChanged = new EventHandlerCollection<TmAnalog, object>();
            TmTechObjectChanged = new EventHandlerCollection<TmTechObject, object>();
        }

        public void AddElement(Element element)
        {
            // PrepareBound runs before the element joins the list, ahead of any code that reads
            // Bound from Elements; the Scene back-reference is set here too.
            element.PrepareBound();
            element.Scene = this;
            Elements.Add(element);
        }

        public void AddVoltageLevel(VoltageLevel level)
        {
            if (level == null) return;
            VoltageLevels.Add(level);
        }

        public void AddDetailLevel(DetailLevel level)
        {
            if (level == null) return;
            DetailLevels.Add(level);
        }

        public void AddWidget(float x, float y, VarKey factoryId, VarKey docId = null)
        {
            // Without a docId the widget gets a new key from VarKey.NewGuid; Overlay is left
            // unset.
            Widgets.Add(new SceneWidget { X = x, Y = y, FactoryId = factoryId, DocId = docId ?? VarKey.NewGuid()});
        }

        public void AddTmStatus(TmStatus status)
        {
            // The status is appended even if it is already present, and adding it twice subscribes
            // twice, so TmStatusChanged then fires twice per property change.
            TmStatuses.Add(status);
            // Any property change, whatever its name, re-raises the status itself through
            // TmStatusChanged on the thread that raised PropertyChanged.
            status.PropertyChanged += (sender, e) =>
            {
                TmStatus sts = sender as TmStatus;
                sts?.Let(x => TmStatusChanged.RaiseOnCurrentThread(x));
            };
        }

        public void AddTmAnalog(TmAnalog analog)
        {
            TmAnalogs.Add(analog);
            // Same pattern as AddTmStatus, feeding TmAnalogChanged; a duplicate add also doubles
            // the event.
            analog.PropertyChanged += (sender, e) =>
            {
                TmAnalog asq = sender as TmAnalog;
                asq?.Let(x => TmAnalogChanged.RaiseOnCurrentThread(x));
            };
        }

        public void AddTmTechObject(TmTechObject techObject)
        {
            TmTechObjects.Add(techObject);
            // Same pattern as AddTmStatus, feeding TmTechObjectChanged.
            techObject.PropertyChanged += (sender, e) =>
            {
                TmTechObject tob = sender as TmTechObject;
                tob?.Let(x => TmTechObjectChanged.RaiseOnCurrentThread(x));
            };
        }

        public void SetActiveZones(IEnumerable<SchemeActiveZone> zones)
        {
            // Appends to the existing zones rather than replacing them, so repeated calls with the
            // same zones leave duplicates and GetActiveZoneFromName returns the first.
            ActiveZones.AddRange(zones);
        }

        public void ClearBindings()
        {
            // Only the elements' bindings are cleared; the BindingsTmStatuses and
            // BindingsTmAnalogs pools keep their entries.
            foreach (var element in Elements)
            {
                element.ClearBindings();
            }
        }

        public void SetBindings(IEnumerable<TmTechObjectBinding> bindings)
        {
            foreach (var binding in bindings)
            {
                AddBinding(binding);
            }
        }

        private void AddBinding(TmTechObjectBinding binding)
        {
            // A binding whose tech object matches no element in this scene is dropped: it is
            // neither attached nor pooled.
            var element = GetElementFromTob(binding.TmTechObject);
            if (element == null) return;
            element.AddBinding(binding);
            // The element already holds this same binding object, so swapping TmTag below is seen
            // by the element. The first tag for an address enters the pool, and a later binding
            // with an equal TmAddr gets the pooled instance instead. As a result all elements
            // bound to one address share one object. Tags of other types are attached but not
            // pooled.
            switch (binding.TmTag)
            {
                case TmStatus status:
                {
                    var s = BindingsTmStatuses.FirstOrDefault(ts => ts.TmAddr == status.TmAddr);
                    if (s == null)
                    {
                        BindingsTmStatuses.Add(status);
                    }
                    else
                    {
                        binding.TmTag = s;
                    }

                    break;
                }
                case TmAnalog analog:
                {
                    var s = BindingsTmAnalogs.FirstOrDefault(ts => ts.TmAddr == analog.TmAddr);
                    if (s == null)
                    {
                        BindingsTmAnalogs.Add(analog);
                    }
                    else
                    {
                        binding.TmTag = s;
                    }

                    break;
                }
            }
        }

        public void UpdateBindingsModes(IDictionary<int, TmClassStatus> statusesClasses)
        {
            foreach (var element in Elements)
            {
                if (element.Bindings == null) continue;
                foreach (var binding in element.Bindings)
                {
                    // A null ClassId is looked up as key 0; when no class matches, TryGetValue
                    // leaves statusClass null, so UpdateMode receives a null mode.
                    statusesClasses.TryGetValue(binding.TmTag.ClassId ?? 0, out TmClassStatus statusClass);
                    var newMode = statusClass?.Name;
                    binding.UpdateMode(newMode);
                }
            }
        }

        public void UpdateElementsTmTechObjects()
        {
            foreach (var tmTechObject in TmTechObjects)
            {
                // Only initialised tech objects whose Reference implements
                // IDependableOnTopologyElement are refreshed; all others are skipped without
                // notice.
                if (!tmTechObject.IsInit) continue;
                if (!(tmTechObject.Reference is IDependableOnTopologyElement element)) continue;
                element.UpdateTopology();
            }
        }

        public void UpdateElementsWithTmAnalogs()
        {
            foreach (var analog in TmAnalogs)
            {
                // Analogs whose Reference is not an IAnalogElement are skipped.
                if (!(analog.Reference is IAnalogElement element)) continue;
                element.UpdateText();
            }
        }

        public void RemoteUnusedTmTechObjects()
        {
            // Walks backwards so that RemoveAt does not shift entries still to be visited.
            for (var i = TmTechObjects.Count - 1; i >= 0; i--)
            {
                if (TmTechObjects[i].IsInit) continue;
                // Before removal, an element referenced by the tech object has its TobReference
                // cleared, so it no longer points at an object that has left TmTechObjects.
                if (TmTechObjects[i].Reference is Element element)
                {
                    element.TobReference = null;
                }
                TmTechObjects.RemoveAt(i);
            }
        }

        public void LoadFromString(int id, string content, int pageId, ref List<string> parsedPages)
        {
            // A new Parser is created for each call and fills this scene; parsedPages is passed
            // through by reference.
            var loader = new Parser();
            loader.FromString(this, id, content, pageId, ref parsedPages);
        }

        public void SetBound()
        {
            // Left and top start at 10000 and right and bottom at 0, so an edge moves only when an
            // element reaches past it; with no elements the result is (10050, 10050, -50, -50).
            float left = 10000, top = 10000, right = 0, bottom = 0;
            foreach (var element in Elements)
            {
                if (element.Bound.Left < left) left = element.Bound.Left;
                if (element.Bound.Top < top) top = element.Bound.Top;
                if (element.Bound.Right > right) right = element.Bound.Right;
                if (element.Bound.Bottom > bottom) bottom = element.Bound.Bottom;
            }

            // Each edge moves inward by BoundMargin: elements spanning x 100..900 and y 50..600
            // give Bound (150, 100, 850, 550).
            Bound = new SKRect(left + BoundMargin, top + BoundMargin, right - BoundMargin, bottom - BoundMargin);
        }

        public void Paint(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            var sw = Stopwatch.StartNew();

            // Scene translation and scale are applied once here, and each element's own transform
            // is stacked on top inside Save/Restore.
            canvas.Clear(BgColor);
            canvas.Translate(x, y);
            canvas.Scale(scale);

            var placardElements = new List<Element>();
            var portableGroundElements = new List<Element>();
            var hasBindingsElements = new List<Element>();

            foreach (var element in Elements)
            {
                // Both the on-screen test and the detail-level test must pass; the screen
                // rectangle is in scene units, see GetCanvasScreen.
                if (!element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight))) continue;
                if (!element.IsDetailLevelVisibleNow(scale)) continue;

                // Save/Restore keeps each element's transform from leaking into the next one; the
                // subscript is drawn after Restore, in scene coordinates without the element's
                // rotation, mirroring or scaling.
                canvas.Save();
                TransformForElement(canvas, element);
                element.Paint(canvas);
                canvas.Restore();

                element.PaintSubscript(canvas);

                // Placards are rebuilt on every Paint for visible elements and set to null for
                // visible elements without one. Hidden elements keep whatever Placard they had.
                // PaintToFile and GetElementUnderCursor read this field.
                if (element.HasPlacard())
                {
                    // make new placard with current TmState
                    element.Placard = ElementPlacard.Create(element);
                    placardElements.Add(element);
                }
                else
                    element.Placard = null;

                if (ShowPortableGrounds && element.IsPortableGroundAllowed())
                    portableGroundElements.Add(element);

                if (IsEditMode && element.Bindings != null)
                    hasBindingsElements.Add(element);
            }

            // paint all placards above all elements
            foreach (var element in placardElements)
            {
                element.PaintPlacard(canvas);
            }

            // Portable-ground marks and then binding marks are drawn after the placards, so
            // binding marks end up topmost.
            foreach (var element in portableGroundElements)
            {
                element.PaintPortableGroundAllowed(canvas);
            }

            foreach (var element in hasBindingsElements)
            {
                element.PaintHasBindings(canvas);
            }

            sw.Stop();
            // Elapsed time covers the whole frame, overlays included.
            GlobalUtil.ConsoleDebug($"Canvas draw - {sw.ElapsedMilliseconds} ms");
        }

        public void PaintToFile(Stream stream, float x = 0, float y = 0, float scale = 1, int canvasWidth = -1, int canvasHeight = -1)
        {
            // A value of -1 means the scene size, so the default call renders the whole scene at
            // scale 1 from the origin.
            if (canvasWidth == -1)
            {
                canvasWidth = SizeX;
            }

            if (canvasHeight == -1)
            {
                canvasHeight = SizeY;
            }

            SKBitmap bitmap = new SKBitmap(canvasWidth, canvasHeight);
            var canvas = new SKCanvas(bitmap);

            canvas.Clear(BgColor);
            canvas.Translate(x, y);
            canvas.Scale(scale);

            var placardElements = new List<Element>();

            foreach (var element in Elements)
            {
                if (!element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight))) continue;
                if (!element.IsDetailLevelVisibleNow(scale)) continue;

                canvas.Save();
                TransformForElement(canvas, element);
                element.Paint(canvas);
                canvas.Restore();

                element.PaintSubscript(canvas);

                // Placards are not rebuilt here; the ones left by the last Paint are drawn, so an
                // element whose Placard is null exports without one. Portable-ground and binding
                // marks are not exported.
                if (element.Placard != null)
                    placardElements.Add(element);
            }

            // paint all placards above all elements
            foreach (var element in placardElements)
            {
                element.PaintPlacard(canvas);
            }

            // The bitmap is encoded as PNG and written into the caller's stream, which is not
            // closed here.
            using (var image = SKImage.FromBitmap(bitmap))
            using (SKData data = image.Encode(SKEncodedImageFormat.Png, 80))
            {
                data.SaveTo(stream);
            }
        }

        public void PaintUnacked(SKCanvas canvas, float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            var sw = Stopwatch.StartNew();

            // Clearing without a colour leaves every pixel transparent except the markers drawn
            // below.
            canvas.Clear();
            canvas.Translate(x, y);
            canvas.Scale(scale);

            using (var paint = new SKPaint())
            {
                paint.IsStroke = false;
                paint.Color = SKColors.Red;
                foreach (var element in Elements)
                {
                    // Only elements whose TmReference is a TmStatus with IsUnacked set get a
                    // marker, and they must also pass the visibility and detail-level tests.
                    if (!(element.TmReference is TmStatus status)) continue;
                    if (!status.IsUnacked) continue;
                    if (!element.IsVisibleOnScreen(GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight))) continue;
                    if (!element.IsDetailLevelVisibleNow(scale)) continue;
                    var elementBound = element.Bound;
                    // Bound returns a copy of the struct, so Inflate changes only the local and
                    // the element's own Bound stays as it is; the filled red rectangle extends 2
                    // units past each edge.
                    elementBound.Inflate(2, 2);
                    canvas.DrawRect(elementBound, paint);
                }
            }

            sw.Stop();
            GlobalUtil.ConsoleDebug($"Unacked canvas draw - {sw.ElapsedMilliseconds} ms");
        }

        public bool IsAnythingVisibleOnCanvasScreen(float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            var screen = GetCanvasScreen(x, y, scale, canvasWidth, canvasHeight);

            // Bound comes from SetBound; before SetBound runs it is the default empty rectangle.
            return screen.IntersectsWith(Bound);
        }

        private static SKRect GetCanvasScreen(float x, float y, float scale, int canvasWidth, int canvasHeight)
        {
            // Converts the canvas viewport to scene units by undoing translate-then-scale: x =
            // -100, y = -50, scale 2 and an 800x600 canvas give (50, 25, 450, 325).
            return new SKRect(-x/scale, -y/scale, -x/scale + canvasWidth/scale, -y/scale + canvasHeight/scale);
        }

        private static void TransformForElement(SKCanvas canvas, Element element)
        {
            // Order matters because each call composes with the previous ones: rotation and
            // mirroring happen about the element's own origin after translating there, and
            // mirroring flips the already rotated x axis.
            TranslateForElement(canvas, element);
            RotateForElement(canvas, element);
            MirrorForElement(canvas, element);
            ScaleForElement(canvas, element);
        }

        private static void TranslateForElement(SKCanvas canvas, Element element)
        {
            // IXyElement types are placed by X/Y, all other elements by X1/Y1.
            if (element is IXyElement)
            {
                canvas.Translate(element.X, element.Y);
                return;
            }
            
            canvas.Translate(element.X1, element.Y1);
        }

        private static void RotateForElement(SKCanvas canvas, Element element)
        {
            if (!element.IsRotateEnabled) return;
            if (element.RotateAngle == 0) return;
            canvas.RotateDegrees(element.RotateAngle);
        }

        private static void MirrorForElement(SKCanvas canvas, Element element)
        {
            if (!element.IsMirrorEnabled) return;
            if (!element.IsMirrored) return;
            canvas.Scale(-1, 1);
        }

        private static void ScaleForElement(SKCanvas canvas, Element element)
        {
            // ScalePower 0 means no extra scaling; other values go through Modus.GetScale.
            if (element.ScalePower == 0) return;
            canvas.Scale(Modus.GetScale(element.ScalePower));
        }

        /// <summary>
        /// Going backwards finds the element drawn last, which after SortElementsByZ has the
        /// highest Z. x and y are compared directly with Bound and Placard.Bound, so they must
        /// already be in that coordinate space.
        /// </summary>
        public Element GetElementUnderCursor(float x, float y, float sceneScale)
        {
            // check elements from last to first
            for (var i = Elements.Count - 1; i >= 0; i--)
            {
                // A placard hit is tested before the element's own bound, and both also require
                // the element's detail level to be visible at sceneScale.
                if (Elements[i].Placard != null)
                {
                    if (Elements[i].Placard.Bound.Contains(x, y) &&
                        Elements[i].IsDetailLevelVisibleNow(sceneScale))
                    {
                        return Elements[i];
                    }
                }

                if (Elements[i].Bound.Contains(x, y) &&
                    Elements[i].IsDetailLevelVisibleNow(sceneScale))
                {
                    return Elements[i];
                }
            }

            return null;
        }

        public Element GetElementFromTmAddr(TmAddr addr)
        {
            // Returns the first element whose TmReference has this address; elements without a
            // TmReference are skipped.
            if (addr == null) return null;
            foreach (var element in Elements)
            {
                if (element.TmReference?.TmAddr == addr)
                {
                    return element;
                }
            }

            return null;
        }

        public Element GetElementFromTob(TmTechObject tob)
        {
            if (tob == null) return null;
            foreach (var element in Elements)
            {
                // Matches on this scene's Id, the element type as an int and the element Id; the
                // first match wins.
                if (tob.IsAddrEqual(Id, (int)element.Type, element.Id))
                {
                    return element;
                }
            }

            return null;
        }

        public SchemeActiveZone GetActiveZoneFromName(string name)
        {
            // Names are compared exactly and case-sensitively; the first zone with the name wins.
            if (name == null) return null;
            foreach (var zone in ActiveZones)
            {
                if (zone.Name == name)
                {
                    return zone;
                }
            }

            return null;
        }

        public void SortElementsByZ()
        {
            // List.Sort is not stable, so elements with equal Z may change their relative order;
            // drawing and hit testing both follow the resulting order.
            Elements.Sort((a, b) => a.Z.CompareTo(b.Z));
        }

        public bool IsVersionAtLeast(string fullVersion)
        {
            // Dot-separated parts are compared numerically, so "9" sorts before "10".
            var ownParts = (FullVersion ?? "").Split('.');
            var otherParts = (fullVersion ?? "").Split('.');
            // Missing trailing parts count as "0", so "1.2" against "1.2.0" is equal and returns
            // true. A pair where either part is not an integer is compared ordinally. Example: own
            // "1.10" against "1.9" compares 10 with 9 and returns true.
            for (var i = 0; i < Math.Max(ownParts.Length, otherParts.Length); i++)
            {
                var own = i < ownParts.Length ? ownParts[i] : "0";
                var other = i < otherParts.Length ? otherParts[i] : "0";
                var cmp = int.TryParse(own, out var ownNum) && int.TryParse(other, out var otherNum)
                    ? ownNum.CompareTo(otherNum)
                    : string.CompareOrdinal(own, other);
                if (cmp != 0)
                    return cmp > 0;
            }

            // All parts equal means the version is at least the other, so equal versions return
            // true.
            return true;
        }
    }
}
