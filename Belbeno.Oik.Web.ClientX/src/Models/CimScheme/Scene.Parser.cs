/*
 * Builds the scene from a parsed CIM scheme and its style document. SetSizeAndColors and
 * FillVoltageLevels take the sheet size, background and voltage colors; FillElement relies on
 * VoltageLevels, and the transformer branch uses InvertedBgColor. CreateElements maps each node to
 * an Element subclass through a ClassId factory, fills it with position, color, telemetry
 * bindings, type-specific fields and a label, and registers it. It then turns every link into a
 * Junction. SortedElements is built only after all elements are registered.
 */
using Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using Newtonsoft.Json;
using Serilog;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;
using System;

using Belbeno.Oik.Web.ClientX.Models.Scheme;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

partial class Scene
{
    /*==================================================
     * ##########         Обработка хранилища стилей       #########
     *==================================================*/
    private void SetSizeAndColors(XmlCimScheme xmlCim, XmlCimStyle xmlStyle)
    {
        // The size is overwritten only when it parses. Otherwise SizeX and SizeY keep their
        // previous values, and while both are 0 SetBound derives them from the element extent.
        if (Util.TryParseSheetSize(xmlCim.Size, out var width, out var height)) { SizeX = width; SizeY = height; }
        BgColor = GetColor(xmlStyle.BgColor);
        // The inverted background, and a version of it with alpha 80, give a contrasting color on
        // either a dark or a light sheet.
        InvertedBgColor = Util.GetInvertedSkColor(BgColor);
        InvertedBgColorTransparent = InvertedBgColor.WithAlpha(80);
    }

    private void FillVoltageLevels(XmlCimStyle xmlStyle)
    {
        foreach (XmlCimStyleVoltage voltage in xmlStyle.VoltagesGroup.Voltages)
        {
            // Dictionary.Add throws if the style repeats a StyleKey.
            VoltageLevels.Add(voltage.StyleKey, new VoltageLevel(voltage.StyleKey, voltage.Color));
        }
    }

    /*==================================================
     * ##########         Обработка элементов и связей     #########
     *==================================================*/
    private void CreateElements(XmlCimScheme xmlCim, XmlCimStyle xmlStyle)
    {
        foreach (XmlCimSchemeNode xmlNode in xmlCim.NodesGroup.Nodes)
        {
            // Nodes the factory maps to null are skipped without a trace. This covers invisible
            // terminals, loose nodes, directions, crosses, unknown figure ids and unresolved
            // custom classes.
            if (CreateElementByNodeClassId(xmlNode.ClassId, xmlNode.FigureId, xmlNode.CustomClassId) is not { } element) continue;
            if (!FillElement(xmlNode, element, xmlCim, xmlStyle)) continue;
            AddElement(element);
        }

        foreach (XmlCimSchemeLink link in xmlCim.LinksGroup.Links)
        {
            // Each link becomes a Junction. FillLinkElement returns true on every path shown, so
            // every link is added.
            var element = new Junction();
            if (!FillLinkElement(link, element)) continue;
            AddElement(element);
        }

        // Sorting happens once, after every node and link has been indexed by AddElement.
        PrepareSortedElements();
    }

    /// <summary>
    /// Фабричный метод создания отображаемого элемента схемы
    /// </summary>
    /// <param name="classId">Идентификатор типа класса Cim</param>
    /// <param name="figureId"></param>
    /// <param name="customClassId"></param>
    /// <returns>Объект-наследник Element, содержащий необходимый код отображения</returns>
    private Element CreateElementByNodeClassId(NodeClassId classId, string figureId, string? customClassId)
    {
        // Several class ids map to the same element class and are told apart by initializer
        // properties, such as WindingsCount, IsAutoTransformer or IsAuxTransformer. Some ids
        // return null on purpose so the node is not drawn.
        switch (classId)
        {
            case NodeClassId.BusBar:
                return new BusBar();
            case NodeClassId.Picture:
                return new Image();
            case NodeClassId.Figure:
                // Figures are chosen by the FigureId string, and an unknown string yields null.
                return figureId switch
                {
                    "LineH" => new FigureLineHorizontal(),
                    "LineV" => new FigureLineVertical(),
                    "PlusLine" => new FigurePlus(),
                    "XLine" => new FigureCross(),
                    "LineRight" => new FigureArrow(),
                    "Rectangle" => new FigureRectangle(),
                    "RoundedRectangle" => new FigureRoundedRectangle(),
                    "Circle" => new FigureCircle(),
                    "Ellipse" => new FigureEllipse(),
                    "TriangleRight" => new FigureTriangle(),
                    "FivePointedStar" => new FigureStar(),
                    _ => null
                };
            case NodeClassId.InvisibleLineTerminal:
                return null;
            case NodeClassId.LooseNode:
                return null;
            case NodeClassId.LineConnector4:
                return new Point();
            case NodeClassId.Bearing:
                return new Bearing();
            case NodeClassId.Text:
                return new Text();
            case NodeClassId.DigitalDevice:
            case NodeClassId.Meterage:
                return new DigitalDevice();
            case NodeClassId.Lamp:
                return new Lamp();
            case NodeClassId.Board:
                return new Board();
            case NodeClassId.Ground:
                return new Earthing();
            case NodeClassId.DischargerValve:
                return new DischargerValve();
            case NodeClassId.DischargerTube:
                return new DischargerTube();
            case NodeClassId.DischargerSparkGap:
                return new DischargerSparkGap();
            case NodeClassId.DischargerSphere:
                return new DischargerSphere();
            case NodeClassId.DischargerArc:
                return new DischargerArc();
            case NodeClassId.DischargerCommon:
                return new DischargerCommon();
            case NodeClassId.DischargerTubeWithEarthing:
                return new DischargerTubeWithEarthing();
            case NodeClassId.DischargerValveWithEarthing:
                return new DischargerValveWithEarthing();
            case NodeClassId.DischargerCommonWithEarthing:
            case NodeClassId.DischargerArcWithEarthing:
            case NodeClassId.DGK:
                return new DischargerArcWithEarthing();
            case NodeClassId.OvervoltageSuppressor1WithEarthing:
                return new OvervoltageSuppressor1WithEarthing();
            case NodeClassId.OvervoltageSuppressor2WithEarthing:
                return new OvervoltageSuppressor2WithEarthing();
            case NodeClassId.OvervoltageSuppressor:
                return new OvervoltageSuppressor();
            case NodeClassId.MuftEnd:
                return new MuftEnd();
            case NodeClassId.MuftEndDirect:
                return new MuftEndDirect();
            case NodeClassId.MuftLineJoint:
                return new MuftLineJoint();
            case NodeClassId.MuftLineBranch:
                return new MuftLineBranch();
            case NodeClassId.MuftEndBranch:
                return new MuftEndBranch();

            case NodeClassId.ReactorGround:
                return new ReactanceShunting();

            // The "X" and plain variants of a voltage transformer give the same element with the
            // same winding count.
            case NodeClassId.PotentialTransformer2X:
            case NodeClassId.PotentialTransformer2:
                return new VoltageTransformer() { WindingsCount = 2 };
            case NodeClassId.PotentialTransformer3X:
            case NodeClassId.PotentialTransformer3:
                return new VoltageTransformer() { WindingsCount = 3 };
            case NodeClassId.PotentialTransformer4:
                return new VoltageTransformer() { WindingsCount = 4 };
            
            case NodeClassId.CapacitorBank:
                return new CapacitorBank();
            case NodeClassId.CapacitorBankSmallCapacitors1:
            case NodeClassId.CapacitorBankSmallCapacitors3:
                return new CapacitorBankSmallCapacitors();
            case NodeClassId.CapacitorBankBigCapacitors:
                return new CapacitorBankBigCapacitors();
            case NodeClassId.OverLink:
                return new NonIntersection();
            case NodeClassId.EnergySource:
                return new Link();
            case NodeClassId.Direction:
                return null;
            case NodeClassId.Cross:
                return null;
            case NodeClassId.SemiCell:
                return new DrawoutContact();
            case NodeClassId.LineCell:
                return new Chassis();
            case NodeClassId.FuseCell:
                return new DrawoutFuse();
            case NodeClassId.Fuse:
                return new Fuse();
            case NodeClassId.Reactor:
                return new Reactance();
            case NodeClassId.Capaсitor:
                return new Capacitor();
            case NodeClassId.Trap:
                return new Filter();
            case NodeClassId.Coil:
                return new Coil();
            case NodeClassId.CoilCore:
                return new CoilCore();
            case NodeClassId.DualReactor:
                return new ReactanceDouble();
            case NodeClassId.Generator:
                return new Generator();
            case NodeClassId.SynchronousMotor:
                return new MotorSync();
            case NodeClassId.AsynchronousMotor:
                return new MotorAsync();
            case NodeClassId.Motor:
                return new Motor();
            case NodeClassId.DirectMotor:
                return new MotorDirect();
            case NodeClassId.SynchronousCompensator:
                return new Compensator();
            case NodeClassId.Breaker:
                return new Breaker();
            case NodeClassId.BreakerOnCell:
                return new DrawoutBreaker();
            case NodeClassId.LoadSwitch:
                return new LoadBreaker();
            case NodeClassId.DisconnectorFSK:
                return new Disconnector();
            case NodeClassId.Disconnector:
                return new Disconnector();
            case NodeClassId.DisconnectorOnCell:
                return new DrawoutDisconnector();
            case NodeClassId.AutoSwitch:
                return new Separator();
            case NodeClassId.AutoSwitchOnCell:
                return new DrawoutSeparator();
            case NodeClassId.Eliminator:
                return new Separator();
            case NodeClassId.ShortCircuiter:
            case NodeClassId.ShortCircuitor:
                return new ShortCircuitor();
            case NodeClassId.GroundDisconnector:
                return new GroundDisconnector();
            case NodeClassId.DoublePoleSwitch:
                return new DoublePoleSwitch();
            case NodeClassId.PowerTransformer1:
            case NodeClassId.PowerTransformer2:
            case NodeClassId.PowerTransformer3:
            case NodeClassId.PowerTransformer4:
                return new Transformer();
            case NodeClassId.AutoTransformer2:
            case NodeClassId.AutoTransformer3:
            case NodeClassId.AutoTransformer4:
                return new Transformer() { IsAutoTransformer = true };
            case NodeClassId.AuxiliaryTransformer2:
            case NodeClassId.AuxiliaryTransformer3:
                return new Transformer() { IsAuxTransformer = true };
            case NodeClassId.CurrentTransformer:
                return new CurrentTransformer();
            default:
                // Any other class id is treated as a custom element. This works only if
                // customClassId parses as a Guid that is present in CustomElementsLibrary.
                if (!string.IsNullOrEmpty(customClassId) && Guid.TryParse(customClassId, out Guid customClassGuid) 
                                                         && CustomElementsLibrary.TryGetValue(customClassGuid, out CustomElementLibItem libItem))
                    return new CustomElement { LibItem = libItem };
                return null;
        }
    }

    private bool FillLinkElement(XmlCimSchemeLink xmlLink, Junction element)
    {
        // Every link gets the same fixed ClassId and a unit scale. Its Guid comes from the link's
        // integer id through GenerateGuidFromInt.
        element.ClassId = NodeClassId.AlexJunction;
        element.Id = GenerateGuidFromInt(xmlLink.Id);
        element.Scale = 1f;
        if (!string.IsNullOrEmpty(xmlLink.VoltageKey))
        {
            VoltageLevel voltage = VoltageLevels.GetValOrDef(xmlLink.VoltageKey);
            element.VoltageLevel = voltage;
        }
        // Color precedence is the voltage-level color, then the link's own Color, then "FFFFFF".
        element.ColorDefault = element.VoltageLevel?.Color ?? GetColor(xmlLink.Color ?? "FFFFFF");
        element.Color = element.ColorDefault;
        // When Z is still 0, the type name is looked up in the Z table; for example, Junction
        // gives 3, and an unknown name gives 0.
        if (element.Z == 0) element.Z = Z.GetValueOrDefault(element.GetType().Name);
        // If the points do not parse, Xy is left as it was.
        if (Util.TryParsePoints(xmlLink.Points, false, out List<Util.Xy> points)) element.Xy = points;
        // Resize is called after Xy is set, so it sees the parsed points.
        element.Resize();
        return true;
    }


    /// <summary>
    /// Заполняет элемент данными из XML
    /// </summary>
    private bool FillElement(XmlCimSchemeNode xmlNode, Element element, XmlCimScheme xmlCim, XmlCimStyle xmlStyle)
    {
        element.Id = GenerateGuidFromInt(xmlNode.Id);
        element.ClassId = xmlNode.ClassId;
        // The angle is truncated to short before BusBar and label handling read it.
        element.RotateAngle = (short)xmlNode.RotateAngle;
        element.Scale = xmlNode.Scale;
        // X and Y are set only when the Location string parses.
        if (Util.TryParseLocation(xmlNode.Location, out var x, out var y)) { element.X = x; element.Y = y; }

        // The style node may be null. Every later use reads it through ?. so a missing style
        // simply yields null colors.
        XmlCimStyleNode styleNode = xmlStyle.NodesGroup.Nodes.FirstOrDefault(st => st.StyleId == xmlNode.StyleId);
        

        if (!string.IsNullOrEmpty(xmlNode.VoltageKey))
        {
            VoltageLevel voltage = VoltageLevels.GetValOrDef(xmlNode.VoltageKey);
            element.VoltageLevel = voltage;
        }
        
        // Color precedence is the voltage-level color, then the node's Color, then the style
        // node's Color.
        element.ColorDefault = element.VoltageLevel?.Color ?? GetColor(xmlNode.Color ?? styleNode?.Color);

        element.Color = element.ColorDefault;

        if (!string.IsNullOrEmpty(xmlNode.DisplayName)) element.Name = xmlNode.DisplayName;
        // A Z value from the XML wins. A zero Z falls back to the type table; for example, a
        // Breaker gets 20.
        element.Z = (ushort)xmlNode.Z;
        if (element.Z == 0) element.Z = Z.GetValueOrDefault(element.GetType().Name);

        /*================================================
         * ### Обработка привязки параметра телесигнализации
         *================================================*/

        if (xmlNode.BindingsGroup?.Bindings.Count > 0)
        {
            // Each address is tried as a status first and then as an analog. A string that parses
            // as both is bound as a status, and one that parses as neither is ignored.
            foreach (XmlCimSchemeBinding binding in xmlNode.BindingsGroup.Bindings)
            {
                if (TmAddr.TryParse(binding.TmAddrString, out var tmAddr, TmType.Status))
                {
                    AddBinding(element, binding.BindingType, tmAddr);
                    continue;
                }

                if (TmAddr.TryParse(binding.TmAddrString, out var analogTmAddr, TmType.Analog))
                {
                    AddBinding(element, binding.BindingType, analogTmAddr);
                }
            }
        }

        /*================================================
         * ### Обработка элементов с особыми свойствами
         *================================================*/

        switch (element)
        {
            // The bar length is turned into two endpoints along the rotation angle, and the angle
            // is then reset to 0 because it is now built into the points. For example, X = 100, Y
            // = 50, Width 40 and angle 0 give (80, 50) and (120, 50).
            case BusBar busBar:
                float halfAngleLength = xmlNode.Width / 2f * MathUtil.Cos(element.RotateAngle);
                float halfAngleHeight = xmlNode.Width / 2f * MathUtil.Sin(element.RotateAngle);
                element.RotateAngle = 0;
                busBar.Xy = new List<Util.Xy> { new(busBar.X - halfAngleLength, busBar.Y - halfAngleHeight), new(busBar.X + halfAngleLength, busBar.Y + halfAngleHeight) };

                if (xmlNode.AutoGroup is not null)
                {
                    // The "ps" points are stored relative to the first endpoint. For example, (90,
                    // 50) with Xy[0] at (80, 50) is stored as (10, 0).
                    foreach (XmlCimSchemeAuto a in xmlNode.AutoGroup.Auto.Where(a => a.Key == "ps"))
                    {
                        if (Util.TryParsePoints(a.Value, true, out var points))
                             busBar.PointsOnBusBar.AddRange(points.Select(p => new Util.Xy(p.X - busBar.Xy[0].X, p.Y - busBar.Xy[0].Y)));
                    }
                }

                break;
            // This applies only when windings are listed. WindingsCount comes from the group's
            // Count property, and Windings is replaced by a new list. An unrecognized winding type
            // maps to None, and a winding without a voltage key uses InvertedBgColor.
            case Transformer transformer when xmlNode.WindingsGroup?.Windings.Count > 0:
                transformer.WindingsCount = (byte)xmlNode.WindingsGroup.Count;
                transformer.Windings = new List<Transformer.Winding>();
                foreach (XmlCimSchemeWinding w in xmlNode.WindingsGroup.Windings)
                {
                    var voltage = !string.IsNullOrEmpty(w.VoltageKey) ? VoltageLevels.GetValOrDef(w.VoltageKey) : null;
                    transformer.Windings.Add(new Transformer.Winding
                    {
                        VoltageLevel = voltage,
                        ColorDefault = voltage?.Color ?? InvertedBgColor,
                        Color = voltage?.Color ?? InvertedBgColor,
                        Scheme = w.Type switch
                        {
                            "Y" => Transformer.WindingScheme.Wye,
                            "Yn" => Transformer.WindingScheme.WyeWithNeutral,
                            "Ynz" => Transformer.WindingScheme.WyeWithZero,
                            "D" => Transformer.WindingScheme.Delta,
                            "Do" => Transformer.WindingScheme.DeltaOpened,
                            _ => Transformer.WindingScheme.None
                        }
                    });
                }

                break;
            case DigitalDevice digitalDevice:
                // The digital device ignores the voltage-level color and takes its own node
                // colors; "???" is the text shown until it is updated.
                digitalDevice.MainText = "???";
                digitalDevice.Color = GetColor(xmlNode.Color);
                digitalDevice.ColorDefault = GetColor(xmlNode.Color);
                digitalDevice.Precision = (sbyte)xmlNode.Precision;
                digitalDevice.FontSize = xmlNode.FontSize;
                digitalDevice.Unit = xmlNode.Unit;
                digitalDevice.UnitColor = GetColor(xmlNode.UnitColor);
                digitalDevice.BorderColor = SKColors.White;
                // The display box runs from X, Y to X + Width, Y + Height.
                digitalDevice.X1 = digitalDevice.X;
                digitalDevice.Y1 = digitalDevice.Y;
                digitalDevice.X2 = digitalDevice.X + xmlNode.Width;
                digitalDevice.Y2 = digitalDevice.Y + xmlNode.Height;
                break;
            case Lamp lamp:
                // Missing colors default to the hex values "008000" and "FF0000".
                lamp.ColorOn = GetColor(xmlNode.OnColor ?? "008000");
                lamp.ColorOff = GetColor(xmlNode.OffColor ?? "FF0000");
                break;
            case Board board:
                board.ColorBgOn = GetColor(xmlNode.OnBgColor ?? "008000");
                board.ColorBgOff = GetColor(xmlNode.OffBgColor ?? "FF0000");
                board.ColorTextOn = GetColor(xmlNode.OnColor ?? "000000");
                board.ColorTextOff = GetColor(xmlNode.OffColor ?? "000000");
                board.TextOn = xmlNode.OnText ?? "";
                board.TextOff = xmlNode.OffText ?? "";
                // A non-positive font size, width or height falls back to the defaults, which are
                // 90 by 30 for the size.
                board.FontSize = xmlNode.FontSize > 0 ? xmlNode.FontSize : Draw.DefaultFontSize;
                board.X1 = board.X;
                board.Y1 = board.Y;
                board.X2 = board.X + (xmlNode.Width > 0 ? xmlNode.Width : 90);
                board.Y2 = board.Y + (xmlNode.Height > 0 ? xmlNode.Height : 30);
                break;
            // A Text node with no label gets no type-specific setup at all.
            case Text text when xmlNode.Label is not null:
                text.MainText = xmlNode.Label.Label;
                text.FontSize = xmlNode.Label.FontSize > 0 ? xmlNode.Label.FontSize : Draw.DefaultFontSize;
                text.Color = GetColor(xmlNode.Label.Color ?? styleNode?.Color);
                text.BgColor = GetColor(xmlNode.Label.BgColor);
                if (xmlNode.Label.IsFontBold) 
                    text.Style |= Draw.TextStyles.Bold;
                break;
            case Image image:
                // An image needs both a source and DocumentBounds; otherwise Content is left
                // unset. Invalid Base64 makes Convert throw, which stops the parse.
                if (string.IsNullOrEmpty(xmlNode.ImageSource) || !TryGetDocumentBounds(xmlNode, out var bounds)) break;
                image.Content = Convert.FromBase64String(xmlNode.ImageSource);
                image.X1 = image.X;
                image.Y1 = image.Y;
                image.X2 = image.X1 + bounds.Width;
                image.Y2 = image.Y1 + bounds.Height;
                break;
            // Switch cases are tested in order, so this branch applies only to figures that
            // matched none of the earlier types. Width and height are truncated to int, and the
            // line width to byte.
            case IFigureElement figure:
                figure.FigureWidth = (int)xmlNode.Width;
                figure.FigureHeight = (int)xmlNode.Height;
                figure.Weight = (byte)xmlNode.LineWidth;
                if (!string.IsNullOrEmpty(xmlNode.OffFillColor)) element.BgColor = GetColor(xmlNode.OffFillColor);
                break;
            case CustomElement customElement:
                if (!string.IsNullOrEmpty(xmlNode.OnFillColor)) customElement.ColorFillOn = GetColor(xmlNode.OnFillColor);
                if (!string.IsNullOrEmpty(xmlNode.OffFillColor)) customElement.ColorFillOff = GetColor(xmlNode.OffFillColor);
                break;
        }

        /*==================================================
         * ##########         Обработка подписей и меток     #########
         *==================================================*/

        if (element is not Text && xmlNode.Label is not null && xmlNode.Label.IsVisible)
        {
            // Only non-Text elements with a visible label get an ElementLabel, because a Text
            // element uses its label as its main text instead.
            element.Label = new ElementLabel
            {
                Owner = element,
                Text = xmlNode.Label.Label,
                FontSize = (xmlNode.Label.FontSize > 0 ? xmlNode.Label.FontSize : Draw.DefaultFontSize),
                Color = GetColor(xmlNode.Label.Color ?? styleNode?.LabelColor),
                BgColor = GetColor(xmlNode.Label.BgColor ?? styleNode?.LabelBgColor),
                RotateAngle = (short)xmlNode.Label.RotateAngle
            };
            // If the position string does not parse, the label keeps its default placement and
            // offsets.
            if (Util.TryParseLabelPosition(xmlNode.Label.Position, out var type, out var textType, out var offsetX, out var offsetY))
            {
                element.Label.Position = type;
                element.Label.TextPosition = textType;
                element.Label.OffsetX = offsetX;
                element.Label.OffsetY = offsetY;
            }

            if (xmlNode.Label.IsFontBold) element.Label.Style |= Draw.TextStyles.Bold;
        }

        /*==================================================
         * ##########         Обработка след действий       #########
         *==================================================*/
        
        if (element is IResizableElement e) e.Resize();
        // A device is on by default only when IsOff is exactly 0.
        if (element is IDeviceElement d)
        {
            d.IsOnByDefault = xmlNode.IsOff == 0;
        }
        if (!string.IsNullOrEmpty(xmlNode.Script)) element.Script = xmlNode.Script;
        return true;
    }
}
