using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj;

/// <summary>
/// Насыщение TextBlock-а сегментами шаблона.
/// </summary>
public static class OperjPreviewText
{
    /// <summary>
    /// Карта цветов, связанных с различным типом сегментов в шаблонах.
    /// </summary>
    private static readonly Dictionary<OperjPreviewSegmentKind, string> BrushKeys = new()
    {
        [OperjPreviewSegmentKind.Parameter]         = "OperjPreviewParameterBrush",
        [OperjPreviewSegmentKind.ParameterOptional] = "OperjPreviewOptionalBlockBrush",
        [OperjPreviewSegmentKind.OptionalBlock]     = "OperjPreviewOptionalBlockBrush",
    };

    #region Segments attached property

    /// <summary>
    /// Последовательность <see cref="OperjPreviewSegment"/> -либо сегментов для рендеринга в <see cref="TextBlock"/>.<br/>
    /// При замене налету очищается и перерендерится содержимое контрола. <see cref="Run"/> форматируется по <see cref="OperjPreviewSegment.Kind"/>.
    /// </summary>
    public static readonly DependencyProperty SegmentsProperty =
        DependencyProperty.RegisterAttached(
            "Segments",
            typeof(IEnumerable<OperjPreviewSegment>),
            typeof(OperjPreviewText),
            new PropertyMetadata(null, OnSegmentsChanged));

    /// <summary>
    /// <see cref="SegmentsProperty"/>с сохранением для определенной целевой зависимости.
    /// </summary>
    /// <param name="element">Целевая зависимость.</param>
    /// <param name="value">Последовательность сегментов.</param>
    public static void SetSegments(DependencyObject element, IEnumerable<OperjPreviewSegment> value)
    {
        element.SetValue(SegmentsProperty, value);
    }

    /// <summary>
    /// <see cref="SegmentsProperty"/>с использованием определенной цели зависимости.
    /// </summary>
    /// <param name="element">Целевая зависимость.</param>
    public static IEnumerable<OperjPreviewSegment> GetSegments(DependencyObject element)
    {
        return (IEnumerable<OperjPreviewSegment>)element.GetValue(SegmentsProperty);
    }

    /// <summary>
    /// Обработчик замены значения <see cref="SegmentsProperty"/>: сама генерация.
    /// </summary>
    private static void OnSegmentsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
    {
        if (dependencyObject is not TextBlock textBlock)
            return;

        // Old inlines are always cleared, so setting null empties the block.
        textBlock.Inlines.Clear();
        if (args.NewValue is not IEnumerable<OperjPreviewSegment> segments)
            return;

        foreach (var segment in segments)
        {
            // Продвижки по строке разбиваем на плоские строки
            var lines = segment.Text
                .Replace("\r\n", "\n")
                .Replace('\r', '\n')
                .Split('\n');

            // Line breaks become LineBreak inlines; empty fragments add no Run but still count
            // toward the breaks, so "a\n\nb" renders a blank line.
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    textBlock.Inlines.Add(new LineBreak());
                if (lines[i].Length > 0)
                {
                    textBlock.Inlines.Add(new Run(lines[i])
                    {
                        Foreground = BrushFor(textBlock, segment.Kind)
                    });
                }
            }
        }
    }

    /// <summary>
    /// Кисть из ресурсов текстового блока. Если в теме ключ не задан — Foreground блока.
    /// </summary>
    private static Brush BrushFor(TextBlock textBlock, OperjPreviewSegmentKind kind)
    {
        // Kinds without a key, and keys the theme does not define, fall back to the TextBlock's
        // own foreground.
        if (BrushKeys.TryGetValue(kind, out var key)
            && textBlock.TryFindResource(key) is Brush themeBrush)
        {
            return themeBrush;
        }
        return textBlock.Foreground;
    }
    #endregion
}
