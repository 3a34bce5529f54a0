using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino;

namespace Jalvolix
{
    /// <summary>
    /// The plug-in's one runtime: it loads the per-user data once, joins the Grasshopper editor and
    /// keeps what every window and canvas hook shares, so each part reads the same settings and
    /// shelf.
    /// </summary>
    internal static partial class ShelfRuntime
    {
        private static bool initialized;
        private static ToolStrip toolbar;
        private static ToolStripButton viewButton;
        private static ToolStripButton themeButton;

        /// <summary>
        /// The per-user folder that holds the settings, the shelf and the colour library; the
        /// JALVOLIX_DATA variable points it elsewhere, so tests and tries never touch a user's files.
        /// </summary>
        internal static class Storage
        {
            internal static string DirectoryPath =>
                Environment.GetEnvironmentVariable("JALVOLIX_DATA") is string folder && folder.Length > 0
                    ? folder
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Brand.Name);

            /// <summary>The settings and the shelf are the same kind of file: one object as JSON.</summary>
            internal static T Read<T>(string path)
            {
                using (var stream = File.OpenRead(path))
                    return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }

            internal static void Write<T>(string path, T value)
            {
                Directory.CreateDirectory(DirectoryPath);
                using (var stream = File.Create(path))
                    new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
            }

            /// <summary>
            /// A file that could not be read is copied aside before the session starts afresh, so
            /// the next save never silently replaces it.
            /// </summary>
            internal static void SetAside(string path, string message)
            {
                try
                {
                    // The timestamp keeps each copy distinct, so repeated failures do not
                    // overwrite an earlier copy. Copy errors are ignored, for example when
                    // there is no file.
                    File.Copy(path, path + ".unreadable-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss"), true);
                }
                catch { }
                RhinoApp.WriteLine(message);
            }
        }

        internal static ToolboxSettings Settings { get; private set; }

        private static string SettingsPath => Path.Combine(Storage.DirectoryPath, "settings.jalvolix.json");

        /// <summary>The 24 px mark, shared with Grasshopper's assembly list.</summary>
        internal static Bitmap Icon => Brand.Main;

        internal static float Distance(PointF a, PointF b)
        {
            float x = a.X - b.X, y = a.Y - b.Y;
            return (float)Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Runs once however often Grasshopper loads the assembly. Grasshopper loads its plug-ins
        /// before it makes its editor, so the data and the patches come at once and the rest joins
        /// the editor when its canvas is made, or now when it already is.
        /// </summary>
        internal static void Initialize()
        {
            if (initialized) return;
            initialized = true;
            Settings = LoadSettings();
            ValidateSettings();
            ColourMenus.Install();
            PublishNames();
            StartShelf();
            PublishSnapping();
            if (Instances.ActiveCanvas != null) JoinEditor(Instances.ActiveCanvas);
            else Instances.CanvasCreated += JoinEditor;
        }

        /// <summary>The toolbar, the canvas hooks and the theme, once, on the editor's main canvas.</summary>
        private static void JoinEditor(GH_Canvas canvas)
        {
            Instances.CanvasCreated -= JoinEditor;
            var editor = Instances.DocumentEditor;
            canvas.MouseDown += WireStarted;
            JoinCanvas(editor, canvas);
            if (editor != null) AddToolbar(editor);
            StartTheme();
        }

        /// <summary>
        /// A canvas left dark while the settings say light is healed before the saved mode goes
        /// on; after the toolbar, so the chrome dresses it too.
        /// </summary>
        private static void StartTheme()
        {
            DarkMode.Heal(Settings);
            DarkMode.Use(Settings.Mode, Settings);
            RefreshToolbar();
        }

        /// <summary>The toolbar and the Grasshopper Style tab switch the mode here, so it is always saved.</summary>
        internal static void UseTheme(string mode)
        {
            DarkMode.Use(mode, Settings);
            SaveToolboxSettings();
            RefreshToolbar();
        }

        internal static ToolboxSettings LoadSettings()
        {
            try
            {
                if (!File.Exists(SettingsPath)) return new ToolboxSettings();
                return Storage.Read<ToolboxSettings>(SettingsPath) ?? new ToolboxSettings();
            }
            catch (Exception error)
            {
                Storage.SetAside(SettingsPath, "Jalvolix could not read its settings and started from the defaults: " + error.Message);
                return new ToolboxSettings();
            }
        }

        internal static void SaveToolboxSettings()
        {
            Storage.Write(SettingsPath, Settings);
        }

        private static void AddToolbar(GH_DocumentEditor editor)
        {
            toolbar = new ToolStrip { Name = "Jalvolix", GripStyle = ToolStripGripStyle.Hidden };
            Button(Brand.Main, "Jalvolix", () => JalvolixWindow.Open(null));
            Button(Brand.Library, "Library", () => JalvolixWindow.Open("Favorites").Favorites.Rebuild());
            Button(Brand.Colours, "Colours", () => OpenColours(0));
            Button(Brand.Find, "Find", () => FinderWindow.Open(Instances.ActiveCanvas));
            viewButton = Button(Brand.View, "View", () => viewButton.Checked = RhinoViewportPane.Toggle(editor));
            cutButton = Button(Brand.Cut, "Cut wires (Ctrl + left drag)", ToggleCut);
            Button(Brand.Options, "Options", () => OpenOptions(editor));
            fullNamesButton = Button(Brand.FullNames, "Draw full names", SwitchNames);
            Button(Brand.Explain, "Explain definition", () => new ExplainDialog(Instances.ActiveCanvas, Settings, SaveToolboxSettings).Show(editor));
            themeButton = Button(Brand.Sun, "Light or dark", () => UseTheme(DarkMode.On ? ThemeModes.Light : ThemeModes.Dark));
            // Docking runs from the back of the z-order: just in front of the menu, the toolbar
            // docks right under it.
            editor.Controls.Add(toolbar);
            if (editor.MainMenuStrip != null) editor.Controls.SetChildIndex(toolbar, editor.Controls.GetChildIndex(editor.MainMenuStrip));
            RefreshToolbar();
        }

        private static ToolStripButton Button(Image image, string text, Action click)
        {
            var button = new ToolStripButton(text, image, (s, e) => Ui.Safe(click))
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = text,
                Tag = image,
            };
            toolbar.Items.Add(button);
            return button;
        }

        /// <summary>
        /// The Colours tab on its colours (0) or gradients (1); the canvas menus call this from a
        /// click Grasshopper does not guard, so a failure is shown here rather than thrown.
        /// </summary>
        internal static void OpenColours(int view)
        {
            Ui.Safe(() => JalvolixWindow.Open("Colours").Colours.View = view);
        }

        /// <summary>Re-reads the toggles into the toolbar, after a dialog or a menu changed them.</summary>
        internal static void RefreshToolbar()
        {
            if (cutButton != null) cutButton.Checked = Settings.CutWires;
            if (themeButton != null) themeButton.Tag = DarkMode.On ? Brand.Moon : Brand.Sun;
            if (fullNamesButton != null) fullNamesButton.Checked = FullNames.On;
            options?.ShowCutWires();
            // Brand draws every icon again for dark material, so the whole set follows the mode.
            if (toolbar != null)
                foreach (ToolStripItem item in toolbar.Items)
                    if (item.Tag is Bitmap drawn) item.Image = Brand.Variant(drawn, DarkMode.On);
        }
    }
}
