using System;
using System.Windows.Forms;
using Grasshopper;

namespace Jalvolix
{
    internal static partial class ShelfRuntime
    {
        private static SnapOptions options;
        private static ToolStripButton fullNamesButton;

        /// <summary>The options over the editor, one at a time: another click brings the open one forward.</summary>
        private static void OpenOptions(Form editor)
        {
            if (options != null)
            {
                options.Activate();
                return;
            }
            options = new SnapOptions(Settings, SaveToolboxSettings);
            options.FormClosed += delegate { options = null; };
            options.Show(editor);
        }

        /// <summary>
        /// A file edited by hand can hold anything ("Snapping": null too, which the reader keeps):
        /// the options dialog's spinners throw on values outside their range, and the layout plans
        /// on values that are no numbers. Once at load is enough, as only the dialog edits them later.
        /// </summary>
        private static void ValidateSettings()
        {
            if (Settings.Snapping == null) Settings.Snapping = new SnapSettings();
            Settings.Snapping.Validate();
            Settings.NameSpacing = SnapSettings.Clamp(Settings.NameSpacing, 0, 400, 40);
            Settings.NameReach = SnapSettings.Clamp(Settings.NameReach, 100, 20000, 600);
        }

        /// <summary>The saved spacing, published at load so the full-names button and Tidy use it before the options are opened.</summary>
        private static void PublishNames()
        {
            FullNames.Spacing = Settings.NameSpacing;
            FullNames.Respace = Settings.RespaceNames;
            FullNames.Reach = Settings.NameReach;
        }

        /// <summary>The toolbar's Draw full names button.</summary>
        private static void SwitchNames()
        {
            FullNames.Switch(Instances.ActiveCanvas);
            RefreshToolbar();
        }

        /// <summary>
        /// The commands the options run by name; their buttons do not guard the click, so a failure
        /// is shown here rather than thrown.
        /// </summary>
        internal static void RunCommand(string name)
        {
            Ui.Safe(() =>
            {
                if (name != "tidy") throw new ArgumentException("Jalvolix has no command \"" + name + "\".");
                FullNames.Tidy(Instances.ActiveCanvas?.Document);
            });
        }
    }
}
