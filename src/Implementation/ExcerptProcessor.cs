/*
 * Turns the fulltext array of a search hit into a list of excerpt strings. When highlighting is
 * on, it keeps only the excerpts that carry the start token and cuts each one to a window around
 * the first highlight. TruncateAroundHighlight picks that window. It calls AdjustBoundaryOutOfTag
 * both before and after snapping to spaces, so neither edge lands inside an HTML tag. In that
 * method rangeStart holds the start index of the kept range and rangeEnd holds its end index.
 */
using Dalnonix.Graph.Cms.Query.Implementation.Request.Criteria;

namespace Dalnonix.Graph.Cms.Query.Implementation
{
    /// <summary>
    /// Processes raw fulltext excerpts from Graph responses: filters, truncates, and shapes them for the caller.
    /// </summary>
    internal static class ExcerptProcessor
    {
        /// <summary>
        /// Returns null rather than an empty list when no non-empty string survives, whether from
        /// the raw array or after the start-token filter; non-string array items are skipped.
        /// Truncation runs only when highlighting is enabled and Excerpt.Size is above zero.
        /// </summary>
        internal static List<string>? ExtractExcerpts(System.Text.Json.JsonElement fulltextElement, ExcerptContext context)
        {
            List<string>? excerpts = new();

            foreach (var element in fulltextElement.EnumerateArray())
            {
                if (element.ValueKind == System.Text.Json.JsonValueKind.String)
                {
                    var text = element.GetString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        excerpts.Add(text);
                    }
                }
            }

            if (excerpts.Count == 0)
            {
                return null;
            }

            // Post-process excerpts: filter and truncate.
            var highlight = context.Highlight;
            if (highlight?.Enabled == true)
            {
                var startToken = context.Highlight.StartToken;
                // The match is ordinal, so a token that differs only in case does not count as a
                // highlight.
                excerpts = excerpts.Where(x => x.Contains(startToken, StringComparison.Ordinal)).ToList();
                if (excerpts.Count == 0)
                {
                    return null;
                }

                var endToken = context.Highlight.EndToken;
                var maxSize = context.Excerpt.Size;

                if (maxSize > 0)
                {
                    for (var i = 0; i < excerpts.Count; i++)
                    {
                        excerpts[i] = TruncateAroundHighlight(excerpts[i], startToken, endToken, maxSize);
                    }
                }
            }

            return excerpts;
        }

        internal static string TruncateAroundHighlight(
            string text,
            string startToken,
            string endToken,
            int maxLength)
        {
            // The size budget counts only visible text, so both token lengths are added on top;
            // with '<em>', '</em>' and maxLength 20 the budget is 29 characters.
            var tokenOverhead = startToken.Length + endToken.Length;
            var budget = maxLength + tokenOverhead;

            if (text.Length <= budget)
            {
                return text;
            }

            var startTokenIndex = text.IndexOf(startToken, StringComparison.Ordinal);

            if (startTokenIndex < 0)
            {
                // No highlight found - plain truncation
                return text.Length <= maxLength
                    ? text
                    : text[..maxLength] + "…";
            }

            // Initial range centred on the highlight start token.
            var desiredContent = budget / 2;
            // Places the start token about half a budget in from the left: with budget 29 and the
            // token at index 50, the range runs from 36 to 65.
            var rangeStart = Math.Max(0, startTokenIndex - desiredContent);
            var rangeEnd = Math.Min(text.Length, rangeStart + budget);

            // When the range hits the end of the text it is shorter than the budget, so the start
            // moves left: a token at 90 in a 100-character text gives 76..100, which widens to
            // 71..100.
            if (rangeEnd - rangeStart < budget && rangeStart > 0)
            {
                rangeStart = Math.Max(0, rangeEnd - budget);
            }

            // Make sure the end token is fully inside the range.
            var endTokenIndex = text.IndexOf(endToken, startTokenIndex + startToken.Length, StringComparison.Ordinal);
            var highlightEnd = endTokenIndex >= 0
                ? endTokenIndex + endToken.Length
                : startTokenIndex + startToken.Length;

            if (endTokenIndex >= 0)
            {
                // This only ever widens the end, so a long highlight is kept whole even when that
                // exceeds the budget.
                rangeEnd = Math.Max(rangeEnd, Math.Min(text.Length, highlightEnd));
            }

            // Never cut into the middle of an HTML tag.
            rangeStart = AdjustBoundaryOutOfTag(text, rangeStart, true);
            rangeEnd = AdjustBoundaryOutOfTag(text, rangeEnd, false);

            // Snap left edge: extend to word start.
            if (rangeStart > 0)
            {
                // Moving the start forward to just after a space drops a partial first word, but
                // only when that space lies before the start token.
                var wordStart = text.IndexOf(' ', rangeStart);

                // If the nearest word boundary is before the highlight start token,
                // use it directly instead of searching backwards (which could find an
                // unrelated space far to the left).
                if (wordStart >= 0 && wordStart < startTokenIndex)
                {
                    rangeStart = wordStart + 1;
                }
                else
                {
                    var lastWordStart = text.LastIndexOf(' ', rangeStart);
                    if (lastWordStart >= 0)
                    {
                        rangeStart = lastWordStart + 1;
                    }
                }
            }

            // Snap right edge: extend to word end (must not cut highlight end token).
            if (rangeEnd < text.Length)
            {
                // Searches backward within the kept range only, starting from its last character;
                // the end moves to that space only when the space lies at or past the end of the
                // highlight, so the highlight is never cut.
                var wordEnd = text.LastIndexOf(' ', rangeEnd - 1, rangeEnd - rangeStart);
                if (wordEnd >= highlightEnd)
                {
                    rangeEnd = wordEnd;
                }
            }

            // Re-adjust boundaries so word snapping doesn't re-cut an HTML tag.
            rangeStart = AdjustBoundaryOutOfTag(text, rangeStart, true);
            rangeEnd = AdjustBoundaryOutOfTag(text, rangeEnd, false);

            var excerpt = text[rangeStart..rangeEnd];

            // An ellipsis is added only on a side where characters were dropped.
            if (rangeStart > 0)
            {
                excerpt = "…" + excerpt;
            }

            if (rangeEnd < text.Length)
            {
                excerpt += "…";
            }

            return excerpt;
        }

        /// <summary>
        /// Adjusts a character boundary so it is not inside an HTML tag.
        /// Only applies when the position falls strictly between the matching
        /// angle brackets of a tag; returns the position unchanged otherwise.
        /// </summary>
        internal static int AdjustBoundaryOutOfTag(string text, int position, bool searchBackward)
        {
            // Walks left from the character before position: reaching '>' first means position is
            // outside a tag, and reaching '<' first means it is inside one. With 'ab<em>cd' and
            // position 4 the walk finds '<' at 2, so a backward adjustment returns 2 and a forward
            // one returns 6, just past '>'. An unclosed tag leaves a forward boundary where it
            // was.
            for (var i = position - 1; i >= 0; i--)
            {
                if (text[i] == '>')
                {
                    break;
                }

                if (text[i] == '<')
                {
                    if (searchBackward)
                    {
                        return i;
                    }

                    var closingBracket = text.IndexOf('>', position);
                    return closingBracket < 0 ? position : closingBracket + 1;
                }
            }

            return position;
        }
    }
}
