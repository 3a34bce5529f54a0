// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The full-name display: objects show, and are sized by, their full names instead of their nicknames.
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static partial class CentralSettings
    {
        static bool fullNames;

        /// <summary>
        /// The display switch every canvas reads. Setting it only redraws: boxes keep the size of
        /// the name they were laid out for until they are laid out again.
        /// </summary>
        public static bool CanvasFullNames
        {
            get => fullNames;
            set
            {
                fullNames = value;
                Instances.ActiveCanvas?.Invalidate();
            }
        }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public partial class GH_Canvas
    {
        /// <summary>The name an object or parameter shows under the switch.</summary>
        internal static string Shown(IGH_DocumentObject obj) => CentralSettings.CanvasFullNames ? obj.Name : obj.NickName;
    }
}
