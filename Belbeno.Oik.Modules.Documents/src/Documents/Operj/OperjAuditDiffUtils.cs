/*
 * Turns a flat list of diff pieces into display lines for the audit history window. Build
 * normalizes line endings and splits each piece on newlines. Each newline starts a new
 * OperjAuditDiffLine, while text without one carries on the current line. AddPart trims whitespace
 * off changed text so only the core is marked changed, and the edges become unchanged pieces.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AppBaseNs.DataServices;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj;

/// <summary>
/// Линия текста в окне истории аудита.
/// </summary>
public class OperjAuditDiffLine
{
    /// <summary>
    /// Fragments of one line in display order; a line may stay empty and still count as a blank
    /// line.
    /// </summary>
    public ObservableCollection<OperjAuditDiffPiece> Pieces { get; } = new();
}

/// <summary>
/// Разбивка частей diff по строкам истории.
/// </summary>
public static class OperjAuditDiffLines
{
    /// <summary>
    /// Группирует diff-части по строкам, корректируя пробелы на краях диффов для корректного отображения в WPF.
    /// </summary>
    /// <param name="pieces">Итоговый результат diff-части.</param>
    /// <returns>Массив строк окна истории.</returns>
    public static IReadOnlyList<OperjAuditDiffLine> Build(IReadOnlyList<OperjDiffPiece> pieces)
    {
        var lines = new List<OperjAuditDiffLine>();
        // Null or empty input gives an empty list, not one blank line.
        if (pieces is null || pieces.Count == 0)
            return lines;

        // The first line exists before the loop, so text before any newline has a line to join,
        // and pieces without newlines merge onto it.
        OperjAuditDiffLine line = new();
        lines.Add(line);

        foreach (var piece in pieces)
        {
            var normalized = Normalize(piece.Text);
            if (normalized.Length == 0)
                continue;

            // A piece "x\ny" gives parts ["x","y"]: "x" ends the current line and "y" opens a new
            // one; a trailing "\n" gives a final empty part that still opens a new line.
            var parts = normalized.Split('\n');
            for (var i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                {
                    line = new OperjAuditDiffLine();
                    lines.Add(line);
                }

                AddPart(line, parts[i], piece.IsChanged);
            }
        }

        return lines;
    }

    private static string Normalize(string text)
    {
        // CRLF is replaced first so it becomes one newline, not two; null counts as empty.
        return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
    }

    private static void AddPart(OperjAuditDiffLine line, string text, bool isChanged)
    {
        if (text.Length == 0)
            return;

        if (!isChanged)
        {
            line.Pieces.Add(new OperjAuditDiffPiece { Text = text });
            return;
        }

        // Example: changed "  ab " gives left=2, right=4, so "  " unchanged, "ab" changed, " "
        // unchanged. Whitespace-only text leaves right equal to left and is added once, unchanged.
        var left = 0;
        while (left < text.Length && char.IsWhiteSpace(text[left]))
            left++;

        var right = text.Length;
        while (right > left && char.IsWhiteSpace(text[right - 1]))
            right--;

        if (left > 0)
            line.Pieces.Add(new OperjAuditDiffPiece { Text = text[..left] });
        if (right > left)
            line.Pieces.Add(new OperjAuditDiffPiece { Text = text[left..right], IsChanged = true });
        if (right < text.Length)
            line.Pieces.Add(new OperjAuditDiffPiece { Text = text[right..] });
    }
}
