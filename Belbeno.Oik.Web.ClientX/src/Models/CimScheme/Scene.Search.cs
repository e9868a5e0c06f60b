/*
 * Provides hit-testing, lookups and text search over the scene's elements, along with the table of
 * Z layers by type name. FillElement and FillLinkElement take their default Z from that table, and
 * PrepareSortedElements orders by Z. Because of this, scanning SortedElements from the end reaches
 * the topmost element first. Search understands "id:<guid>" and "type:<int>" queries, and
 * otherwise matches element texts ranked by length ratio.
 */
using System.Text.RegularExpressions;
using Belbeno.Oik.Web.ClientX.Models.CimScheme.Elements;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Util;
using SkiaSharp;

namespace Belbeno.Oik.Web.ClientX.Models.CimScheme;

/// <summary>
/// Only the value field that matches Type is filled in.
/// </summary>
public class SearchSpecialQuery
{
    public SearchSpecialQueryType Type { get; set; }
    public Guid GuidValue { get; set; }
    public int IntValue { get; set; }
}

public partial class Scene
{
    /// <summary>
    /// Сопоставление типов элементов и Z-слоев
    /// </summary>
    private static readonly Dictionary<string, ushort> Z = new()
    {
        { "Container", 0 },

        { "Link", 1 },
        { "FigureRectangle", 1 },
        { "FigureRoundedRectangle", 1 },

        { "FigureArrow", 2 },
        { "FigureCircle", 2 },
        { "FigureCross", 2 },
        { "FigureEllipse", 2 },
        { "FigureLineHorizontal", 2 },
        { "FigureLineVertical", 2 },
        { "FigurePlus", 2 },
        { "FigureStar", 2 },
        { "FigureTriangle", 2 },

        { "AirLine", 3 },
        { "CableLine", 3 },
        { "CommunicationLine", 3 },
        { "ForkBus", 3 },
        { "ForkCablePack", 3 },
        { "ForkSection", 3 },
        { "Junction", 3 },
        { "PipeLine", 3 },
        { "PipePlug", 3 },
        { "PipePlugFlanged", 3 },
        { "PipePlugThreaded", 3 },
        { "PipeConnector", 3 },
        { "PipeConnectorFlanged", 3 },
        { "PipeConnectorUnion", 3 },
        { "PipeConnectorMuft", 3 },

        { "BusBar", 4 },

        { "Bearing", 5 },
        { "Capacitor", 5 },
        { "CapacitorBank", 5 },
        { "CapacitorBankBigCapacitors", 5 },
        { "CapacitorBankSmallCapacitors", 5 },
        { "Coil", 5 },
        { "Compensator", 5 },
        { "CurrentTransformer", 5 },
        { "DischargerArc", 5 },
        { "DischargerArcWithEarthing", 5 },
        { "DischargerCommon", 5 },
        { "DischargerCommonWithEarthing", 5 },
        { "DischargerSparkGap", 5 },
        { "DischargerSphere", 5 },
        { "DischargerTube", 5 },
        { "DischargerTubeWithEarthing", 5 },
        { "DischargerValve", 5 },
        { "DischargerValveWithEarthing", 5 },
        { "Earthing", 5 },
        { "Filter", 5 },
        { "Fuse", 5 },
        { "Generator", 5 },
        { "Motor", 5 },
        { "MotorAsync", 5 },
        { "MotorDirect", 5 },
        { "MotorSync", 5 },
        { "MuftEnd", 5 },
        { "MuftEndBranch", 5 },
        { "MuftEndDirect", 5 },
        { "MuftLineBranch", 5 },
        { "MuftLineJoint", 5 },
        { "OvervoltageSuppressor", 5 },
        { "OvervoltageSuppressor1WithEarthing", 5 },
        { "OvervoltageSuppressor2WithEarthing", 5 },
        { "Reactance", 5 },
        { "ReactanceDouble", 5 },
        { "ReactanceShunting", 5 },
        { "VoltageTransformer", 5 },
        { "Substation", 5 },
        { "CustomElement", 5 },

        { "Transformer", 10 },

        { "Board", 19 },
        { "Lamp", 19 },
        { "Blinker", 19 },

        { "Breaker", 20 },
        { "Chassis", 20 },
        { "Disconnector", 20 },
        { "DrawoutBreaker", 20 },
        { "DrawoutContact", 20 },
        { "DrawoutDisconnector", 20 },
        { "DrawoutFuse", 20 },
        { "DrawoutSeparator", 20 },
        { "FuseDisconnector", 20 },
        { "GroundDisconnector", 20 },
        { "LoadBreaker", 20 },
        { "Pump", 20 },
        { "Separator", 20 },
        { "ShortCircuitor", 20 },
        { "Valve", 20 },
        { "DoublePoleSwitch", 20 },

        { "NonIntersection", 30 },
        { "Fastening", 30 },
        { "Point", 30 },
        { "PointBearing", 30 },
        { "PointBusBar", 30 },

        { "DigitalDevice", 99 },
        { "Text", 99 }
    };

    /// <summary>
    /// The first pass checks placards, and permitted-ground markers in portable mode, across all
    /// elements. Only then does the second pass check element bodies, so a placard wins over any
    /// element body beneath it. x and y are compared directly with element bounds, so they must be
    /// in scene coordinates.
    /// </summary>
    public Element FindElementUnderCursor(float x, float y, float sceneScale)
    {
        for (var i = SortedElements.Count - 1; i >= 0; i--)
        {
            // Hidden, detail-hidden and pointer-disabled elements are skipped in both passes.
            // Screen visibility is not checked here.
            if (SortedElements[i].IsHidden || !SortedElements[i].IsDetailLevelVisibleNow(sceneScale)
                                           || SortedElements[i].ArePointerEventsDisabled) continue;
            if (ShowPermittedGrounds)
            {
                ElementPlacard pg = SortedElements[i].PermittedGround;
                if (pg is not null && pg.Bound.Contains(x, y)) return SortedElements[i];
            }

            foreach (ElementPlacard placard in SortedElements[i].Placards)
                if (placard.Bound.Contains(x, y))
                    return SortedElements[i];
        }

        for (var i = SortedElements.Count - 1; i >= 0; i--)
            if (!SortedElements[i].IsHidden && SortedElements[i].IsDetailLevelVisibleNow(sceneScale)
                                            && !SortedElements[i].ArePointerEventsDisabled
                                            && SortedElements[i].ContainsPoint(x, y))
                return SortedElements[i];

        return null;
    }

    public Element FindElementWithTmAddr(TmAddr addr)
    {
        // LastOrDefault returns the match highest in Z order.
        return SortedElements.LastOrDefault(element => element.MainTmAddr == addr);
    }
    
    public Element FindElementById(Guid id)
    {
        // Returns null when the id is not indexed.
        return !IndexedElements.TryGetValue(id, out Element element) ? null : element;
    }

    public List<Element> FindAllElementsById(Guid id)
    {
        // The list holds at most one element, because IndexedElements keeps one element per id.
        var result = new List<Element>();
        if (IndexedElements.TryGetValue(id, out Element element)) result.Add(element);
        return result;
    }
    
    public Element FindElementByName(string name)
    {
        // The match is exact and case-sensitive, and the first hit is the one lowest in Z order.
        return SortedElements.FirstOrDefault(element => element.Name == name);
    }
    
    public Element FindElementByHyperlink(string link)
    {
        // A hyperlink is resolved as an element name.
        return FindElementByName(link);
    }

    public List<Element> FindElementsByType(int type)
    {
        return SortedElements.Where(el => (int)el.ClassId == type).ToList();
    }

    public List<SearchResult> FindElementsBySearch(string searchText, bool isCaseSensitive, bool isWholeWord)
    {
        var result = new List<SearchResult>();
        // Blank input returns an empty list.
        if (string.IsNullOrWhiteSpace(searchText)) return result;
        // A recognized special query returns only its own results and skips the text search.
        if (TryParseSpecialQuery(searchText, out SearchSpecialQuery query))
        {
            switch (query?.Type)
            {
                case SearchSpecialQueryType.Id:
                    Element element = FindElementById(query.GuidValue);
                    if (element is not null) result.Add(new SearchResult(element, "", 1f));
                    break;
                case SearchSpecialQueryType.Type:
                    result.AddRange(FindElementsByType(query.IntValue).Select(el => new SearchResult(el, "", 1f)));
                    break;
            }
            return result;
        }
        // The regex is built once per search. Regex.Escape makes the query literal, and \b
        // requires word boundaries at both ends.
        var regex = isWholeWord ? new Regex(@"\b" + Regex.Escape(searchText) + @"\b", isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase) : null;
        StringComparison comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        void AddResult(Element element, string text)
        {
            var match = isWholeWord ? regex.IsMatch(text) : text.Contains(searchText, comparison);
            if (match)
                result.Add(new SearchResult(element, text, GetRelevance(text)));
        }

        // Relevance is the query length divided by the found text length. For example, "T1" scores
        // 1.0 against "T1" and 2/7, about 0.29, against "Cell T1", so exact matches sort first.
        float GetRelevance(string foundText) => (float)searchText.Length / foundText.Length;

        foreach (Element element in SortedElements)
        {
            // Analog elements are matched on their displayed MainText and other elements on their
            // label text; elements without a label text are skipped.
            if (element is AnalogElement analogElement)
                AddResult(element, analogElement.MainText);
            else if (element.Label?.Text is not null)
                AddResult(element, element.Label.Text);
        }
        return result.OrderByDescending(r => r.Relevance).ToList();
    }

    private static bool TryParseSpecialQuery(string searchText, out SearchSpecialQuery query)
    {
        // Exactly two parts are required, so "id:a:b" falls through to text search. The prefix
        // ignores case, so "TYPE:42" becomes a Type query for 42.
        var splitResult = searchText.Split(':');
        if (splitResult.Length == 2)
        {
            if (splitResult[0].EqualsIgnoreCase("id") && Guid.TryParse(splitResult[1], out var id))
            {
                query = new SearchSpecialQuery { Type = SearchSpecialQueryType.Id, GuidValue = id };
                return true;
            }
            if (splitResult[0].EqualsIgnoreCase("type") && int.TryParse(splitResult[1], out var type))
            {
                query = new SearchSpecialQuery { Type = SearchSpecialQueryType.Type, IntValue = type };
                return true;
            }
        }

        query = null;
        return false;
    }
}
