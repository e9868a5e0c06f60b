/*
 * Builds a Scene from a JSON scheme document by deserializing the text with Newtonsoft.Json and
 * selecting one page by index. The scene is then filled in a fixed order: header data, voltage
 * levels, detail levels, elements, and finally bounds. Each element record is turned into a
 * concrete class by CreateElementFromType and populated by SetElementInfo. SetElementInfo resolves
 * level references against the levels already added to the scene, so those must be registered
 * first. The parsed scheme, chosen page and target scene are kept in fields between these calls.
 * The titles of all pages are handed back to the caller.
 */
namespace Belbeno.Oik.Modules.Scheme.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elements;
    using Newtonsoft.Json;
    using SkiaSharp;
    using Tm;
    using Tm.Interfaces;
    using Utils;

    /// <summary>
    /// Stateful parser: each FromString call overwrites the fields, and the private Set methods
    /// read them, so those methods only work after FromString has assigned them.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Deserialized root of the current document; voltage and detail levels are read from here,
        /// not from the page, so every page shares them.
        /// </summary>
        private JsonScheme _jsonScheme;
        /// <summary>
        /// The page selected by pageId; only its type groups become scene elements.
        /// </summary>
        private JsonPage _jsonPage;
        /// <summary>
        /// Caller-supplied scene that is filled in place rather than replaced.
        /// </summary>
        private Scene _scene;

        /// <summary>
        /// pageId is a zero-based index into the page list. parsedPages is assigned only after the
        /// scene is fully populated, so if any exception is thrown the caller's list keeps its
        /// previous value.
        /// </summary>
        public void FromString(Scene scene, int id, string content, int pageId, ref List<string> parsedPages)
        {
            try
            {
                // Any deserializer error is rewrapped below as SchemeParserException carrying the
                // library's message; a null result is caught by the null-conditional check that
                // follows.
                _jsonScheme = JsonConvert.DeserializeObject<JsonScheme>(content);
            }
            catch (Exception ex)
            {
                throw new SchemeParserException($"Некорректный формат файла схемы: {ex.Message}");
            }

            var pages = _jsonScheme?.Pages;
            if (pages == null)
            {
                throw new SchemeParserException("Некорректный формат файла схемы: отсутствуют страницы");
            }

            // ElementAtOrDefault returns null both for an out-of-range index (including a negative
            // one) and for a null entry, so both cases throw here; with two pages, pageId 2 fails.
            if (pages.ElementAtOrDefault(pageId) == null)
            {
                throw new SchemeParserException("Некорректный формат файла схемы: отсутствует запрошенная страница");
            }

            _jsonPage = pages[pageId];
            _scene = scene;
            // The id is set before elements are parsed because SetElementInfo only creates model
            // technological objects when the scene id is positive.
            _scene.Id = id;

            // Order matters: detail and voltage levels must exist before SetElements looks them up
            // by Dl and U, and SetBound runs last so it sees every added element.
            SetBaseInfo();
            SetVoltageLevels();
            SetDetailLevels();
            SetElements();
            SetBound();

            // Collects every page's title, not just the parsed one, using the same default title
            // as SetBaseInfo so list positions line up with pageId.
            parsedPages = new List<string>();
            foreach (var jsonPage in pages)
            {
                parsedPages.Add(jsonPage.Title ?? "Схема");
            }
        }

        /// <summary>
        /// Copies scene-level values, substituting empty version strings, zero size, flags and
        /// level, and a fixed colour string when fields are missing. The inverted colour is derived
        /// from the final background and later serves as the fallback colour for transformer
        /// windings with no matching voltage level.
        /// </summary>
        private void SetBaseInfo()
        {
            _scene.Version = _jsonScheme.Version ?? "";
            _scene.FullVersion = _jsonScheme.FullVersion ?? "";

            _scene.Title = _jsonPage.Title ?? "Схема";
            _scene.SizeX = _jsonPage.SizeX ?? 0;
            _scene.SizeY = _jsonPage.SizeY ?? 0;
            _scene.Flags = (SceneFlags) (_jsonPage.Flags ?? 0);
            _scene.Level = (SceneLevel) (_jsonPage.Level ?? 0);

            _scene.BgColor = Util.GetSkColor(_jsonPage.BgCol ?? "FFFFFF");
            _scene.InvertedBgColor = Util.GetInvertedSkColor(_scene.BgColor);
        }

        private void SetVoltageLevels()
        {
            // A missing list adds nothing; each entry becomes a VoltageLevel keyed by name, which
            // elements later match against their U field.
            _jsonScheme.VoltageLevels?.ForEach(x => { _scene.AddVoltageLevel(VoltageLevel.FromJson(x.N, x.Col)); });
        }

        private void SetDetailLevels()
        {
            // A missing list adds nothing; elements later match these levels by Id through their
            // Dl field.
            _jsonScheme.DetailLevels?.ForEach(x => { _scene.AddDetailLevel(DetailLevel.FromJson(x.N, x.Id, x.MinScale)); });
        }

        private void SetBound()
        {
            _scene.SetBound();
        }

        /// <summary>
        /// Pages without types yield no elements, and codes with no mapping are silently dropped.
        /// Sorting by Z happens once at the end, because SetElementInfo can replace a zero Z with a
        /// per-class default.
        /// </summary>
        private void SetElements()
        {
            if (_jsonPage.Types == null) return;

            foreach (var type in _jsonPage.Types)
            {
                var id = type.Id;
                // Type groups without an instance list are skipped.
                if (type.I == null) continue;
                foreach (var element in type.I)
                {
                    // The subtype is read per element, so one type group can produce different
                    // classes.
                    var subtype = element.Sub;
                    var newElement = CreateElementFromType(id, subtype);
                    if (newElement == null) continue;
                    SetElementInfo(element, id, subtype, newElement);
                    _scene.AddElement(newElement);
                }
            }

            _scene.SortElementsByZ();
        }

        /// <summary>
        /// Maps a numeric type code plus an optional subtype to a concrete Element, returning null
        /// for unknown codes. Where a subtype picks a variant, a null or unlisted subtype takes the
        /// default branch: Point with subtype 2 gives PointBusBar, while null or 7 gives Point.
        /// Several codes share one class; Booster, Transformer and TransformerUncommon all yield
        /// Transformer.
        /// </summary>
        private static Element CreateElementFromType(ushort type, byte? subtype)
        {
            switch ((Modus.Element) type)
            {
                case Modus.Element.Line:
                    return new Line();
                case Modus.Element.Arrow:
                    return new Arrow();
                case Modus.Element.Rectangle:
                    return new Rectangle();
                case Modus.Element.Circle:
                    return new Circle();
                case Modus.Element.Text:
                    return new Text();
                case Modus.Element.Booster:
                    return new Transformer();
                case Modus.Element.Point:
                    return subtype switch
                    {
                        2 => new PointBusBar(),
                        3 => new PointBearing(),
                        _ => new Point(),
                    };
                case Modus.Element.NonIntersection:
                    return new NonIntersection();
                case Modus.Element.Label:
                    return new Label();
                case Modus.Element.Junction:
                    return new Junction();
                case Modus.Element.AirLine:
                    return new AirLine();
                case Modus.Element.CableLine:
                    return new CableLine();
                case Modus.Element.BusBar:
                    return new BusBar();
                case Modus.Element.Fork:
                    return subtype switch
                    {
                        2 => new ForkSection(),
                        3 => new ForkCablePack(),
                        _ => new ForkBus(),
                    };
                case Modus.Element.Link:
                    // The cast gives both branches of the conditional a common type; only subtype
                    // 3 yields LinkCable, and any other value yields LinkAir.
                    return subtype == 3 ? new LinkCable() : new LinkAir() as Element;
                case Modus.Element.OvervoltageSuppressor:
                    return new OvervoltageSuppressor();
                case Modus.Element.Earthing:
                    return new Earthing();
                case Modus.Element.Muft:
                    return subtype switch
                    {
                        2 => new MuftEndDirect(),
                        3 => new MuftEndBranch(),
                        4 => new MuftLineJoint(),
                        5 => new MuftLineBranch(),
                        _ => new MuftEnd(),
                    };
                case Modus.Element.Coil:
                    return new Coil();
                case Modus.Element.CurrentTransformer:
                    return new CurrentTransformer();
                case Modus.Element.Discharger:
                    return subtype switch
                    {
                        2 => new DischargerTube(),
                        3 => new DischargerValve(),
                        4 => new DischargerSphere(),
                        5 => new DischargerArc(),
                        _ => new DischargerSparkGap(),
                    };
                case Modus.Element.OldGenerator:
                    return subtype switch
                    {
                        2 => new Compensator(),
                        3 => new CapacitorBank(),
                        _ => new Generator(),
                    };
                case Modus.Element.Reactance:
                    return subtype == 2 ? new ReactanceDouble() : new Reactance() as Element;
                case Modus.Element.Motor:
                    return subtype switch
                    {
                        2 => new MotorSync(),
                        3 => new MotorAsync(),
                        _ => new MotorDirect(),
                    };
                case Modus.Element.Breaker:
                    return new Breaker();
                case Modus.Element.LoadBreaker:
                    return new LoadBreaker();
                case Modus.Element.DrawoutBreaker:
                    return new DrawoutBreaker();
                case Modus.Element.OldDisconnector:
                case Modus.Element.OldDisconnector2:
                    // Both codes treat subtypes 2 and 3 as Separator and everything else,
                    // including null, as Disconnector.
                    return subtype switch
                    {
                        2 or 3 => new Separator(),
                        _ => new Disconnector() as Element,
                    };
                case Modus.Element.Transformer:
                    return new Transformer();
                case Modus.Element.DrawoutDisconnector:
                    return new DrawoutDisconnector();
                case Modus.Element.DrawoutSeparator:
                    return new DrawoutSeparator();
                case Modus.Element.Chassis:
                    return new Chassis();
                case Modus.Element.DrawoutContact:
                    return new DrawoutContact();
                case Modus.Element.GroundDisconnector:
                    return new GroundDisconnector();
                case Modus.Element.VoltageTransformer:
                    return new VoltageTransformer();
                case Modus.Element.Board:
                case Modus.Element.Automation:
                    return new Board();
                case Modus.Element.Lamp:
                    return new Lamp();
                case Modus.Element.DigitalDevice:
                case Modus.Element.DigitalDevice2:
                    return new DigitalDevice();
                case Modus.Element.Bearing:
                    return new Bearing();
                case Modus.Element.DrawoutFuse:
                    return new DrawoutFuse();
                case Modus.Element.Disconnector:
                    return new Disconnector();
                case Modus.Element.ShortCircuitorWithoutEarth:
                case Modus.Element.Separator:
                case Modus.Element.MoldedCircuitBreaker:
                    return new Separator();
                case Modus.Element.OvervoltageSuppressorWithEarthing:
                    // Only subtype 2 gives DischargerWithEarthing; anything else gives
                    // OvervoltageSuppressorWithEarthing.
                    return subtype == 2 ? new DischargerWithEarthing() : new OvervoltageSuppressorWithEarthing() as Element;
                case Modus.Element.TransformerUncommon:
                    return new Transformer();
                case Modus.Element.CapacitorBank:
                    return subtype switch
                    {
                        2 or 3 => new CapacitorBankSmallCapacitors(),
                        4 => new CapacitorBankBigCapacitors(),
                        _ => new CapacitorBank(),
                    };
                case Modus.Element.Generator:
                    return new Generator();
                case Modus.Element.Compensator:
                    return new Compensator();
                case Modus.Element.Fuse:
                    return new Fuse();
                case Modus.Element.Pump:
                    return new Pump();
                case Modus.Element.Shutter:
                    return new Valve();
                case Modus.Element.Valve:
                    return new Valve();
                case Modus.Element.Container:
                    return new Container();
                case Modus.Element.Ktp:
                    return subtype switch
                    {
                        2 => new Mtp(),
                        3 => new Ktp1(),
                        4 => new Rp(),
                        _ => new Ktp(),
                    };
                case Modus.Element.Ztp:
                    return subtype == 2 ? new Ztp2() : new Ztp1() as Element;
                case Modus.Element.Capacitor:
                    return new Capacitor();
                case Modus.Element.Filter:
                    return new Filter();
                case Modus.Element.ReactanceShunting:
                    return new ReactanceShunting();
                case Modus.Element.ShortCircuitor:
                    return new ShortCircuitor();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fills common fields, then telemetry bindings, then class-specific fields and the
        /// subscript, then resizes and sets the device state. Missing numeric fields default to
        /// zero unless stated otherwise.
        /// </summary>
        private void SetElementInfo(JsonElement jsonElement, ushort type, byte? subtype, Element element)
        {
            element.Type = type;
            element.Subtype = subtype ?? 0;
            element.Id = jsonElement.Id ?? 0;
            element.X = jsonElement.X ?? 0;
            element.Y = jsonElement.Y ?? 0;
            element.X1 = jsonElement.X1 ?? 0;
            element.Y1 = jsonElement.Y1 ?? 0;
            element.X2 = jsonElement.X2 ?? 0;
            element.Y2 = jsonElement.Y2 ?? 0;
            element.Z = jsonElement.Z ?? 0;
            element.RotateAngle = jsonElement.Rot ?? 0;
            // The cast makes a missing value compare as false, since a null int? is never greater
            // than 0; any positive value marks the element mirrored.
            element.IsMirrored = (int?) jsonElement.Mir > 0;
            element.ScalePower = jsonElement.Sc ?? 0;
            element.BgColor = Util.GetSkColor(jsonElement.BgCol);
            element.BorderColor = Util.GetSkColor(jsonElement.BrdCol);
            element.ActiveZoneName = jsonElement.AZone;

            if (jsonElement.Dl != null)
            {
                // SingleOrDefault throws if two detail levels share the id; an unmatched id leaves
                // DetailLevel null and MinScaleFromDetailLevel at 0.
                element.DetailLevel = _scene.DetailLevels.SingleOrDefault(x => x.Id == jsonElement.Dl);
            }

            if (jsonElement.U != null)
            {
                // Same lookup by name; an unmatched name leaves VoltageLevel null, so the
                // element's own Col is used below.
                element.VoltageLevel = _scene.VoltageLevels.SingleOrDefault(x => x.Name == jsonElement.U);
            }

            element.MinScaleFromDetailLevel = element.DetailLevel?.MinScale ?? 0;
            // A matched voltage level's colour takes precedence over the element's Col, and
            // ColorDefault and Color start out equal.
            element.ColorDefault = element.VoltageLevel?.Color ?? Util.GetSkColor(jsonElement.Col);
            element.Color = element.VoltageLevel?.Color ?? Util.GetSkColor(jsonElement.Col);

            // A zero Z counts as unset and is replaced by a per-class default looked up by
            // concrete type name; if the name is absent, TryGetValue leaves z at 0.
            if (element.Z == 0)
            {
                Modus.Z.TryGetValue(element.GetType().Name, out ushort z);
                element.Z = z;
            }

            // At most one of these bindings is made, in priority order: a status address from Ts,
            // then an analog address from Ti, then a technological object from Tob, the last only
            // on ModelPassive scenes. Each link is two-way, and the scene registers the object.
            if (TmAddr.TryParse(jsonElement.Ts, out var addr, TmType.Status))
            {
                var tmStatus = new TmStatus(addr);
                element.TmReference = tmStatus;
                tmStatus.Reference = element;
                _scene.AddTmStatus(tmStatus);
            }
            else if (TmAddr.TryParse(jsonElement.Ti, out addr, TmType.Analog))
            {
                var tmAnalog = new TmAnalog(addr);
                element.TmReference = tmAnalog;
                tmAnalog.Reference = element;
                _scene.AddTmAnalog(tmAnalog);
            }
            else if (_scene.Flags.HasFlag(SceneFlags.ModelPassive) && TmTechObject.TryParse(jsonElement.Tob, out var tech))
            {
                element.TobReference = tech;
                tech.Reference = element;
                _scene.AddTmTechObject(tech);
            }

            // This check is independent of the chain above: on Model scenes with positive scene
            // and element ids it builds a technological object from scene id, type and element id,
            // overwriting any TobReference set from Tob.
            if (_scene.Flags.HasFlag(SceneFlags.Model) && _scene.Id > 0 && element.Id > 0)
            {
                var tmTechObject = new TmTechObject((uint)_scene.Id, element.Type, (uint)element.Id);
                element.TobReference = tmTechObject;
                tmTechObject.Reference = element;
                _scene.AddTmTechObject(tmTechObject);
            }

            // Pattern cases are tested in order and only the first match runs, so each element
            // gets at most one of these blocks.
            switch (element)
            {
                case Line line:
                    line.Weight = jsonElement.Weight ?? 1;
                    // Weight and style both default to 1 when missing; Arrow below uses the same
                    // defaults and takes its arrow kind from the subtype.
                    line.Style = (Modus.LineStyle) (jsonElement.St ?? 1);
                    break;
                case Arrow arrow:
                    arrow.Weight = jsonElement.Weight ?? 1;
                    arrow.Style = (Modus.LineStyle) (jsonElement.St ?? 1);
                    arrow.ArrowType = (Modus.ArrowType) (subtype ?? 0);
                    break;
                case Text text:
                    // The literal sequence #x9 in stored text is turned into a newline; Label
                    // below does the same.
                    text.MainText = (jsonElement.T ?? "").Replace("#x9", "\n");
                    text.Style = (Modus.TextStyles) (jsonElement.Styl ?? 0);
                    text.Alignment = (Modus.TextAlignment) (jsonElement.Al ?? 1);
                    // RotateAngle already holds Rot, so Rot 90 with Angle 30 ends at 60.
                    text.RotateAngle -= jsonElement.Angle ?? 0; // Направление поворота способа хранения различается
                    // Only scenes whose version is below the given threshold get the offset
                    // correction.
                    if (!_scene.IsVersionAtLeast("5.20.1.26"))
                    {
                        text.UpdateOffsetForOldModus();
                    }

                    break;
                case Label label:
                    label.MainText = (jsonElement.T ?? "").Replace("#x9", "\n");
                    label.RotateAngle -= jsonElement.Angle ?? 0; // Направление поворота способа хранения различается
                    break;
                case VoltageTransformer voltageTransformer:
                    // Only the winding count is read here; winding colours and schemes are parsed
                    // only for Transformer.
                    voltageTransformer.WindingsCount = jsonElement.WCount ?? 2;
                    break;
                case Transformer transformer:
                    transformer.Mode = (Modus.TransformerModes) (jsonElement.TrMode ?? 0);
                    transformer.WindingsCount = jsonElement.WCount ?? 2;
                    // Windings are rebuilt from W, each resolving its U against the scene's
                    // voltage levels. WindingsCount is stored separately and is not derived from
                    // the list length.
                    transformer.Windings = new List<Transformer.Winding>();
                    jsonElement.W?.ForEach(winding =>
                    {
                        var voltageLevel = _scene.VoltageLevels.SingleOrDefault(x => x.Name == winding.U);
                        transformer.Windings.Add(new Transformer.Winding
                        {
                            VoltageLevel = voltageLevel,
                            ColorDefault = voltageLevel?.Color ?? _scene.InvertedBgColor,
                            Color = voltageLevel?.Color ?? _scene.InvertedBgColor,
                            Connector = (Modus.WindingConnector) (winding.Conn ?? 0),
                            Scheme = (Modus.WindingScheme) (winding.Sch ?? 0),
                        });
                    });
                    break;
                case DigitalDevice digitalDevice:
                    digitalDevice.MainText = "";
                    // Colour comes from VCol and replaces the value set earlier from the voltage
                    // level or Col.
                    digitalDevice.Color = Util.GetSkColor(jsonElement.VCol);
                    digitalDevice.ColorDefault = Util.GetSkColor(jsonElement.VCol);
                    digitalDevice.Precision = jsonElement.Acc ?? 0;
                    digitalDevice.FontSize = jsonElement.Size ?? 8;
                    digitalDevice.Unit = jsonElement.Unit ?? "";
                    digitalDevice.UnitColor = Util.GetSkColor(jsonElement.UCol);
                    break;
                case Container container:
                    // Polygon points for the container; a missing coordinate becomes 0, and a
                    // missing list leaves it empty.
                    container.Xy = new List<Util.Xy>();
                    jsonElement.Xy?.ForEach(point => container.Xy.Add(new Util.Xy(point.X ?? 0, point.Y ?? 0)));
                    break;
                case Lamp lamp:
                    // Fixed colour strings are used when the on or off colour is missing.
                    lamp.ColorOn = Util.GetSkColor(jsonElement.OnCol ?? "008000");
                    lamp.ColorOff = Util.GetSkColor(jsonElement.OffCol ?? "FF0000");
                    break;
                case Board board:
                    // Missing values fall back to fixed colour strings, empty texts and font size
                    // 8.
                    board.ColorBgOn = Util.GetSkColor(jsonElement.OnBgCol ?? "008000");
                    board.ColorBgOff = Util.GetSkColor(jsonElement.OffBgCol ?? "FF0000");
                    board.ColorTextOn = Util.GetSkColor(jsonElement.OnCol ?? "000000");
                    board.ColorTextOff = Util.GetSkColor(jsonElement.OffCol ?? "000000");
                    board.TextOn = jsonElement.OnT ?? "";
                    board.TextOff = jsonElement.OffT ?? "";
                    board.FontSize = jsonElement.Size ?? 8;
                    break;
            }

            // A subscript is created only when Subscr is present, with position and alignment
            // defaulting to 1 and font size to 8.
            if (jsonElement.Subscr != null)
            {
                element.Subscript = new ElementSubscript
                {
                    Element = element,
                    Text = jsonElement.Subscr.T ?? "",
                    FontSize = jsonElement.Subscr.Size ?? 8,
                    RotateAngle = jsonElement.Subscr.Rot ?? 0,
                    ScalePower = jsonElement.Subscr.Sc ?? 0,
                    Position = (Modus.SubscriptPosition) (jsonElement.Subscr.Pos ?? 1),
                    Alignment = (Modus.SubscriptAlignment) (jsonElement.Subscr.Al ?? 1),
                    Style = (Modus.TextStyles) (jsonElement.Subscr.Styl ?? 0),
                    Color = Util.GetSkColor(jsonElement.Subscr.Col ?? "000000"),
                    BgColor = Util.GetSkColor(jsonElement.Subscr.BgCol)
                };
            }

            // Resize runs after all geometry and class-specific fields are set, so it sees final
            // values.
            if (element is IResizableElement resizableElement)
            {
                resizableElement.Resize();
            }

            if (element is IDeviceElement deviceElement)
            {
                // St is reused: for lines and arrows it holds the line style, while for device
                // elements it gives the default state, which is 1 when missing.
                deviceElement.DefaultState = jsonElement.St ?? 1;
            }
        }
    }
}
