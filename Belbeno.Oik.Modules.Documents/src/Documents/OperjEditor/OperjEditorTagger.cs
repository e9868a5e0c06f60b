/*
 * Tags a syntax-editor template for coloring. Square-bracketed text is tagged as an optional
 * block. Each brace-delimited placeholder is tagged invalid if no known parameter matches it,
 * optional if it begins inside a block, and valid otherwise. Every GetTags call rescans the whole
 * snapshot, not just the requested spans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telerik.Windows.Controls;
using Telerik.Windows.SyntaxEditor.Core.Tagging;
using Telerik.Windows.SyntaxEditor.Core.Text;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor;

public class OperjEditorTagger : TaggerBase<ClassificationTag>
{
    public static readonly ClassificationType ParameterValid = new("ParameterValid");
    public static readonly ClassificationType ParameterInvalid = new("ParameterInvalid");
    public static readonly ClassificationType ParameterOptional = new("ParameterOptional");
    public static readonly ClassificationType OptionalBlock = new("OptionalBlock");

    /// <summary>
    /// Matches a brace pair with at least one character inside and no nested brace or newline,
    /// capturing the inner text; in "{{a}}" only "{a}" matches.
    /// </summary>
    private static readonly Regex ParameterRegex = new(@"\{(?<placeholder>[^{}\n]+)\}", RegexOptions.Compiled);
    /// <summary>
    /// Brackets cannot nest: in "[a [b] c]" only "[b]" matches.
    /// </summary>
    private static readonly Regex OptionalBlockRegex = new(@"\[[^\[\]]*\]", RegexOptions.Compiled);

    private readonly List<Models.OperjParameter> _knownParameters;

    public OperjEditorTagger(RadSyntaxEditor editor, List<Models.OperjParameter> knownParameters)
        : base(editor)
    {
        _knownParameters = knownParameters;
    }

    public override IEnumerable<TagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection? spans)
    {
        if (spans == null || spans.Count == 0)
            yield break;

        var snapshot = spans[0].Snapshot;
        var text = snapshot.GetText();

        // Block spans are collected first so the placeholder pass can test containment, which
        // means all block tags are yielded before any parameter tag.
        var optionalBlockSpans = new List<Span>();
        foreach (Match blockMatch in OptionalBlockRegex.Matches(text))
        {
            optionalBlockSpans.Add(new Span(blockMatch.Index, blockMatch.Length));
            yield return new TagSpan<ClassificationTag>(
                new TextSnapshotSpan(snapshot, new Span(blockMatch.Index, blockMatch.Length)),
                new ClassificationTag(OptionalBlock));
        }

        foreach (Match match in ParameterRegex.Matches(text))
        {
            // Surrounding whitespace is trimmed and case is ignored, and either a parameter's code
            // or its description counts as a match, so "{ name }" matches a code "Name".
            var placeholder = match.Groups["placeholder"].Value.Trim();
            var isKnown = _knownParameters.Any(p =>
                string.Equals(p.Code, placeholder, StringComparison.OrdinalIgnoreCase)
                || string.Equals(p.Description, placeholder, StringComparison.OrdinalIgnoreCase));

            if (!isKnown)
            {
                yield return new TagSpan<ClassificationTag>(
                    new TextSnapshotSpan(snapshot, new Span(match.Index, match.Length)),
                    new ClassificationTag(ParameterInvalid));
                continue;
            }

            // Only the opening brace's position is checked, so a placeholder such as "{x]}", which
            // starts inside "[a {x]" and runs past its closing bracket, still counts as optional.
            var isInOptionalBlock = optionalBlockSpans.Any(s =>
                match.Index >= s.Start && match.Index < s.End);

            yield return new TagSpan<ClassificationTag>(
                new TextSnapshotSpan(snapshot, new Span(match.Index, match.Length)),
                new ClassificationTag(isInOptionalBlock ? ParameterOptional : ParameterValid));
        }
    }
}
