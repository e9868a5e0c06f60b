/*
 * Converts configuration trees and master service trees between JSON and the CfTreeNode and
 * MSTreeNode object models, in both directions. Each direction recurses over children. When
 * reading, each new node is passed down as the parent of its children, so every node read links
 * back to its parent. The master service reader picks a properties class from the keys present.
 * The writer serializes the runtime properties type with the same camel-case options, so a written
 * node reads back as the same class.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Belbeno.Oik.Tm.Interfaces;

namespace Belbeno.Oik.Tm.Api;

/// <summary>
/// A configuration tree as the server keeps it in a file: a JSON array of nodes
/// {"name", "disabled", "properties": {...}, "children": [...]}.
/// </summary>
public static class CfTreeSerializer
{
    /// <summary>
    /// Blank or whitespace text gives an empty list. Any other text must parse to a JSON array at
    /// the root, or AsArray throws.
    /// </summary>
    public static List<CfTreeNode> Parse(string text) =>
        string.IsNullOrWhiteSpace(text) ? new List<CfTreeNode>() : ToNodes(JsonNode.Parse(text)!.AsArray(), null);

    private static List<CfTreeNode> ToNodes(JsonArray array, CfTreeNode parent) =>
        array.Select(n =>
        {
            // A missing "disabled" reads as false, a missing "properties" as an empty dictionary,
            // and a missing or non-array "children" as an empty list, so parsed nodes never carry
            // null collections.
            var node = new CfTreeNode((string)n!["name"], parent)
            {
                Disabled = (bool?)n["disabled"] ?? false,
                CfProperties = n["properties"]?.AsObject().ToDictionary(p => p.Key, p => (string)p.Value) ?? new(),
            };
            node.Children = n["children"] is JsonArray children ? ToNodes(children, node) : new List<CfTreeNode>();
            return node;
        }).ToList();

    public static string Print(IEnumerable<CfTreeNode> nodes) =>
        ToJson(nodes).ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    private static JsonArray ToJson(IEnumerable<CfTreeNode> nodes)
    {
        var array = new JsonArray();
        // A null node list or null properties are written as an empty array or object, so a node
        // with null Children prints "children": [].
        foreach (var node in nodes ?? [])
        {
            var properties = new JsonObject();
            foreach (var (key, value) in node.CfProperties ?? new()) properties[key] = value;
            array.Add(new JsonObject
            {
                ["name"] = node.Name, ["disabled"] = node.Disabled, ["properties"] = properties,
                ["children"] = ToJson(node.Children),
            });
        }
        return array;
    }
}

/// <summary>
/// The master service tree as the server sends it: {"prog", "properties": {...}, "children": [...]}; the
/// properties' kind follows from the ones present (pipe name, reserve, archive server).
/// </summary>
public static class MsTreeSerializer
{
    public static MSTreeNode ToNode(JsonObject json, MSTreeNode parent)
    {
        var node = new MSTreeNode((string)json["prog"], parent);
        var p = json["properties"] as JsonObject ?? new JsonObject();
        // Order matters because the classes nest: RbsNodeProperties and TmsNodeProperties also
        // have "type", and every reserved class has "pipeName", so the more specific keys are
        // tested first. Example: {"pipeName":"p","type":1} gives ReservedNodeProperties, and
        // adding "passiveMode" gives TmsNodeProperties. Keys must be camel case, since matching is
        // case-sensitive.
        node.Properties = p.ContainsKey("rbfDirectory") ? p.Deserialize<RbsNodeProperties>(Options)
            : p.ContainsKey("passiveMode") ? p.Deserialize<TmsNodeProperties>(Options)
            : p.ContainsKey("type") ? p.Deserialize<ReservedNodeProperties>(Options)
            : p.ContainsKey("fUnr") ? p.Deserialize<TmCalcNodeProperties>(Options)
            : p.ContainsKey("taskPath") ? p.Deserialize<ExternalTaskNodeProperties>(Options)
            : p.ContainsKey("pipeName") ? p.Deserialize<ChildNodeProperties>(Options)
            : p.Deserialize<MSTreeNodeProperties>(Options);
        node.Children = json["children"]?.AsArray().Select(c => ToNode(c!.AsObject(), node)).ToList() ?? new();
        return node;
    }

    public static JsonObject ToJson(MSTreeNode node) => new()
    {
        ["prog"] = node.ProgName,
        ["properties"] = node.Properties == null ? new JsonObject()
            : JsonSerializer.SerializeToNode(node.Properties, node.Properties.GetType(), Options),
        ["children"] = new JsonArray(node.Children.Select(c => (JsonNode)ToJson(c)).ToArray()),
    };

    private static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
}
