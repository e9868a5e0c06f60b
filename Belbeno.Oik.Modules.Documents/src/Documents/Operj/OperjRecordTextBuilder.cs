/*
 * Builds the text of an ОП ДС record from a template and parameter values in two forms: one final
 * string, and a list of preview segments for display. Both paths first pass the template through
 * OperjTemplateParser.ReplaceDescriptionsWithCodes with allParameters, then work on "{Code}"
 * placeholders. `parameters` supplies the values; `allParameters` serves only the description/code
 * conversions. GetDisplayValue formats every substituted value the same way for both outputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Util;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Формирование текста записи ОП ДС по шаблону и значениям параметров.
    /// </summary>
    public static class OperjRecordTextBuilder
    {
        /// <summary>
        /// Итоговый текст записи: необязательные блоки с незаполненными параметрами удаляются,
        /// заполненные параметры заменяются своими значениями.
        /// </summary>
        public static string BuildFinalText(string templateText,
                                            IReadOnlyCollection<OperjParameter> parameters,
                                            IReadOnlyCollection<OperjParameter> allParameters)
        {
            // A null or empty template returns string.Empty before either parameter collection is
            // read.
            if (string.IsNullOrEmpty(templateText))
                return string.Empty;

            var text = OperjTemplateParser.ReplaceDescriptionsWithCodes(templateText, allParameters.ToList());
            // A parameter counts as unfilled when its Value is null or empty.
            var unfilledCodes = parameters.Where(p => string.IsNullOrEmpty(p.Value))
                                          .Select(p => p.Code)
                                          .ToList();
            // Optional blocks must be removed before substitution: after it, filled placeholders
            // are gone, and only the unfilled codes still mark the blocks to drop.
            text = OperjTemplateParser.RemoveOptionalBlocksWithUnfilledParameters(text, unfilledCodes);
            foreach (var parameter in parameters)
            {
                // Empty values are skipped, so their "{Code}" stays in the text. The match ignores
                // case, so "{date}" is replaced for Code "Date".
                if (!string.IsNullOrEmpty(parameter.Value))
                    text = text.Replace("{" + parameter.Code + "}", GetDisplayValue(parameter), StringComparison.OrdinalIgnoreCase);
            }
            // Brackets are stripped only after substitution, so the contents of kept optional
            // blocks stay in the text.
            text = OperjTemplateParser.RemoveOptionalBlockBrackets(text);
            return OperjTemplateParser.ReplaceCodesWithDescriptions(text, allParameters.ToList());
        }

        /// <summary>
        /// Сегменты предпросмотра: обычный текст, параметры и необязательные блоки.
        /// </summary>
        public static List<OperjPreviewSegment> BuildPreviewSegments(string templateText,
                                                                     IReadOnlyCollection<OperjParameter> parameters,
                                                                     IReadOnlyCollection<OperjParameter> allParameters)
        {
            // A null or empty template yields an empty list, not null.
            var segments = new List<OperjPreviewSegment>();
            if (string.IsNullOrEmpty(templateText))
                return segments;

            var codedText = OperjTemplateParser.ReplaceDescriptionsWithCodes(templateText, allParameters.ToList());
            foreach (var fragment in OperjTemplateParser.SplitIntoOptionalAndRegularParts(codedText))
            {
                // An optional block becomes one segment with its filled values substituted; its
                // placeholders are not split into separate segments.
                if (OperjTemplateParser.IsOptionalBlockFragment(fragment))
                {
                    segments.Add(new OperjPreviewSegment
                    {
                        Text = SubstituteValues(fragment, parameters, allParameters),
                        Kind = OperjPreviewSegmentKind.OptionalBlock
                    });
                    continue;
                }

                foreach (var part in OperjTemplateParser.SplitIntoTextAndPlaceholders(fragment))
                {
                    if (!part.IsPlaceholder)
                    {
                        segments.Add(new OperjPreviewSegment { Text = part.Text });
                        continue;
                    }

                    // Drops the outer braces and trims, so "{ Date }" gives the code "Date".
                    var code = part.Text.Substring(1, part.Text.Length - 2).Trim();
                    // Code matching here ignores case, as the Replace calls in the final text do.
                    var parameter = parameters.FirstOrDefault(p => string.Equals(p.Code, code, StringComparison.OrdinalIgnoreCase));
                    // A code matching no parameter is shown as the raw placeholder text, with Kind
                    // left at its default.
                    if (parameter == null)
                    {
                        segments.Add(new OperjPreviewSegment { Text = part.Text });
                        continue;
                    }

                    // An empty value shows as "{Description}"; a filled one shows its display
                    // value. Kind follows IsOptional either way.
                    segments.Add(new OperjPreviewSegment
                    {
                        Text = string.IsNullOrEmpty(parameter.Value)
                            ? "{" + parameter.Description + "}"
                            : GetDisplayValue(parameter),
                        Kind = parameter.IsOptional
                            ? OperjPreviewSegmentKind.ParameterOptional
                            : OperjPreviewSegmentKind.Parameter
                    });
                }
            }
            return segments;
        }

        /// <summary>
        /// Обязательные параметры без значения.
        /// </summary>
        public static List<OperjParameter> GetUnfilledRequiredParameters(IReadOnlyCollection<OperjParameter> parameters)
        {
            // Returns a new list, which is empty when every required parameter has a non-empty
            // Value.
            return parameters.Where(p => !p.IsOptional && string.IsNullOrEmpty(p.Value)).ToList();
        }

        /// <summary>
        /// Удаляет из текста все метки параметров — как по описанию, так и по коду.
        /// </summary>
        public static string RemoveUnfilledPlaceholders(string text, IReadOnlyCollection<OperjParameter> parameters)
        {
            // Null or empty text, or a null collection, returns the text unchanged.
            if (string.IsNullOrEmpty(text) || parameters == null)
                return text;

            foreach (var parameter in parameters)
            {
                // Both the description form and the code form are removed. Unlike the
                // substitutions above, these Replace calls are case-sensitive.
                text = text.Replace("{" + parameter.Description + "}", string.Empty);
                text = text.Replace("{" + parameter.Code + "}", string.Empty);
            }
            return text;
        }

        /// <summary>
        /// Отображаемое значение параметра с учётом его типа.
        /// </summary>
        public static string GetDisplayValue(OperjParameter param)
        {
            if (param.IsEnum)
            {
                // Looks up the EnumValues entry whose Code equals Value exactly (case-sensitive).
                // If there is no match, the raw value is returned.
                return param.EnumValues.FirstOrDefault(e => e.Code == param.Value)?.Label ?? param.Value;
            }
            if (param.IsDateTime)
            {
                // A parsed value is formatted as day.month.four-digit year, then hours:minutes,
                // with the invariant culture. A value that fails to parse is returned as is.
                return OperjParameterValue.ParseDateTime(param.Value)?.ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)
                       ?? param.Value;
            }
            if (param.IsBoolean)
            {
                // Only "true" in any letter case gives "Да"; anything else, including an empty
                // value, gives "Нет".
                return string.Equals(param.Value, bool.TrueString, StringComparison.OrdinalIgnoreCase) ? "Да" : "Нет";
            }
            return param.Value;
        }

        /// <summary>
        /// Performs the substitution and code-to-description steps of BuildFinalText, without
        /// removing blocks or brackets. A preview optional block therefore keeps its brackets, and
        /// its unfilled placeholders are passed to ReplaceCodesWithDescriptions.
        /// </summary>
        private static string SubstituteValues(string text,
                                               IReadOnlyCollection<OperjParameter> parameters,
                                               IReadOnlyCollection<OperjParameter> allParameters)
        {
            foreach (var parameter in parameters)
            {
                if (!string.IsNullOrEmpty(parameter.Value))
                    text = text.Replace("{" + parameter.Code + "}", GetDisplayValue(parameter), StringComparison.OrdinalIgnoreCase);
            }
            return OperjTemplateParser.ReplaceCodesWithDescriptions(text, allParameters.ToList());
        }
    }

    /// <summary>
    /// Сегмент предпросмотра текста записи.
    /// </summary>
    public class OperjPreviewSegment
    {
        /// <summary>
        /// Plain text and unknown placeholders never set this property, so they keep the enum's
        /// default value.
        /// </summary>
        public OperjPreviewSegmentKind Kind { get; set; }
        public string Text { get; set; } = string.Empty;
    }
}
