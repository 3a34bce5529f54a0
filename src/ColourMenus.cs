/*
 * Adds Jalvolix entries to Grasshopper's right-click menus by patching the AppendMenuItems methods
 * of groups, panels, gradient controls and active objects with a Harmony postfix, which is reached
 * only through reflection. Install runs once, and the harmony field then records success while
 * Failure keeps the reason for a failed attempt. After each patched method, MenuPostfix hands the
 * object and its drop-down to Extend and to GroupFavorites.Extend. Extend picks at most one
 * submenu by what the object accepts. Each action reads ColourBook.Library, runs inside Ui.Safe,
 * and saves with ColourBook.Save where it changes the library.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Jalvolix
{
    /// <summary>
    /// Jalvolix's menu additions, added through Harmony after Grasshopper fills in a
    /// component's menu.
    /// </summary>
    public static class ColourMenus
    {
        /// <summary>
        /// Given as the Name of the added item, so Extend can tell that a menu already holds a
        /// Jalvolix entry when more than one patched method runs for the same menu.
        /// </summary>
        private const string Tag = "JalvolixColourMenu";
        /// <summary>
        /// Held as object because the Harmony type is only known by reflection; non-null means
        /// every patch was applied.
        /// </summary>
        private static object harmony;

        /// <summary>Why the menu could not be installed, or null when it is installed.</summary>
        internal static string Failure { get; private set; }
        internal static bool Installed { get { return harmony != null; } }

        /// <summary>
        /// Fills Grasshopper's menus.
        /// </summary>
        internal static void Install()
        {
            // A completed install is not repeated, but after a failure harmony is still null, so a
            // later call tries again.
            if (harmony != null) return;
            try
            {
                Assembly harmonyAssembly = WireGeometry.HarmonyAssembly();
                Type harmonyType = harmonyAssembly.GetType("HarmonyLib.Harmony", true);
                // Harmony is reached only through reflection, so this class compiles without a
                // reference to it; the assembly comes from WireGeometry.HarmonyAssembly.
                object instance = Activator.CreateInstance(harmonyType, "org.jalvolix.colours");
                MethodInfo postfix = typeof(ColourMenus).GetMethod("MenuPostfix");
                object patch = Activator.CreateInstance(harmonyAssembly.GetType("HarmonyLib.HarmonyMethod", true), postfix);

                // The five-parameter overload takes the original method, prefix, postfix,
                // transpiler and finalizer; Single throws when no overload, or more than one,
                // matches, and that lands in the catch below.
                MethodInfo patchMethod = harmonyType.GetMethods().Single(m => m.Name == "Patch" && m.GetParameters().Length == 5);

                Type[] signature = new[] { typeof(System.Windows.Forms.ToolStripDropDown) };
                // GetMethod with this exact signature gives null for a type without a public
                // match, and those are dropped; Distinct keeps repeated entries from being patched
                // twice.
                foreach (MethodInfo target in new[]
                {
                    typeof(Grasshopper.Kernel.Special.GH_Group),
                    typeof(Grasshopper.Kernel.Special.GH_Panel),
                    typeof(Grasshopper.Kernel.Special.GH_GradientControl),
                    typeof(Grasshopper.Kernel.GH_ActiveObject),
                }.Select(t => t.GetMethod("AppendMenuItems", signature)).Where(m => m != null).Distinct().ToList())
                    patchMethod.Invoke(instance, new object[] { target, null, patch, null, null });
                // harmony is set only after every patch succeeded, so Installed stays false when
                // any target throws part-way through; an earlier failure no longer stands.
                harmony = instance;
                Failure = null;
            }
            catch (Exception error)
            {
                // Exceptions thrown inside Patch arrive wrapped by Invoke, so the inner message is
                // the useful one.
                Failure = (error is TargetInvocationException && error.InnerException != null ? error.InnerException : error).Message;
                Rhino.RhinoApp.WriteLine("Jalvolix could not add its colours to Grasshopper's menus: " + Failure);
            }
        }

        /// <summary>
        /// Runs after Grasshopper fills in a component's menu.
        /// </summary>
        public static void MenuPostfix(object __instance, System.Windows.Forms.ToolStripDropDown __0, MethodBase __originalMethod)
        {
            // Panels and gradient controls get their entries from their own patched menu.
            if (__originalMethod != null && __originalMethod.DeclaringType == typeof(Grasshopper.Kernel.GH_ActiveObject))
                if (__instance is Grasshopper.Kernel.Special.GH_Panel || __instance is Grasshopper.Kernel.Special.GH_GradientControl)
                    return;
            // An object that is not an IGH_DocumentObject becomes null here, and Extend returns at
            // once for it.
            try { Extend(__instance as Grasshopper.Kernel.IGH_DocumentObject, __0); }
            catch (Exception error)
            {
                Rhino.RhinoApp.WriteLine("Jalvolix could not add its colour menu: " + error.Message);
            }
            // Each call has its own try, so a failure in one still leaves the other's entry in the
            // menu.
            try { GroupFavorites.Extend(__instance as Grasshopper.Kernel.IGH_DocumentObject, __0); }
            catch (Exception error)
            {
                Rhino.RhinoApp.WriteLine("Jalvolix could not add its favorite group entry: " + error.Message);
            }
        }

        /// <summary>
        /// Adds at most one Jalvolix entry per menu, chosen by what the object can take: fill
        /// colours first, then gradients, then a plain save for objects that only hold colours.
        /// </summary>
        internal static void Extend(Grasshopper.Kernel.IGH_DocumentObject obj, System.Windows.Forms.ToolStripDropDown menu)
        {
            if (obj == null || menu == null) return;
            // This is the duplicate guard that Tag exists for.
            if (menu.Items.ContainsKey(Tag)) return;
            // An object outside any document gets no entry, since every action needs the document.
            var doc = obj.OnPingDocument();
            if (doc == null) return;

            // The order decides the menu: an object that is colourable gets only the colours
            // submenu, even if it would also take gradients.
            if (ColourCanvas.IsColourable(obj))
            {
                Add(menu, ColourItems(doc, obj));
            }
            else if (obj is Grasshopper.Kernel.Special.GH_GradientControl || obj is Grasshopper.Kernel.Parameters.Param_Colour)
            {
                Add(menu, GradientItems(doc, obj));
            }
            else if (ColourCanvas.HoldsColours(obj))
            {
                // This single item is named Tag directly, because it bypasses Add.
                var item = new System.Windows.Forms.ToolStripMenuItem("Save colours as a Jalvolix gradient", Brand.Colours,
                    delegate { Ui.Safe(() => SaveGradients(obj)); }) { Name = Tag };
                menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
                menu.Items.Add(item);
            }
        }

        /// <summary>
        /// Naming the item Tag here is what lets a second Extend call on the same menu return
        /// early.
        /// </summary>
        private static void Add(System.Windows.Forms.ToolStripDropDown menu, System.Windows.Forms.ToolStripMenuItem item)
        {
            item.Name = Tag;
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add(item);
        }

        /// <summary>
        /// What a menu action is applied to: the component that was clicked, and — when
        /// that component is one of several already selected — all of them, so a chosen
        /// palette colours everything being edited rather than only what the click landed
        /// on. A lone right-click applies to just the one.
        /// </summary>
        private static System.Collections.Generic.List<Grasshopper.Kernel.IGH_DocumentObject> Targets(
            Grasshopper.Kernel.GH_Document doc, Grasshopper.Kernel.IGH_DocumentObject clicked,
            Func<Grasshopper.Kernel.IGH_DocumentObject, bool> accepts)
        {
            // The clicked object always comes first. The others are added only when it is itself
            // selected, and only those that accepts allows. Because this runs inside each click
            // delegate, the selection is read when the item is chosen, not when the menu opens.
            var targets = new System.Collections.Generic.List<Grasshopper.Kernel.IGH_DocumentObject> { clicked };
            if (clicked.Attributes != null && clicked.Attributes.Selected)
                targets.AddRange(doc.SelectedObjects().Where(o => !ReferenceEquals(o, clicked) && accepts(o)));
            return targets;
        }

        private static System.Windows.Forms.ToolStripMenuItem ColourItems(
            Grasshopper.Kernel.GH_Document doc, Grasshopper.Kernel.IGH_DocumentObject clicked)
        {
            var menu = new System.Windows.Forms.ToolStripMenuItem("Jalvolix colours", Brand.Colours);
            // Each delegate captures its own entry, so every item applies the colour it shows.
            foreach (var entry in ColourBook.Library.Colours)
            {
                menu.DropDownItems.Add(new System.Windows.Forms.ToolStripMenuItem(entry.Name, ColourImages.Swatch(entry.Colour),
                    delegate { Ui.Safe(() => ColourCanvas.ApplyColour(doc, Targets(doc, clicked, ColourCanvas.IsColourable), entry.Colour)); }));
            }
            // The separator is left out when there are no library colours, so the menu does not
            // start with one.
            if (ColourBook.Library.Colours.Count > 0) menu.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());

            menu.DropDownItems.Add("Hex colour…", null, delegate { Ui.Safe(() =>
            {
                // A null answer returns with nothing applied. When the text holds several colours,
                // only the first is used.
                var text = Ui.Ask(Grasshopper.Instances.DocumentEditor, "Hex colour, such as #C4402A", "#", 40);
                if (text == null) return;
                var found = ColourText.Parse(text);
                // This exception is reported through Ui.Safe.
                if (found.Count == 0) throw new FormatException("That is not a colour Jalvolix can read.");
                ColourCanvas.ApplyColour(doc, Targets(doc, clicked, ColourCanvas.IsColourable), found[0]);
            }); });
            menu.DropDownItems.Add("Save this colour to the library", null, delegate { Ui.Safe(() =>
            {
                // Only the clicked object is captured here, never the wider selection.
                ColourBook.Library.Colours.AddRange(ColourCanvas.CaptureColours(new[] { clicked }));
                ColourBook.Save();
            }); });
            menu.DropDownItems.Add("Colours and gradients…", null, delegate { ShelfRuntime.OpenColours(0); });
            return menu;
        }

        private static System.Windows.Forms.ToolStripMenuItem GradientItems(
            Grasshopper.Kernel.GH_Document doc, Grasshopper.Kernel.IGH_DocumentObject clicked)
        {
            var menu = new System.Windows.Forms.ToolStripMenuItem("Jalvolix gradients", Brand.Colours);
            foreach (var gradient in ColourBook.Library.Gradients)
            {
                var item = new System.Windows.Forms.ToolStripMenuItem(gradient.Title, ColourImages.Strip(gradient),
                    delegate { Ui.Safe(() => ColourCanvas.ApplyGradient(doc, Targets(doc, clicked, ColourCanvas.TakesGradient), gradient, 0)); });
                // The gradient strip keeps its own size instead of being scaled to the icon size.
                item.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                menu.DropDownItems.Add(item);
            }
            if (ColourBook.Library.Gradients.Count > 0) menu.DropDownItems.Add(new System.Windows.Forms.ToolStripSeparator());

            // A Param_Colour that holds no colours gets no save item, only the gradient list and
            // the dialog link.
            if (clicked is Grasshopper.Kernel.Special.GH_GradientControl || ColourCanvas.HoldsColours(clicked))
                menu.DropDownItems.Add(clicked is Grasshopper.Kernel.Special.GH_GradientControl
                    ? "Save this gradient to the library" : "Save these colours as a gradient",
                    null, delegate { Ui.Safe(() => SaveGradients(clicked)); });
            menu.DropDownItems.Add("Colours and gradients…", null, delegate { ShelfRuntime.OpenColours(1); });
            return menu;
        }

        private static void SaveGradients(Grasshopper.Kernel.IGH_DocumentObject obj)
        {
            var found = ColourCanvas.CaptureGradients(new[] { obj });
            // Thrown so that Ui.Safe reports the reason, and the library is neither changed nor
            // saved.
            if (found.Count == 0) throw new InvalidOperationException("There is no gradient or list of colours here to save.");
            ColourBook.Library.Gradients.AddRange(found);
            ColourBook.Save();
            // Only the first name is reported, although several gradients may have been added.
            Rhino.RhinoApp.WriteLine("Jalvolix saved «" + found[0].Name + "» to your gradients.");
        }
    }
}
