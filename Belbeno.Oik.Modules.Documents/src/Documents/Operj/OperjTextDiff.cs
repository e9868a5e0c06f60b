using System;
using System.Collections.Generic;
using System.Text;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
    /// <summary>
    /// Построение диффа двух текстовых состояний: в состоянии «после» отмечаются
    /// добавленные и изменённые места, текст при этом сохраняется как есть,
    /// вместе с разделителями.
    /// </summary>
    public static class OperjTextDiff
    {
        private sealed class LcsOp
        {
            public bool Same;
            /// <summary>
            /// -1 marks a token removed from "before"; such operations carry no position in
            /// "after".
            /// </summary>
            public int BIndex; // индекс в «after», -1 — операция удаления
        }

        /// <summary>
        /// Строит дифф двух строк текста.
        /// </summary>
        /// <param name="before">Текст с состоянием до.</param>
        /// <param name="after">Текст с состоянием после.</param>
        /// <returns>Фрагменты текста состояния после с отметками изменений</returns>
        public static IReadOnlyList<OperjDiffPiece> Build(string before, string after)
        {
            var beforeTokens = Tokenize(before);
            var afterTokens = Tokenize(after);
            var changedWords = MarkChanged(beforeTokens, afterTokens);
            // Separator flags are derived from words, so a changed space does not break or extend
            // a highlight on its own.
            var changedAfter = AssignSeparatorFlags(afterTokens, changedWords);

            var pieces = new List<OperjDiffPiece>();
            var buffer = new StringBuilder();
            var bufferChanged = false;
            for (var k = 0; k < afterTokens.Count; k++)
            {
                // Consecutive tokens with the same flag are merged; e.g. "a b" with only "b"
                // changed gives pieces "a " unchanged and "b" changed.
                if (buffer.Length > 0 && changedAfter[k] != bufferChanged)
                {
                    pieces.Add(new OperjDiffPiece { Text = buffer.ToString(), IsChanged = bufferChanged });
                    buffer.Clear();
                }
                bufferChanged = changedAfter[k];
                buffer.Append(afterTokens[k]);
            }
            if (buffer.Length > 0)
                pieces.Add(new OperjDiffPiece { Text = buffer.ToString(), IsChanged = bufferChanged });

            return pieces;
        }

        /// <summary>
        /// Признаки изменения для лексем-разделителей берутся по соседним словам,
        /// а не по самим разделителям.
        /// </summary>
        /// <param name="afterTokens">Лексемы, на которые разбили состояние после.</param>
        /// <param name="changedWords">Признаки изменения для <paramref name="afterTokens"/>.</param>
        private static bool[] AssignSeparatorFlags(List<string> afterTokens, bool[] changedWords)
        {
            var flags = new bool[afterTokens.Count];
            var lastWord = (int?)null;
            // Scans backwards so each separator takes the flag of the next word after it.
            for (var k = afterTokens.Count - 1; k >= 0; k--)
            {
                // Only one-character separator tokens count; a run like "  " is treated as a word
                // and keeps its own flag.
                if (IsSeparatorToken(afterTokens[k]))
                {
                    flags[k] = lastWord != null && changedWords[lastWord.Value];
                }
                else
                {
                    flags[k] = changedWords[k];
                    lastWord = k;
                }
            }

            // Separators trailing the last word have no following word, so they take that last
            // word's flag instead.
            if (lastWord != null)
            {
                var lastWordChanged = changedWords[lastWord.Value];
                for (var k = lastWord.Value + 1; k < afterTokens.Count; k++)
                {
                    if (!IsSeparatorToken(afterTokens[k])) break;
                    flags[k] = lastWordChanged;
                }
            }

            return flags;
        }

        /// <summary>
        /// Отмечает лексемы состояния «после», добавленные или изменённые
        /// </summary>
        /// <param name="beforeTokens">Лексемы, на которые разбили состояние до.</param>
        /// <param name="afterTokens">Лексемы, на которые разбили состояние после.</param>
        private static bool[] MarkChanged(List<string> beforeTokens, List<string> afterTokens)
        {
            var changedAfter = new bool[afterTokens.Count];
            foreach (var op in LcsOps(beforeTokens, afterTokens))
            {
                // Only insertions into "after" are marked; deletions leave no visible trace in the
                // result.
                if (op.BIndex >= 0 && !op.Same) changedAfter[op.BIndex] = true;
            }
            return changedAfter;
        }

        private static bool IsSeparatorToken(string token)
            => token.Length == 1 && IsSeparatorChar(token[0]);

        /// <summary>
        /// Непечатные символы-разделители
        /// </summary>
        /// <param name="ch">Проверяемый символ.</param>
        private static bool IsSeparatorChar(char ch)
            => ch is ' ' or '\t' or '\r' or '\n' or '\v' or '\f';

        /// <summary>
        /// Разбиение текста на лексемы: подряд идущие разделители и подряд идущие
        /// прочие символы объединяются в одну лексему.
        /// </summary>
        /// <param name="text">Текст</param>
        private static List<string> Tokenize(string? text)
        {
            var tokens = new List<string>();
            if (string.IsNullOrEmpty(text)) return tokens;

            var buffer = new StringBuilder();
            // The first token's kind is seeded from the first character, so no empty token is
            // emitted at the start.
            var bufferIsSeparator = IsSeparatorChar(text[0]);
            foreach (var ch in text)
            {
                var isSeparator = IsSeparatorChar(ch);
                if (isSeparator != bufferIsSeparator)
                {
                    tokens.Add(buffer.ToString());
                    buffer.Clear();
                    bufferIsSeparator = isSeparator;
                }
                buffer.Append(ch);
            }
            // Flushes the final run; a non-empty text always yields at least one token.
            tokens.Add(buffer.ToString());
            return tokens;
        }

        /// <summary>
        /// Выравнивающая последовательность наибольшей общей подпоследовательности:
        /// перемещения внутри текста не рассматриваются, так что перетасованные
        /// предложения считаются удалёнными и добавленными заново.
        /// </summary>
        /// <param name="a">Лексемы, на которые разбили состояние до.</param>
        /// <param name="b">Лексемы, на которые разбили состояние после.</param>
        private static List<LcsOp> LcsOps(List<string> a, List<string> b)
        {
            var n = a.Count;
            var m = b.Count;
            // The table takes (n+1)*(m+1) ints, so time and memory grow with the product of the
            // two token counts.
            var lcs = new int[n + 1, m + 1];
            // Filled from the end: lcs[i, j] holds the LCS length of the suffixes a[i..] and
            // b[j..].
            for (var i = n - 1; i >= 0; i--)
                for (var j = m - 1; j >= 0; j--)
                    lcs[i, j] = string.Equals(a[i], b[j], StringComparison.Ordinal)
                        ? lcs[i + 1, j + 1] + 1
                        : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);

            var ops = new List<LcsOp>();
            var ia = 0;
            var ib = 0;
            while (ia < n && ib < m)
            {
                if (string.Equals(a[ia], b[ib], StringComparison.Ordinal))
                {
                    ops.Add(new LcsOp { Same = true, BIndex = ib });
                    ia++;
                    ib++;
                }
                else if (lcs[ia + 1, ib] >= lcs[ia, ib + 1])
                {
                    ops.Add(new LcsOp { Same = false, BIndex = -1 });
                    ia++;
                }
                else
                {
                    ops.Add(new LcsOp { Same = false, BIndex = ib });
                    ib++;
                }
            }
            // Leftover tokens of either side become plain deletions or insertions.
            while (ia < n) { ops.Add(new LcsOp { Same = false, BIndex = -1 }); ia++; }
            while (ib < m) { ops.Add(new LcsOp { Same = false, BIndex = ib }); ib++; }
            return ops;
        }
    }

    /// <summary>
    /// Сегмент диффа: фактические символы состояния после вместе с признаком,
    /// изменён ли он по сравнению с состоянием до.
    /// </summary>
    public class OperjDiffPiece
    {
        public string Text { get; set; } = string.Empty;
        public bool IsChanged { get; set; }
    }
}
