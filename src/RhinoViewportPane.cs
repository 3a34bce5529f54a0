using System.Windows.Forms;

namespace Jalvolix
{
    /// <summary>
    /// The pane docked in the editor that holds Rhino's viewport and the command surface. Rhino
    /// draws the viewport itself, so the dark chrome leaves this pane and all it holds alone.
    /// </summary>
    internal class RhinoViewportPane : UserControl
    {
    }
}
