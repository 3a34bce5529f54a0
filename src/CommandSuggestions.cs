/*
 * Suggests command names while the user types. Build gathers the candidates: local names, their
 * '-' forms, English names under '_' and '_-', and aliases. It drops repeats case-insensitively
 * and sorts them. Rank keeps candidates whose leading '_'/'-' marks match the typed ones and whose
 * rest contains the typed text. It puts them in groups by where the text matched, orders them by
 * recent use and length, and cuts the list to a limit. The remaining helpers pull a command name
 * out of a macro and decide which keys and spaces count as typing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// One ranked suggestion: Start and Length mark the matched span within Name, and Body is Name
    /// without its leading '_'/'-' marks.
    /// </summary>
    internal sealed class CommandMatch
    {
        internal readonly string Name;
        internal readonly int Start;
        internal readonly int Length;
        internal readonly int Group;
        internal readonly string Body;

        internal CommandMatch(string name, string body, int start, int length, int group)
        {
            Name = name;
            Body = body;
            Start = start;
            Length = length;
            Group = group;
        }

        /// <summary>
        /// True for an exact match (group 0) or a prefix match (group 1).
        /// </summary>
        internal bool Leads
        {
            get { return Group <= 1; }
        }
    }

    internal static class CommandSuggestions
    {
        internal static string[] Build(IEnumerable<string> local, IEnumerable<string> english,
            IEnumerable<string> aliases)
        {
            // A case-insensitive set, so when two names differ only in case, the first one added
            // is kept.
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in local ?? new string[0])
            {
                if (string.IsNullOrWhiteSpace(name)) continue;
                names.Add(name);
                names.Add("-" + name);
            }
            foreach (var name in english ?? new string[0])
            {
                if (string.IsNullOrWhiteSpace(name)) continue;
                names.Add("_" + name);
                names.Add("_-" + name);
            }
            foreach (var alias in aliases ?? new string[0])
            {
                if (!string.IsNullOrWhiteSpace(alias)) names.Add(alias);
            }
            return names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// Reads the leading marks: bit 1 means '_' and bit 2 means '-', and length counts them.
        /// Both "_-Move" and "-_Move" give kind 3 and length 2.
        /// </summary>
        static int Kind(string text, out int length)
        {
            int kind = 0;
            length = 0;
            while (length < text.Length && (text[length] == '_' || text[length] == '-'))
            {
                kind |= text[length] == '_' ? 1 : 2;
                ++length;
            }
            return kind;
        }

        /// <summary>
        /// A word starts at index 0, after a character that is not a letter or digit, at a change
        /// from lower to upper case, or where digits begin. In "PointCloud", index 5 ('C' after
        /// 't') is a word start.
        /// </summary>
        static bool WordStart(string body, int at)
        {
            if (at == 0) return true;
            char before = body[at - 1];
            if (!char.IsLetterOrDigit(before)) return true;
            if (char.IsUpper(body[at]) && !char.IsUpper(before)) return true;
            return char.IsDigit(body[at]) && !char.IsDigit(before);
        }

        internal static List<CommandMatch> Rank(IEnumerable<string> names, string typed,
            IList<string> recent, int limit)
        {
            var result = new List<CommandMatch>();
            if (names == null || string.IsNullOrEmpty(typed) || limit <= 0)
                return result;

            int sign;
            int kind = Kind(typed, out sign);
            string body = typed.Substring(sign);
            // Text with a space, quote or tab is not a command name, so nothing is suggested.
            if (body.Length == 0 || body.IndexOfAny(new[] { ' ', '"', '\t' }) >= 0)
                return result;

            foreach (var name in names)
            {
                if (string.IsNullOrEmpty(name)) continue;
                int candidateSign;
                int candidateKind = Kind(name, out candidateSign);
                // Marks must match exactly: typed "_Move" only matches names of kind 1, never
                // "Move" or "_-Move".
                if (candidateKind != kind) continue;

                string candidate = name.Substring(candidateSign);
                int at = candidate.IndexOf(body, StringComparison.OrdinalIgnoreCase);
                if (at < 0) continue;

                int group;
                if (at == 0)
                    group = candidate.Length == body.Length ? 0 : 1;
                else if (body.Length < 2) continue;
                else
                {
                    group = 3;
                    // Walks over each occurrence of the body and takes the first that begins a
                    // word (group 2). If none does, the match stays at the first occurrence in
                    // group 3. "cloud" in "PointCloud" is found at 5, a word start, so it is group
                    // 2.
                    for (int i = at; i >= 0; i = i + 1 < candidate.Length
                        ? candidate.IndexOf(body, i + 1, StringComparison.OrdinalIgnoreCase) : -1)
                    {
                        if (!WordStart(candidate, i)) continue;
                        group = 2;
                        at = i;
                        break;
                    }
                }
                // Start adds back the length of the marks, so it indexes into the full name.
                result.Add(new CommandMatch(name, candidate, candidateSign + at, body.Length, group));
            }

            // Within a group, the most recently used command wins.
            var order = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            // Recency is keyed by Body, so "Move" and "-Move" share one rank; when a name repeats,
            // its lowest index is kept.
            if (recent != null)
            {
                for (int i = 0; i < recent.Count; i++)
                {
                    if (!string.IsNullOrEmpty(recent[i]) && !order.ContainsKey(recent[i]))
                        order[recent[i]] = i;
                }
            }
            result.Sort((a, b) =>
            {
                if (a.Group != b.Group) return a.Group.CompareTo(b.Group);
                int ia, ib;
                if (!order.TryGetValue(a.Body, out ia)) ia = int.MaxValue;
                if (!order.TryGetValue(b.Body, out ib)) ib = int.MaxValue;
                if (ia != ib) return ia.CompareTo(ib);
                // Ties go to the shorter body, then case-insensitive name order, then ordinal
                // order, so the sort result never depends on input order.
                if (a.Body.Length != b.Body.Length) return a.Body.Length.CompareTo(b.Body.Length);
                int ignoringCase = StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name);
                return ignoringCase != 0 ? ignoringCase : StringComparer.Ordinal.Compare(a.Name, b.Name);
            });
            // The limit is applied only after sorting, so the best matches survive.
            if (result.Count > limit) result.RemoveRange(limit, result.Count - limit);
            return result;
        }

        internal static string MacroName(string macro)
        {
            if (string.IsNullOrEmpty(macro)) return "";
            // "! _-Move x" gives "Move": leading blanks, '!', quote and mark characters go, then
            // only the first word is kept.
            string text = macro.TrimStart(' ', '\t', '!', '\'', '_', '-');
            int space = text.IndexOfAny(new[] { ' ', '\t', '\r', '\n' });
            return space < 0 ? text : text.Substring(0, space);
        }

        internal static bool SpaceSubmits(string text)
        {
            // An odd number of quotes means the caret is inside a quoted string, where a space is
            // literal; null counts as submitting.
            return text == null || text.Count(c => c == '"') % 2 == 0;
        }

        /// <summary>
        /// Digits, letters, numpad keys up to Divide except Separator, and the OEM punctuation keys
        /// count as typing; all other keys do not.
        /// </summary>
        internal static bool Typable(int key)
        {
            return (key >= (int)Keys.D0 && key <= (int)Keys.D9) ||
                   (key >= (int)Keys.A && key <= (int)Keys.Z) ||
                   (key >= (int)Keys.NumPad0 && key <= (int)Keys.Divide && key != (int)Keys.Separator) ||
                   (key >= (int)Keys.Oem1 && key <= (int)Keys.Oem3) ||
                   (key >= (int)Keys.Oem4 && key <= (int)Keys.Oem8) ||
                   key == (int)Keys.Oem102;
        }
    }
}
