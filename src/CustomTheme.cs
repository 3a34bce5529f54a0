using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Jalvolix
{
    /// <summary>
    /// The theme modes: Grasshopper's light and dark, and a custom one.
    /// </summary>
    public static class ThemeModes
    {
        public const string Light = "light";
        public const string Dark = "dark";
        public const string Custom = "custom";

        /// <summary>The mode itself if it is dark or custom, anything else being light.</summary>
        public static string Normal(string mode)
        {
            // The comparison is ordinal and case-sensitive, so null, "Dark" or any unknown mode
            // falls back to light.
            return mode == Dark || mode == Custom ? mode : Light;
        }
    }

    /// <summary>
    /// A theme of the user's own: the light or the dark one underneath, with
    /// named palette slots painted over it.
    /// </summary>
    public static class CustomTheme
    {
        /// <summary>The window chrome, which is settings colours rather than a palette slot.</summary>
        public const string Window = "window";

        /// <summary>
        /// The key of the line naming the base theme. No slot may use it, or Colours would read it
        /// as a colour.
        /// </summary>
        const string Start = "start";

        /// <summary>Whether the theme starts from the dark one, the light being the fallback.</summary>
        public static bool StartsDark(string[] lines)
        {
            // `start=dark` is the only spelling that means dark.
            foreach (var line in lines ?? new string[0])
                if (line == "start=" + ThemeModes.Dark) return true;
            // The line must match exactly, so there is no trimming and no case folding. A missing,
            // null or "start=light" line means light.
            return false;
        }

        /// <summary>The colours the theme sets, keyed by palette slot.</summary>
        public static Dictionary<string, Color> Colours(string[] lines)
        {
            var colours = new Dictionary<string, Color>();
            foreach (var line in lines ?? new string[0])
            {
                var bar = line == null ? -1 : line.IndexOf('=');
                // Skips null lines, lines without '=', and lines with an empty key.
                if (bar <= 0) continue;
                var key = line.Substring(0, bar);
                int argb;
                // Only known slot keys are kept, which drops the start line. Hex values with no
                // prefix are accepted, so "FF000000" parses to -16777216, which is opaque black.
                // When a key repeats, the later line wins.
                if (Slots.Any(s => s.Key == key)
                    && int.TryParse(line.Substring(bar + 1),
                        NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
                    colours[key] = Color.FromArgb(argb);
            }
            return colours;
        }

        /// <summary>The theme's colour for one slot, or null to keep Grasshopper's own.</summary>
        public static Color? Get(string[] lines, string key)
        {
            // Every call parses all the lines again.
            Color colour;
            return Colours(lines).TryGetValue(key, out colour) ? colour : null;
        }

        public static bool HasColours(string[] lines)
        {
            // A theme with only a start line has no colours.
            return Colours(lines).Count > 0;
        }

        /// <summary>The settings lines a set of slots and a start amount to.</summary>
        public static string[] Make(bool startsDark, IDictionary<string, Color> colours)
        {
            // The start line always comes first, and slot lines follow in Slots order whatever
            // order the dictionary holds. Keys that are not slots are dropped.
            var lines = new List<string> { Start + "=" + (startsDark ? ThemeModes.Dark : ThemeModes.Light) };
            foreach (var slot in Slots)
            {
                Color colour;
                if (colours != null && colours.TryGetValue(slot.Key, out colour))
                    lines.Add(slot.Key + "=" + Hex(colour));
            }
            return lines.ToArray();
        }

        /// <summary>The theme with one slot set, or cleared back to Grasshopper's own.</summary>
        public static string[] With(string[] lines, string key, Color? colour)
        {
            var colours = Colours(lines);
            if (colour.HasValue) colours[key] = colour.Value;
            else colours.Remove(key);
            // The start is carried over from the old lines. Clearing a slot that was never set
            // leaves the theme unchanged.
            return Make(StartsDark(lines), colours);
        }

        /// <summary>The theme with its start changed and its slots kept.</summary>
        public static string[] WithStart(string[] lines, bool dark)
        {
            // Colours drops any line it cannot parse, so the rewritten theme holds only valid slot
            // lines.
            return Make(dark, Colours(lines));
        }

        /// <summary>
        /// The slot colours a theme contributes to the skin underneath, the
        /// window chrome aside.
        /// </summary>
        public static string[] SkinLines(string[] lines)
        {
            // The start line is never included, because Colours has already dropped it.
            var skin = new List<string>();
            foreach (var pair in Colours(lines))
            {
                if (pair.Key == Window) continue;
                skin.Add(pair.Key + "=" + Hex(pair.Value));

                // A colour of the normal palette is written for the white palette too.
                if (pair.Key.StartsWith("palette_normal_", StringComparison.Ordinal))
                    skin.Add("palette_white_"
                        + pair.Key.Substring("palette_normal_".Length)
                        + "=" + Hex(pair.Value));
            }
            return skin.ToArray();
        }

        static string Hex(Color c)
        {
            // Eight hex digits with alpha first, which Colours reads back unchanged; opaque red
            // gives "FF0000FF" only if blue, here "FFFF0000".
            return c.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
        }

        /// <summary>One colour slot, grouped the way the editor shows them.</summary>
        public sealed class Slot
        {
            public readonly string Group;
            public readonly string Key;
            public readonly string Title;
            public readonly string Hint;
            /// <summary>
            /// Only this assembly can make slots, so Slots is the complete list.
            /// </summary>
            internal Slot(string group, string key, string title, string hint)
            {
                Group = group; Key = key; Title = title; Hint = hint;
            }
        }

        /// <summary>
        /// The slots a theme can set, keyed by the colour names Grasshopper uses.
        /// </summary>
        public static readonly Slot[] Slots = new[] {
            new Slot("Window", Window, "Window, menus and toolbars",
                "Menus, toolbars, the component tabs, the status bar and Jalvolix's windows. A dark colour gives them light text."),

            new Slot("Canvas", "canvas_back", "Canvas",
                "The background behind everything."),
            new Slot("Canvas", "canvas_grid", "Grid lines",
                "Usually a faint, half-transparent line."),
            new Slot("Canvas", "canvas_edge", "Canvas edge",
                "The line drawn around the canvas."),
            new Slot("Canvas", "canvas_shade", "Shadows",
                "The shadow under components, half-transparent."),

            new Slot("Wires", "wire_default", "Wires",
                "Every wire carrying data."),
            new Slot("Wires", "wire_empty", "Wires carrying nothing",
                "Wires whose source holds no data."),
            new Slot("Wires", "wire_selected_a", "Selected wires, start",
                "Wires of selected objects fade from this colour…"),
            new Slot("Wires", "wire_selected_b", "Selected wires, end",
                "…to this one."),

            new Slot("Components", "palette_normal_standard.fill", "Components",
                "The capsule of every component and parameter."),
            new Slot("Components", "palette_normal_standard.edge", "Component outlines",
                "The outline of every capsule."),
            new Slot("Components", "palette_normal_standard.text", "Component text",
                "Names, inputs and outputs written on the capsules."),
            new Slot("Components", "palette_normal_selected.fill", "Selected components",
                "Grasshopper's green, unless set."),
            new Slot("Components", "palette_hidden_standard.fill", "Preview off",
                "Components whose preview is switched off."),
            new Slot("Components", "palette_locked_standard.fill", "Disabled",
                "Components switched off."),
            new Slot("Components", "palette_warning_standard.fill", "Warnings",
                "Components with a warning."),
            new Slot("Components", "palette_error_standard.fill", "Errors",
                "Components with an error."),

            new Slot("New objects", "group_back", "New groups",
                "The colour of groups made from now on."),
            new Slot("New objects", "panel_back", "New panels",
                "The colour of panels placed from now on."),
        };
    }
}
