/*
 * Splits a prompt shaped like "question (option option ...)" into its parts: Parse returns the
 * options, Question returns the text before them, and Keystrokes strips an "=value" from a single
 * option.
 */
using System;
using System.Collections.Generic;

namespace Jalvolix
{
    // Reads the options out of a command prompt.
    internal static class CommandOptions
    {
        /// <summary>
        /// Parentheses are separators because everything between the first '(' and the last ')' is
        /// split, so brackets nested inside it break up words too.
        /// </summary>
        static readonly char[] Separators = { ' ', '\t', '\r', '\n', '(', ')', ',' };

        internal static string[] Parse(string prompt)
        {
            if (string.IsNullOrEmpty(prompt)) return new string[0];
            int a = prompt.IndexOf('(');
            int b = prompt.LastIndexOf(')');
            // With no '(', or with the last ')' before the first '(', there are no options.
            if (a < 0 || b <= a) return new string[0];

            var list = new List<string>();
            foreach (var part in prompt.Substring(a + 1, b - a - 1)
                .Split(Separators, StringSplitOptions.RemoveEmptyEntries))
            {
                var option = part.Trim();
                // A lone "/" or "|" between options is a divider, not an option.
                if (option.Length == 0 || option == "/" || option == "|")
                    continue;
                // Duplicates are compared case-sensitively; the first one keeps its place.
                if (!list.Contains(option))
                    list.Add(option);
            }
            return list.ToArray();
        }

        // The prompt without its options, which is what prefixes them.
        internal static string Question(string prompt)
        {
            if (string.IsNullOrEmpty(prompt)) return "Command";
            int a = prompt.IndexOf('(');
            string question = (a >= 0 ? prompt.Substring(0, a) : prompt).Trim();
            if (question.Length == 0) return "Command";
            // "Select objects (All)" gives "Select objects:"; a missing or empty question falls
            // back to "Command:".
            return question.EndsWith(":") ? question : question + ":";
        }

        // An option without its value: "Deviation=Distance" is "Deviation".
        internal static string Keystrokes(string option)
        {
            if (string.IsNullOrEmpty(option)) return "";
            int a = option.IndexOf('=');
            // a > 0, so an option that starts with '=' comes back unchanged.
            return a > 0 ? option.Substring(0, a) : option;
        }
    }
}
