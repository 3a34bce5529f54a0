using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Ribbon;
using Grasshopper.Kernel.Special;
using Rhino;

namespace Jalvolix
{
    // Jalvolix's dark mode is a WHOLE-APPLICATION mode, not a preference
    // for one document window. When the mode arrives the LIVE skin is
    // recoloured, and every part of Grasshopper that reads from it follows.
    //
    // The canvas wallpaper, the wires, the component capsules, the menus
    // and the dialogs are all redrawn, the chrome being painted by
    // DarkChrome/DarkRenderer.
    //
    // Every alteration is to the drawing only, reverted when the mode is
    // turned off, and the values present at first use are restored.
    internal static class DarkMode
    {
        static string mode = "light";
        static ToolboxSettings settings;
        static bool closingHooked;
        static DarkRenderer chrome;
        static DarkRenderer night;


        internal static bool On { get; private set; }

        // What the mode is, rather than what it looks like.
        internal static string Mode => mode;

        // Whether the canvas is actually dark, measured from the skin
        // rather than asked for.
        internal static bool CanvasDark { get; private set; }
        internal static bool CapsulesDark { get; private set; }


        internal static void Use(string next, ToolboxSettings store)
        {
            settings = store;
            next = ThemeModes.Normal(next);
            // Asking for the mode already in use only refreshes the chrome. Custom always goes on,
            // because the saved theme may have changed while the mode name stayed the same.
            if (next == mode && (next != "custom"))
            {
                if (next != "light") Refresh();
                return;
            }

            // Leaving light: the palette she arrived with is the one to
            // remember, but only when it is still light. A dark palette
            // that is already remembered is thrown away.
            if (mode == "light")
            {
                // Only a light palette is remembered as the one to go back to. A remembered copy
                // that is itself dark is dropped, so leaving dark mode can never restore a dark
                // canvas.
                if (!LooksDark()) store.LightSkin = Snapshot();
                else if (store.LightSkin != null && CopyLooksDark(store.LightSkin))
                    store.LightSkin = null;
                // The closing hook is installed the first time the mode leaves light, so the light
                // palette is put back before the host shuts down.
                HookClosing();
            }

            // A custom theme is still a dark or a light one: what it holds
            // decides the palette, the windows and the icons.
            string[] custom = next == "custom"
                              ? store.CustomTheme : null;
            bool dark = next == "dark"
                        || (next == "custom"
                            && CustomTheme.StartsDark(custom));
            // The base palette is laid down first, and a custom theme's own skin lines then
            // overwrite only the keys they name.
            if (dark) ApplySkin();
            else BackToLight(store);
            if (custom != null)
                Restore(CustomTheme.SkinLines(custom)); // and what it changes

            // Having used the light palette it is no longer needed.
            if (next == "light") store.LightSkin = null;

            // The window colour the chrome is drawn from, where the theme
            // names one.
            Color? window = custom == null ? null : CustomTheme.Get(custom, "window");
            // When a custom theme names a window colour, that colour's brightness decides On, even
            // if the canvas palette says otherwise.
            On = window.HasValue ? Ui.IsDark(window.Value) : dark;
            chrome = window.HasValue
                     ? new DarkRenderer(ChromePalette.From(window.Value))
                     : (On ? NightRenderer : null);
            // Mode and settings are updated before Ui.SetTheme and Refresh, which read the new
            // state.
            mode = next;
            store.ThemeMode = next;
            store.DarkMode = next == "dark";
            Ui.SetTheme(On, window); // a saved theme's colours, front to back
            Refresh();
        }

        static DarkRenderer NightRenderer =>
            night ?? (night = new DarkRenderer());

        // The colours a window would open with in the given mode, without
        // changing the one in front of her: the skin is restored afterwards.
        internal static Dictionary<string, Color> StartColours(bool dark,
                                                               ToolboxSettings store)
        {
            // The skin in front of her is captured first, so the finally block can put it back
            // whatever the temporary palette did.
            string[] pinned = Snapshot();
            try
            {
                if (dark) ApplySkin();
                else if (mode != "light") BackToLight(store);
                var colours = new Dictionary<string, Color>();
                foreach (string line in Snapshot())
                {
                    int cut = line.IndexOf('=');
                    if (cut > 0
                        && int.TryParse(line.Substring(cut + 1), NumberStyles.HexNumber,
                                        CultureInfo.InvariantCulture, out int argb))
                        colours[line.Substring(0, cut)] = Color.FromArgb(argb);
                }
                return colours; // #AARRGGBB, which Color.FromArgb takes
            }
            finally
            {
                // This runs even when reading fails, so the live canvas never keeps the palette
                // used for measuring.
                Restore(pinned); // the canvas in front of her, untouched
            }
        }

        // The palette she is to be given on leaving dark mode: what she had
        // before, if it is still light - and only when it is not does the
        // built-in light palette stand in.
        static void BackToLight(ToolboxSettings store)
        {
            if (store.LightSkin != null && !CopyLooksDark(store.LightSkin))
                Restore(store.LightSkin);
            else
                RestoreDefaults();
            // The remembered palette might still measure dark after it is restored; the defaults
            // are then forced so light mode always ends light.
            if (LooksDark()) RestoreDefaults(); // and never dark after this
        }

        // (Re)fits every piece of Grasshopper's chrome to the current
        // state; called whenever the skin changes.
        internal static void Refresh()
        {
            // CanvasDark uses a threshold of 0.45, while LooksDark uses 0.35. A canvas between the
            // two counts as dark for the patches, but not as dark enough to be kept out of the
            // light record.
            CanvasDark = Ui.Luminance(GH_Skin.canvas_back) < 0.45;
            // From the skin her own capsule painters read, not the toggle.
            CapsulesDark = GH_Skin.palette_normal_standard != null
                           && Ui.Luminance(GH_Skin.palette_normal_standard.Fill) < 0.45;
            Menus.Apply(chrome);
            Chrome(chrome);
            Windows.Watch(chrome != null); // only when there is a chrome to do
            if (chrome != null) Windows.DressOpen();
            else Windows.Undress();

            // Grasshopper's own drawing is patched once anything is dark.
            if (On || CanvasDark || CapsulesDark || chrome != null)
            {
                try
                {
                    Patches.Install();
                }
                catch (Exception ex)
                {
                    // A failed install is only reported, so the mode still changes the skin and
                    // chrome.
                    RhinoApp.WriteLine("Jalvolix dark mode could not darken Grasshopper's own drawing: "
                        + ex.Message);
                }
            }

            var editor = Instances.DocumentEditor;
            if (editor != null) TitleBar.Apply(editor, On);

            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas != null)
            {
                canvas.Invalidate();
                if (canvas.Parent != null) canvas.Parent.Invalidate(true);
            }

            if (editor != null)
            {
                editor.Invalidate(true);
                // Update forces the queued repaint to happen now rather than at the next idle.
                editor.Update(); // there and then
            }

            Changed?.Invoke();
        }
        internal static event Action Changed;

        static void HookClosing()
        {
            if (closingHooked) return;
            // The flag is set before subscribing, and cleared again if subscribing throws, so a
            // later call can retry.
            closingHooked = true;
            try
            {
                RhinoApp.Closing += (_, __) =>
                {
                    // When the remembered skin is null there is nothing to restore, so the handler
                    // exits. Errors are swallowed because nothing can be reported while the host
                    // shuts down.
                    if (mode == "light" || settings == null
                        || settings.LightSkin == null) return;
                    try { Restore(settings.LightSkin); } catch { }
                };
            }
            catch { closingHooked = false; }
        }

        static bool LooksDark() => Ui.Luminance(GH_Skin.canvas_back) < 0.35;

        // Whether a remembered skin is dark: the canvas back is the one
        // skin line always written (Snapshot), so its brightness decides.
        internal static bool CopyLooksDark(string[] lines)
        {
            foreach (string line in lines ?? Array.Empty<string>())
                if (line != null && line.StartsWith("canvas_back=", StringComparison.Ordinal)
                    && int.TryParse(line.Substring(12), NumberStyles.HexNumber,
                                    CultureInfo.InvariantCulture, out int argb))
                    return Ui.Luminance(Color.FromArgb(argb)) < 0.35;
            // A copy with no readable canvas_back is treated as light.
            return false;
        }

        // A window left dark while the mode says light is drawn light again.
        internal static void Heal(ToolboxSettings store)
        {
            // Heal runs only when both the live mode and the stored mode say light. A null store
            // counts as agreeing.
            if (mode != "light" || store != null && store.Mode != "light") return;
            // Compare against the colour the dark skin puts in EXACTLY, so a
            // dark theme's own canvas is never taken for a stranded one.
            if (GH_Skin.canvas_back.ToArgb() != DarkCanvasBack.ToArgb()) return; // never left dark
            if (store != null && store.LightSkin != null && !CopyLooksDark(store.LightSkin))
                Restore(store.LightSkin);
            else
                RestoreDefaults();
            if (LooksDark()) RestoreDefaults();
            // The record is cleared after use, so a later Heal cannot apply the same record again.
            if (store != null) store.LightSkin = null; // settled
            GH_Canvas canvas = Instances.ActiveCanvas;
            if (canvas != null) canvas.Invalidate();
        }

        // The colours, enumerable so a palette can be saved and applied
        // later; the map recurses into palette styles.
        static IEnumerable<FieldInfo> SkinFields() =>
            typeof(GH_Skin).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(Color)
                            || f.FieldType == typeof(GH_PaletteStyle));

        // Every skin value as name=AARRGGBB lines, and back.
        internal static string[] Snapshot()
        {
            var lines = new List<string>();
            foreach (FieldInfo field in SkinFields())
            {
                if (field.FieldType == typeof(Color))
                    lines.Add(field.Name + "=" + Hex((Color)field.GetValue(null)));
                else if (field.GetValue(null) is GH_PaletteStyle s)
                {
                    // A palette style takes three lines with suffixes, so its fill, edge and text
                    // are restored separately. A null style writes no lines.
                    lines.Add(field.Name + ".fill=" + Hex(s.Fill));
                    lines.Add(field.Name + ".edge=" + Hex(s.Edge));
                    lines.Add(field.Name + ".text=" + Hex(s.Text));
                }
            }
            return lines.ToArray();
        }

        internal static void Restore(string[] lines)
        {
            var map = new Dictionary<string, Color>();
            foreach (string line in lines ?? Array.Empty<string>())
            {
                // Lines that are null, have no '=', start with '=' or hold bad hex are skipped.
                // Keys missing from the map leave their fields as they are.
                int cut = line == null ? -1 : line.IndexOf('=');
                if (cut > 0 && int.TryParse(line.Substring(cut + 1), NumberStyles.HexNumber,
                                            CultureInfo.InvariantCulture, out int argb))
                    map[line.Substring(0, cut)] = Color.FromArgb(argb);
            }
            foreach (FieldInfo field in SkinFields())
            {
                if (field.FieldType == typeof(Color))
                {
                    if (map.TryGetValue(field.Name, out Color c))
                        field.SetValue(null, c);
                }
                else if (field.GetValue(null) is GH_PaletteStyle s)
                {
                    if (map.TryGetValue(field.Name + ".fill", out Color f)) s.Fill = f;
                    if (map.TryGetValue(field.Name + ".edge", out Color e)) s.Edge = e;
                    if (map.TryGetValue(field.Name + ".text", out Color t)) s.Text = t;
                }
            }
        }

        static string Hex(Color c) => c.ToArgb().ToString("X8", CultureInfo.InvariantCulture);

        // Grasshopper's own values from GH_Skin's static constructor, for
        // colours whose record has been lost.
        static void RestoreDefaults()
        {
            GH_Skin.canvas_back = Color.FromArgb(212, 208, 200);
            GH_Skin.canvas_edge = Color.Black;
            GH_Skin.canvas_grid = Color.FromArgb(30, 0, 0, 0);
            GH_Skin.canvas_shade = Color.FromArgb(80, 0, 0, 0);
            GH_Skin.wire_default = Color.FromArgb(150, 0, 0, 0);
            GH_Skin.wire_selected_b = Color.FromArgb(50, 0, 0, 0);
            GH_Skin.wire_selected_a = Color.FromArgb(125, 210, 40);
            GH_Skin.wire_empty = Color.FromArgb(180, 255, 60, 0);
            GH_Skin.group_back = Color.FromArgb(150, 170, 135, 255);
            GH_Skin.panel_back = Color.FromArgb(255, 250, 90);
            Palette(GH_Skin.palette_normal_standard, 200, 200, 200, 50, 50, 50, 0, 0, 0);
            Palette(GH_Skin.palette_normal_selected, 130, 215, 50, 0, 50, 0, 0, 25, 0);
            Palette(GH_Skin.palette_white_standard, 200, 200, 200, 50, 50, 50, 0, 0, 0);
            Palette(GH_Skin.palette_white_selected, 130, 215, 50, 0, 50, 0, 0, 25, 0);

            Palette(GH_Skin.palette_hidden_standard, 140, 140, 155, 35, 35, 35, 0, 0, 0);
            Palette(GH_Skin.palette_hidden_selected, 80, 180, 10, 0, 35, 0, 0, 25, 0);
            Palette(GH_Skin.palette_locked_standard, 120, 120, 120, 90, 90, 90, 70, 70, 70);
            Palette(GH_Skin.palette_locked_selected, 110, 150, 115, 40, 70, 40, 75, 100, 65);
            Palette(GH_Skin.palette_warning_standard, 255, 140, 20, 80, 10, 0, 0, 0, 0);
            Palette(GH_Skin.palette_warning_selected, 185, 205, 0, 0, 50, 0, 0, 0, 0);
            Palette(GH_Skin.palette_error_standard, 200, 0, 0, 60, 0, 0, 0, 0, 0);
            Palette(GH_Skin.palette_error_selected, 125, 155, 0, 0, 50, 0, 255, 255, 255);
        }

        static readonly Color DarkCanvasBack = Color.FromArgb(44, 44, 46);

        // Recolours the live skin for the canvas, wires and capsules,
        // whose selected states keep the bright green signature.
        static void ApplySkin()
        {
            // The host's own values first, so dark never keeps a custom theme's where it sets none.
            RestoreDefaults();
            // Heal compares against this exact colour, so it must remain the dark canvas
            // value.
            GH_Skin.canvas_back = DarkCanvasBack;
            GH_Skin.canvas_edge = Color.FromArgb(18, 18, 20);
            GH_Skin.canvas_grid = Color.FromArgb(26, 255, 255, 255);
            GH_Skin.canvas_shade = Color.FromArgb(110, 0, 0, 0); // drop shadow kept
            GH_Skin.wire_default = Color.FromArgb(160, 196, 198, 204);
            GH_Skin.wire_selected_b = Color.FromArgb(70, 255, 255, 255);
            Palette(GH_Skin.palette_normal_standard, 78, 78, 84, 132, 132, 140, 234, 234, 238);
            Palette(GH_Skin.palette_normal_selected, 112, 178, 52, 196, 236, 150, 12, 24, 6);
            Palette(GH_Skin.palette_white_standard, 78, 78, 84, 132, 132, 140, 234, 234, 238);
            Palette(GH_Skin.palette_white_selected, 112, 178, 52, 196, 236, 150, 12, 24, 6);
            Palette(GH_Skin.palette_hidden_standard, 60, 62, 72, 110, 112, 124, 196, 198, 210);
            Palette(GH_Skin.palette_hidden_selected, 84, 140, 40, 170, 214, 130, 10, 22, 5);
            Palette(GH_Skin.palette_locked_standard, 54, 54, 56, 84, 84, 88, 120, 120, 124);
            Palette(GH_Skin.palette_locked_selected, 62, 82, 64, 104, 132, 104, 140, 160, 134);
            Palette(GH_Skin.palette_warning_standard, 214, 120, 24, 250, 196, 120, 20, 10, 0);
            Palette(GH_Skin.palette_warning_selected, 170, 190, 20, 220, 236, 120, 10, 15, 0);
            Palette(GH_Skin.palette_error_standard, 184, 34, 34, 236, 120, 120, 255, 240, 240);
            Palette(GH_Skin.palette_error_selected, 125, 155, 0, 196, 220, 110, 255, 255, 255);
        }

        static void Palette(GH_PaletteStyle style, int fr, int fg, int fb,
                            int er, int eg, int eb, int tr, int tg, int tb)
        {
            // A missing palette style is skipped rather than created.
            if (style == null) return;
            style.Fill = Color.FromArgb(fr, fg, fb);
            style.Edge = Color.FromArgb(er, eg, eb);
            style.Text = Color.FromArgb(tr, tg, tb);
        }

        static void Chrome(DarkRenderer renderer)
        {
            if (renderer == null)
            {
                DarkChrome.Restore();
                return;
            }

            var editor = Instances.DocumentEditor;
            if (editor != null)
                DarkChrome.Apply(editor, c => c is GH_Canvas || c is RhinoViewportPane, renderer);

        }

        // Grasshopper's own drawing, patched at run time where the skin
        // alone does not reach: tab labels and icons, ribbon items,
        // capsule icons, scribbles, the no-document hint and the popups
        // it opens.
        private static class Patches
        {
            static object harmony;
            [ThreadStatic] static bool inTab;

            static readonly FieldInfo textPath = typeof(GH_ScribbleAttributes)
                .GetField("m_text_path", BindingFlags.Instance | BindingFlags.NonPublic);
            static readonly MethodInfo createPath = typeof(GH_ScribbleAttributes)
                .GetMethod("CreateTextPath", BindingFlags.Instance | BindingFlags.NonPublic);
            static readonly Color ScribbleInk = Color.FromArgb(240, 237, 230);
            static readonly Color ScribbleChosen = Color.FromArgb(160, 226, 120);


            internal static void Install()
            {
                // Installed once per session; later calls return at once.
                if (harmony != null) return;
                var assembly = WireGeometry.HarmonyAssembly();

                Type harmonyType = assembly.GetType("HarmonyLib.Harmony", true);
                Type hookType = assembly.GetType("HarmonyLib.HarmonyMethod", true);
                object instance = Activator.CreateInstance(harmonyType, "org.jalvolix.dark");
                // The five-argument Patch overload is taken by reflection, with the prefix and
                // postfix hook objects and nulls for the rest.
                MethodInfo patch = harmonyType.GetMethods().Single(m => m.Name == "Patch"
                    && m.GetParameters().Length == 5);

                Func<string, object> hook =
                    name => Activator.CreateInstance(hookType,
                        typeof(Patches).GetMethod(name));

                Assembly grasshopper = typeof(Instances).Assembly;
                BindingFlags any = BindingFlags.Instance | BindingFlags.Static
                                 | BindingFlags.Public | BindingFlags.NonPublic;

                // The toolbar tabs.
                Try(patch, instance, grasshopper.GetType("Grasshopper.GUI.Ribbon.GH_RibbonTab"),
                    "DrawTabGrip", null, any,
                    hook("TabPrefix"), hook("TabPostfix"));

                // The tab icons: RenderIcon is a static GH_GraphicsUtil method.
                Try(patch, instance, typeof(GH_GraphicsUtil), "RenderIcon",
                    new[] { typeof(Graphics), typeof(RectangleF), typeof(Image) }, any,
                    hook("TabIconPrefix"), null);


                // The halo under a ribbon item's glyph, the capsule icons
                // and the no-document hint.
                Try(patch, instance, grasshopper.GetType("Grasshopper.GUI.Ribbon.GH_RibbonItem"),
                    "RenderItem", new[] { typeof(Graphics) }, any,
                    hook("RibbonItemPrefix"), null);
                Try(patch, instance, typeof(GH_CapsuleRenderEngine), "RenderIcon",
                    new[] { typeof(Graphics), typeof(Image), typeof(RectangleF), typeof(int), typeof(int) }, any,
                    hook("CapsuleIconPrefix"), null);
                Try(patch, instance, typeof(GH_Painter), "DrawNoDocumentMessage",
                    Type.EmptyTypes, any,
                    hook("NoDocumentPrefix"), null);

                Type notes = typeof(GH_ScribbleAttributes);
                Try(patch, instance, notes, "DrawScribbleText",
                    new[] { typeof(Graphics), typeof(float) }, any,
                    hook("ScribbleTextPrefix"), null);
                Try(patch, instance, notes, "DrawScribbleBox",
                    new[] { typeof(Graphics), typeof(float) }, any,
                    hook("ScribbleBoxPrefix"), null);

                // The popups Grasshopper opens, dressed as they load.
                var opens = new[] { typeof(object), typeof(EventArgs) };
                Try(patch, instance, grasshopper.GetType("Grasshopper.GUI.Ribbon.GH_RibbonDropdown"),
                    "GH_RibbonPanelDropdown_Load", opens, any,
                    null, hook("LoadedPostfix"));
                Try(patch, instance, grasshopper.GetType("Grasshopper.GUI.Canvas.GH_PopupSearchDialog"),
                    "GH_PopupSearchDialog_Load", opens, any,
                    null, hook("LoadedPostfix"));

                // The instance is stored only after every target has been tried, since each Try
                // reports its own failures and does not throw.
                harmony = instance;
            }

            static void Try(MethodInfo patch, object harmony, Type owner, string name,
                            Type[] signature, BindingFlags flags,
                            object prefix, object postfix)
            {
                try
                {
                    MethodInfo target = owner == null ? null
                        : signature == null ? owner.GetMethod(name, flags)
                        : owner.GetMethod(name, flags, null, signature, null);
                    // A target that cannot be found in this Grasshopper build is skipped without a
                    // message.
                    if (target == null) return;
                    patch.Invoke(harmony, new[] { target, prefix, postfix, null, null });
                }
                catch (Exception ex)
                {
                    Exception cut = ex is TargetInvocationException && ex.InnerException != null
                        ? ex.InnerException : ex;
                    RhinoApp.WriteLine("Jalvolix dark mode could not reach " + name
                        + ": " + cut.Message);
                }
            }

            // The tab label colours, lightened while a tab is drawn on the
            // calling thread.
            public static void TabPrefix(ref Color __1)
            {
                // The flag is raised even when the mode is off, so the matching postfix always has
                // a state to clear.
                inTab = true;
                if (!On) return;
                // Only the default window-text colour is lightened to near white; every other
                // label colour, such as an inactive tab, is made a dimmer grey.
                __1 = __1.ToArgb() == SystemColors.WindowText.ToArgb()
                    ? Color.FromArgb(240, 238, 232)
                    : Color.FromArgb(170, 166, 158);
            }

            public static void TabPostfix() => inTab = false;

            // Only while a tab is drawn: the icon is swapped for one with
            // a halo behind the glyph.
            public static void TabIconPrefix(ref Image __2)
            {
                // RenderIcon is shared by all of Grasshopper, so the icon is swapped only while a
                // tab grip is being drawn on this thread.
                if (!On || !inTab || __2 == null) return;
                try
                {
                    Bitmap haloed = IconHalo.Composite(__2);

                    if (haloed != null) __2 = haloed;
                }
                catch { /* a tab painted bare at worst, never a broken one */ }
            }

            // A halo drawn under a visible ribbon item's icon before the
            // item itself is drawn.
            public static void RibbonItemPrefix(object __instance, Graphics __0)
            {
                if (!On || __0 == null) return;
                try
                {
                    if (!(__instance is GH_RibbonItem item) || !item.Visible)
                        return;

                    var proxy = item.Proxy;
                    if (proxy == null) return;

                    Bitmap haloed = IconHalo.Halo(proxy.Icon);
                    if (haloed == null) return;

                    __0.DrawImage(haloed, item.ContentRegion);
                }
                catch { /* the item unmarked, at worst */ }
            }

            // A capsule's own icon, haloed while the capsules are dark.
            public static void CapsuleIconPrefix(ref Image __1)
            {
                if (!CapsulesDark || __1 == null) return;
                try
                {
                    Bitmap haloed = IconHalo.Composite(__1);

                    if (haloed != null) __1 = haloed;
                }
                catch { /* the capsule's own glyph, at worst */ }
            }


            // A dropdown or a search popup that has just opened is dressed
            // exactly as the other windows are.
            public static void LoadedPostfix(object __instance)
            {
                if (chrome == null) return;
                try
                {
                    if (__instance is Form form) Windows.Dress(form);
                }
                catch { /* a stock frame at worst */ }
            }

            // One straight line between the two thresholds, rounded.
            internal static int Blend(double t0, double t1, int v0, int v1, double t)
            {
                // For example, Blend(5, 8, 0, 255, 6.5) returns 128. Values below t0 or above t1
                // are clamped to v0 and v1.
                if (t <= t0) return v0;
                if (t >= t1) return v1;
                return (int)Math.Round(v0 + (v1 - v0) * (t - t0) / (t1 - t0));
            }

            // The scribble text, filled from the host's own text path in a
            // light ink that fades in with the zoom.
            public static bool ScribbleTextPrefix(object __instance, Graphics __0, float __1)
            {
                if (!CanvasDark || __0 == null || textPath == null) return true;
                try
                {
                    if (!(__instance is GH_ScribbleAttributes note)) return true;

                    var path = textPath.GetValue(note) as GraphicsPath;
                    if (path == null && createPath != null)
                    {
                        // When the host has not built the text path yet, it is built here once,
                        // and then read again.
                        createPath.Invoke(note, new object[0]);
                        path = textPath.GetValue(note) as GraphicsPath;
                    }
                    // With no path there is nothing to fill, and the host's dark text is skipped
                    // as well.
                    if (path == null) return false;

                    // The text is invisible up to zoom 5 and fully opaque from zoom 8.
                    Color ink = Color.FromArgb(Blend(5, 8, 0, 255, __1),
                        note.Selected ? ScribbleChosen : ScribbleInk);
                    using (var brush = new SolidBrush(ink))
                        __0.FillPath(brush, path);
                    // Returning false skips the host's own drawing; returning true, as in the
                    // catch, leaves it to draw.
                    return false;
                }
                catch { return true; } // the host's text, never a broken one
            }
            // The scribble box, drawn as a faint light plate at the zooms
            // where the host would show it.
            public static bool ScribbleBoxPrefix(object __instance, Graphics __0, float __1)
            {
                if (!CanvasDark || __0 == null) return true;
                try
                {
                    if (!(__instance is GH_ScribbleAttributes note)) return true;
                    if (note.Owner == null) return true;

                    // The plate fades in between zoom 2 and 5, peaks at alpha 100 at zoom 5, and
                    // fades out by 8, as the text fades in.
                    int alpha = Math.Min(Blend(2, 5, 0, 100, __1), Blend(5, 8, 100, 0, __1));
                    GH_Scribble shape = note.Owner;
                    using (var brush = new SolidBrush(Color.FromArgb(alpha,
                               note.Selected ? ScribbleChosen : ScribbleInk)))
                        __0.FillPolygon(brush, new[] { shape.A, shape.B, shape.C, shape.D });
                    return false;
                }
                catch { return true; }
            }

            // The hint shown where there is no document, drawn over the
            // whole viewport in screen units in a light ink.
            public static bool NoDocumentPrefix(GH_Canvas ___m_canvas)
            {
                if (!CanvasDark || ___m_canvas == null) return true;
                Matrix drawing = null;
                Graphics g = null;
                try
                {
                    g = ___m_canvas.Graphics;
                    drawing = g.Transform;
                    // The transform is cleared so the hint sits in screen pixels whatever the pan
                    // and zoom.
                    g.ResetTransform();
                    using (var swell = new SolidBrush(Color.FromArgb(70, 0, 0, 0)))
                        g.FillRectangle(swell, -1, -1,
                            ___m_canvas.Viewport.Width + 2, ___m_canvas.Viewport.Height + 2);
                    using (var font = new Font(FontFamily.GenericSerif, 12, FontStyle.Italic))
                    using (var ink = new SolidBrush(Color.FromArgb(214, 212, 206)))
                        g.DrawString("Either drag a new component onto the canvas,"
                            + Environment.NewLine
                            + "double click the canvas to create a new component"
                            + Environment.NewLine
                            + "or open an existing document via the menu or the tiles.",
                            font, ink, 16, 16);
                    return false;
                }
                catch { return true; } // the host's own hint, never a broken one
                finally
                {
                    // Restored on every path, success and failure alike.
                    if (g != null && drawing != null)
                    {
                        // The saved transform is restored before the matrix is disposed, because
                        // the Graphics keeps its own copy.
                        g.Transform = drawing;
                        drawing.Dispose();
                    }
                }
            }
        }

        // The Grasshopper windows other than the editor, dressed in the
        // chrome when they open: an idle-time count of the open forms
        // tells when one has just opened.
        internal static class Windows
        {
            static readonly ConditionalWeakTable<System.Windows.Forms.Control, object> hooked
                = new ConditionalWeakTable<System.Windows.Forms.Control, object>();

            // The images standing behind the haloed label icons, remembered
            // so they can be put back.
            static readonly List<KeyValuePair<WeakReference, Image>> icons
                = new List<KeyValuePair<WeakReference, Image>>();

            static bool watching;
            static int seen = -1;

            internal static void Watch(bool on)
            {
                if (on == watching) return;
                watching = on;
                // Resetting the count makes the first idle after watching starts dress every open
                // form.
                seen = -1;
                if (on) Application.Idle += Idle;
                else Application.Idle -= Idle;
            }

            static void Idle(object sender, EventArgs e)
            {
                try
                {
                    int open = Application.OpenForms.Count;
                    // A form is dressed only when the number of open forms changes. A form that
                    // opens as another closes leaves the count the same and goes undressed.
                    if (open == seen) return;
                    seen = open;
                    DressOpen();
                }
                catch (Exception) { } // never the host's loop
            }

            // Every Grasshopper window open right now, iterated over a
            // snapshot of the open forms.
            internal static void DressOpen()
            {
                // The list is copied first, because dressing can open or close forms while the
                // loop runs.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    if (Grasshoppers(form)) Dress(form);
            }

            // Every form of the Grasshopper assembly but the editor and its
            // tooltip and banner forms.
            static bool Grasshoppers(Form form)
            {
                if (form == null || form.IsDisposed
                    || form is GH_DocumentEditor)
                    return false;
                Type type = form.GetType();
                if (type.Assembly != typeof(Instances).Assembly) return false;
                string name = type.Name;
                return name != "GH_ToolTipForm" && name != "GH_Banner";
            }

            internal static void Dress(Form form)
            {
                var renderer = chrome;
                if (renderer == null || form == null || form.IsDisposed) return;

                // Each form is hooked only once. Being weakly keyed, the table lets closed forms
                // be collected.
                if (hooked.TryGetValue(form, out _) == false)
                {
                    hooked.Add(form, null);
                    form.FormClosed += (_, __) => DarkChrome.Forget(form);
                }

                DarkChrome.Apply(form, c => c is GH_Canvas, renderer);
                TitleBar.Apply(form, On);

                // Forgotten plates first: a control that has gone must not
                // keep an image that will never be put back.
                icons.RemoveAll(x => !(x.Key.Target is Control control) || control.IsDisposed);

                foreach (var label in Descendants(form).OfType<GH_Label>())
                    Label(label);
                form.Invalidate(true);
            }

            static void Label(GH_Label label)
            {
                if (hooked.TryGetValue(label, out _) == false)
                {
                    hooked.Add(label, null);
                    label.MouseEnter += (_, __) =>
                    {
                        DarkRenderer renderer = chrome;
                        if (renderer != null && !label.IsDisposed)
                        {
                            label.BackColor = renderer.Palette.Raised;
                            label.Invalidate();
                        }
                    };

                }

                if (!On || label.Image == null
                    || icons.Any(x => x.Key.Target == label)) return;
                Bitmap haloed = IconHalo.Composite(label.Image);
                if (haloed == null) return;
                // The original image is recorded before it is replaced, so Undress can put it
                // back.
                icons.Add(new KeyValuePair<WeakReference, Image>(
                    new WeakReference(label), label.Image));
                label.Image = haloed;
            }

            // The icons back on every label still held.
            internal static void Undress()
            {
                // Labels that are disposed or collected are skipped, and their entries are dropped
                // with the rest.
                foreach (KeyValuePair<WeakReference, Image> plated in icons)
                    if (plated.Key.Target is GH_Label label && !label.IsDisposed)
                    {
                        label.Image = plated.Value;
                        label.Invalidate();
                    }
                icons.Clear();
            }

            static IEnumerable<System.Windows.Forms.Control> Descendants(
                System.Windows.Forms.Control root)
            {
                foreach (System.Windows.Forms.Control child in root.Controls)
                {
                    yield return child;
                    foreach (System.Windows.Forms.Control c in Descendants(child)) yield return c;
                }
            }
        }

        // The menus, drawn by the one shared ToolStripManager.Renderer: a
        // dark renderer is put in and the previous one remembered, and put
        // back when the mode is left.
        internal static class Menus
        {
            static ToolStripRenderer previous;
            static bool installed;


            internal static void Apply(ToolStripRenderer renderer)
            {
                if (renderer != null)
                {
                    // The renderer is recorded only on first install; later calls swap themes
                    // without overwriting the original.
                    if (!installed)
                    {
                        previous = ToolStripManager.Renderer;
                        installed = true;
                    }
                    if (!ReferenceEquals(ToolStripManager.Renderer, renderer))
                        ToolStripManager.Renderer = renderer;
                }
                else if (installed)
                {
                    // The renderer that was there before, or the stock
                    // professional one when there was none.
                    if (previous != null) ToolStripManager.Renderer = previous;
                    else ToolStripManager.RenderMode = ToolStripManagerRenderMode.Professional;
                    // After restoring, the next Apply records the renderer in use at that moment.
                    previous = null;
                    installed = false;
                }
            }
        }

        // The title bar, dark or light through the DWM.
        internal static class TitleBar
        {
            [DllImport("dwmapi.dll")]
            static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute,
                                                    ref int value, int size);

            [DllImport("user32.dll")]
            static extern bool SetWindowPos(IntPtr hwnd, IntPtr after,
                                            int x, int y, int cx, int cy, uint flags);

            internal static void Apply(System.Windows.Forms.Form form, bool dark)
            {
                if (form == null || form.IsDisposed) return;
                if (!form.IsHandleCreated)
                {
                    // A form without a handle cannot take the attribute yet, so the call is
                    // deferred to handle creation and reads Ui.Dark at that moment rather than the
                    // value passed now.
                    form.HandleCreated += (_, __) => Apply(form, Ui.Dark);
                    return;
                }
                try
                {
                    int value = dark ? 1 : 0;
                    // DWM attribute 20 is tried first; when that call returns a failure code,
                    // attribute 19 is tried with the same value instead.
                    if (DwmSetWindowAttribute(form.Handle, 20, ref value, 4) != 0)
                        DwmSetWindowAttribute(form.Handle, 19, ref value, 4);

                    // Frame changed, size and place kept.
                    SetWindowPos(form.Handle, IntPtr.Zero, 0, 0, 0, 0,
                                 0x0004 | 0x0010 | 0x0020 | 0x0002 | 0x0001);
                }
                catch (DllNotFoundException) { /* no DWM, nothing to do */ }
                catch (EntryPointNotFoundException) { /* left as Windows set it */ }
            }
        }
    }
}
