/*
 * Converts template text between parameter codes and display descriptions and trims it for output.
 * Placeholders are brace-enclosed names, and optional blocks are square-bracketed spans with no
 * nested brackets. Three generated regexes find strict parameter codes, any placeholder and
 * optional blocks. The code and description swaps share one private replacement routine, and all
 * name comparisons ignore case. Unfilled optional blocks must be removed before brackets are
 * stripped, because once the brackets are gone the blocks can no longer be found.
 */
using System.Text.RegularExpressions;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Util;

public static partial class OperjTemplateParser
{
    /// <summary>
    /// Codes are limited to Latin letters, digits, underscore and hyphen, so a brace holding spaces
    /// or Cyrillic text is not taken as a code.
    /// </summary>
    [GeneratedRegex(@"\{(?<paramCode>[a-zA-Z0-9_-]+)\}", RegexOptions.Compiled)]
    private static partial Regex ParameterRegex();

    /// <summary>
    /// Matches any brace content that has no braces or newlines, so it covers both codes and
    /// readable descriptions.
    /// </summary>
    [GeneratedRegex(@"\{(?<placeholder>[^{}\n]+)\}", RegexOptions.Compiled)]
    private static partial Regex PlaceholderRegex();

    /// <summary>
    /// Only innermost bracket pairs match; in "[a [b] c]" only "[b]" is an optional block.
    /// </summary>
    [GeneratedRegex(@"\[(?<optionalBlock>[^\[\]]*)\]", RegexOptions.Compiled)]
    private static partial Regex OptionalBlockRegex();

    /// <summary>
    /// The result is a case-insensitive set, so "{Date} {date}" yields one entry, and blank text
    /// yields an empty set.
    /// </summary>
    public static HashSet<string> ExtractAllParametersCodes(string templateText)
    {
        var codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrWhiteSpace(templateText))
        {
            return codes;
        }

        var matches = ParameterRegex().Matches(templateText);
        foreach (Match match in matches)
        {
            var code = match.Groups["paramCode"].Value;
            if (!string.IsNullOrEmpty(code))
            {
                codes.Add(code);
            }
        }

        return codes;
    }

    /// <summary>
    /// Each placeholder is looked up by description first, then by code. Unmatched placeholders are
    /// skipped, and each parameter appears once, in the order of its first occurrence.
    /// </summary>
    public static List<OperjParameter> ResolveParameters(
        string displayText,
        IReadOnlyCollection<OperjParameter> parameters)
    {
        var matchedParams = new List<OperjParameter>();
        if (string.IsNullOrWhiteSpace(displayText) || parameters is null || parameters.Count == 0)
        {
            return matchedParams;
        }

        var usedParameterIds = new HashSet<Guid>();
        var placeholderMatches = PlaceholderRegex().Matches(displayText);

        foreach (Match match in placeholderMatches)
        {
            var placeholder = match.Groups["placeholder"].Value.Trim();
            if (placeholder.Length == 0)
            {
                continue;
            }

            var matchedParam = parameters.FirstOrDefault(p => string.Equals(p.Description, placeholder, StringComparison.OrdinalIgnoreCase))
                ?? parameters.FirstOrDefault(p => string.Equals(p.Code, placeholder, StringComparison.OrdinalIgnoreCase));

            // HashSet.Add returns false for an Id already seen, which drops repeated uses of the
            // same parameter.
            if (matchedParam != null && usedParameterIds.Add(matchedParam.Id))
            {
                matchedParams.Add(matchedParam);
            }
        }

        return matchedParams;
    }

    /// <summary>
    /// Turns {code} into {description}; for a code "dt" described as "Date", "{dt}" becomes
    /// "{Date}". A placeholder that already equals a description is found by the fallback and stays
    /// unchanged.
    /// </summary>
    public static string ReplaceCodesWithDescriptions(string templateText, List<OperjParameter> parameters)
    {
        if (string.IsNullOrEmpty(templateText) || parameters is null || parameters.Count == 0)
        {
            return templateText;
        }

        return ReplacePlaceholders(
            templateText,
            parameters,
            (param, placeholder) => string.Equals(param.Code, placeholder, StringComparison.OrdinalIgnoreCase),
            param => param.Description,
            (param, placeholder) => string.Equals(param.Description, placeholder, StringComparison.OrdinalIgnoreCase),
            param => param.Description);
    }

    /// <summary>
    /// Does the reverse of the code-to-description swap, so "{Date}" becomes "{dt}". Whitespace
    /// inside the braces is trimmed before comparing.
    /// </summary>
    public static string ReplaceDescriptionsWithCodes(string displayText, List<OperjParameter> parameters)
    {
        if (string.IsNullOrEmpty(displayText) || parameters is null || parameters.Count == 0)
        {
            return displayText;
        }

        return ReplacePlaceholders(
            displayText,
            parameters,
            (param, placeholder) => string.Equals(param.Description, placeholder, StringComparison.OrdinalIgnoreCase),
            param => param.Code,
            (param, placeholder) => string.Equals(param.Code, placeholder, StringComparison.OrdinalIgnoreCase),
            param => param.Code);
    }

    /// <summary>
    /// Each optional block is checked separately through code extraction, and the case-insensitive
    /// set makes the code lookup ignore case.
    /// </summary>
    public static bool IsParameterInOptionalBlock(string templateText, string code)
    {
        if (string.IsNullOrEmpty(templateText) || string.IsNullOrEmpty(code))
        {
            return false;
        }

        var optionalMatches = OptionalBlockRegex().Matches(templateText);
        return optionalMatches.Cast<Match>()
            .Select(m => m.Value)
            .Any(block => ExtractAllParametersCodes(block).Contains(code));
    }

    /// <summary>
    /// A block is dropped whole, brackets included, if any one of its codes is unfilled. With
    /// "phone" unfilled, "Call [tel. {phone}]" becomes "Call ", and blocks whose codes are all
    /// filled stay as they are.
    /// </summary>
    public static string RemoveOptionalBlocksWithUnfilledParameters(
        string templateText,
        IReadOnlyCollection<string> unfilledCodes)
    {
        if (string.IsNullOrEmpty(templateText) || unfilledCodes is null || unfilledCodes.Count == 0)
        {
            return templateText;
        }

        return OptionalBlockRegex().Replace(templateText, match =>
        {
            var blockCodes = ExtractAllParametersCodes(match.Value);
            return blockCodes.Any(code => unfilledCodes.Contains(code, StringComparer.OrdinalIgnoreCase))
                ? string.Empty
                : match.Value;
        });
    }

    /// <summary>
    /// Keeps the content of each optional block and drops only its brackets.
    /// </summary>
    public static string RemoveOptionalBlockBrackets(string templateText)
    {
        if (string.IsNullOrEmpty(templateText))
        {
            return templateText;
        }

        return OptionalBlockRegex().Replace(templateText, match => match.Groups["optionalBlock"].Value);
    }

    /// <summary>
    /// Removes every brace-enclosed placeholder, filled or not, and leaves the surrounding text and
    /// spaces as they are.
    /// </summary>
    public static string RemoveAllPlaceholders(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        return PlaceholderRegex().Replace(text, string.Empty);
    }

    /// <summary>
    /// The capturing group makes Regex.Split keep bracketed blocks as separate items, and empty
    /// pieces between adjacent matches are removed; "a[b]c" gives "a", "[b]", "c".
    /// </summary>
    public static IReadOnlyList<string> SplitIntoOptionalAndRegularParts(string templateText)
    {
        if (string.IsNullOrEmpty(templateText))
        {
            return Array.Empty<string>();
        }

        return Regex.Split(templateText, @"(\[[^\[\]]*\])")
            .Where(p => !string.IsNullOrEmpty(p))
            .ToList();
    }

    /// <summary>
    /// Walks the matches in order, emitting the gap before each placeholder as plain text and then
    /// the placeholder with its braces, and finally any text after the last match; "x{a}y" gives
    /// "x", "{a}", "y".
    /// </summary>
    public static IReadOnlyList<TemplateTextPart> SplitIntoTextAndPlaceholders(string text)
    {
        var parts = new List<TemplateTextPart>();
        if (string.IsNullOrEmpty(text))
        {
            return parts;
        }

        var currentIndex = 0;
        foreach (Match match in PlaceholderRegex().Matches(text))
        {
            if (match.Index > currentIndex)
            {
                parts.Add(new TemplateTextPart(text[currentIndex..match.Index], false));
            }

            parts.Add(new TemplateTextPart(match.Value, true));
            currentIndex = match.Index + match.Length;
        }

        if (currentIndex < text.Length)
        {
            parts.Add(new TemplateTextPart(text[currentIndex..], false));
        }

        return parts;
    }

    /// <summary>
    /// Only the first and last characters are checked, so any string shaped like "[x]" counts,
    /// whatever lies between them.
    /// </summary>
    public static bool IsOptionalBlockFragment(string part) =>
        part.Length >= 2 && part[0] == '[' && part[^1] == ']';

    /// <summary>
    /// The fallback pair handles placeholders that are already in the target form. A placeholder is
    /// returned untouched when it is blank, when no parameter matches, or when the replacement
    /// equals it ignoring case, so the original spacing and casing inside the braces survive.
    /// </summary>
    private static string ReplacePlaceholders(
        string text,
        List<OperjParameter> parameters,
        Func<OperjParameter, string, bool> primaryMatch,
        Func<OperjParameter, string> getReplacement,
        Func<OperjParameter, string, bool> fallbackMatch,
        Func<OperjParameter, string> fallbackGetReplacement)
    {
        return PlaceholderRegex().Replace(text, match =>
        {
            var placeholder = match.Groups["placeholder"].Value.Trim();
            if (placeholder.Length == 0)
            {
                return match.Value;
            }

            var matchedParam = parameters.FirstOrDefault(p => primaryMatch(p, placeholder));
            var isFallback = false;
            if (matchedParam is null)
            {
                matchedParam = parameters.FirstOrDefault(p => fallbackMatch(p, placeholder));
                isFallback = matchedParam is not null;
            }

            if (matchedParam is null)
            {
                return match.Value;
            }

            var replacement = isFallback ? fallbackGetReplacement(matchedParam) : getReplacement(matchedParam);
            return !string.Equals(replacement, placeholder, StringComparison.OrdinalIgnoreCase)
                ? "{" + replacement + "}"
                : match.Value;
        });
    }

    /// <summary>
    /// IsPlaceholder parts keep their braces in Text.
    /// </summary>
    public readonly record struct TemplateTextPart(string Text, bool IsPlaceholder);
}
