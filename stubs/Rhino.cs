// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Rhino: the command line the plug-in writes to, its shutdown, and commands that only report themselves.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Rhino
{
    public static partial class RhinoApp
    {
        static readonly List<string> history = new List<string>();

        /// <summary>Rhino closes when the application exits.</summary>
        static RhinoApp()
        {
            Application.ApplicationExit += (sender, e) => Closing?.Invoke(null, EventArgs.Empty);
        }

        public static event EventHandler Closing;
        /// <summary>Raised each time the views are asked to redraw.</summary>
        public static event EventHandler ViewsRedrawn;

        /// <summary>The commands asked of Rhino, oldest first.</summary>
        public static IList<string> CommandHistory => history.AsReadOnly();

        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Runs a command: the stand-in makes no geometry, it records what it was asked and reports what it ran.</summary>
        public static bool RunScript(string script, bool echo)
        {
            if (string.IsNullOrWhiteSpace(script)) return false;
            history.Add(script.Trim());
            if (echo) WriteLine("Command: " + script.Trim());
            Perform(script);
            return true;
        }

        public static void Redraw() => ViewsRedrawn?.Invoke(null, EventArgs.Empty);
    }
}
