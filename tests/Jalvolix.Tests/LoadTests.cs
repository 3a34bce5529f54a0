/*
 * Checks that loading reports Proceed to the host and that the editor toolbar gains a Jalvolix
 * item.
 */
using System.Linq;
using Xunit;

namespace Jalvolix.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingThroughTheExampleJoinsTheEditor()
        {
            // The value is discarded; the property is read only so the editor is in place before
            // the checks.
            _ = Host.Editor;
            Assert.Equal(Grasshopper.Kernel.GH_LoadingInstruction.Proceed, Host.Loaded);
            Assert.Contains(Host.Toolbar.Items.Cast<System.Windows.Forms.ToolStripItem>(), i => i.Text == "Jalvolix");
        }
    }
}
