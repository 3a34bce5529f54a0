using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper;

namespace Jalvolix
{
    /// <summary>
    /// The one Jalvolix window: its tabs share a status line, so any page can report what it did
    /// without a message box of its own.
    /// </summary>
    internal sealed class JalvolixWindow : Form
    {
        private static JalvolixWindow open;
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 22, TextAlign = ContentAlignment.MiddleLeft };

        private JalvolixWindow()
        {
            Ui.Style(this, Brand.Name, new Size(560, 480));
            Controls.Add(tabs);
            Controls.Add(status);
            Page("Favorites", Favorites = new FavoritesPage(Say));
            Page("Colours", Colours = new ColoursPage(Say));
            tabs.TabPages.Add(new ThemePage(Say) { Name = "Grasshopper Style" });
        }

        /// <summary>The window is shown once and reused, on the named tab when one is given.</summary>
        internal static JalvolixWindow Open(string tab)
        {
            if (open == null || open.IsDisposed)
            {
                open = new JalvolixWindow();
                open.Show(Instances.DocumentEditor);
            }
            if (tab != null && open.tabs.TabPages.ContainsKey(tab)) open.tabs.SelectedTab = open.tabs.TabPages[tab];
            open.Activate();
            return open;
        }

        internal FavoritesPage Favorites { get; }

        internal ColoursPage Colours { get; }

        internal void Say(string text) => status.Text = text;

        private void Page(string title, Control content)
        {
            var page = new TabPage(title) { Name = title };
            content.Dock = DockStyle.Fill;
            page.Controls.Add(content);
            tabs.TabPages.Add(page);
        }
    }
}
