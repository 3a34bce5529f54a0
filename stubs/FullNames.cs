// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The full-name display: objects show, and are sized by, their full names instead of their nicknames.
using Grasshopper.Kernel;

namespace Grasshopper.GUI.Canvas
{
    public partial class GH_Canvas
    {
        static bool fullNames;

        /// <summary>
        /// The display switch every canvas reads. Boxes are sized from the name they show, so the
        /// active canvas's objects are laid out again at once and their bounds are right after a switch.
        /// </summary>
        public static bool DrawFullNames
        {
            get => fullNames;
            set
            {
                if (value == fullNames) return;
                fullNames = value;
                var canvas = Instances.ActiveCanvas;
                if (canvas?.Document == null) return;
                foreach (var obj in canvas.Document.Objects)
                {
                    obj.Attributes?.ExpireLayout();
                    obj.Attributes?.PerformLayout();
                }
                canvas.Invalidate();
            }
        }

        /// <summary>The name an object or parameter shows under the switch.</summary>
        internal static string Shown(IGH_DocumentObject obj) => fullNames ? obj.Name : obj.NickName;
    }
}
