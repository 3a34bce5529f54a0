/*
 * Repairs a component's parameter attributes: it regenerates missing ones, reattaches any whose
 * top-level owner is not the component, and re-lays out the component if anything changed.
 */
using Grasshopper.Kernel;

namespace Jalvolix
{
    internal static class CanvasAttributes
    {
        /// <summary>
        /// Rebuilds a missing parameter attribute and restores its ownership.
        /// </summary>
        internal static bool Repair(IGH_DocumentObject obj)
        {
            if (!(obj is IGH_Component component) ||
                component.Attributes == null) return false;

            var changed = false;
            foreach (var parameters in new[]
            {
                component.Params.Input,
                component.Params.Output
            })
            {
                foreach (var parameter in parameters)
                {
                    // This runs once for every parameter found without attributes. The check below
                    // rereads Attributes after this call.
                    if (parameter.Attributes == null)
                    {
                        component.Params.RepairParamAssociations();
                        changed = true;
                    }

                    if (parameter.Attributes != null &&
                        parameter.Attributes.GetTopLevel !=
                        component.Attributes)
                    {
                        parameter.Attributes.Parent = component.Attributes;
                        changed = true;
                    }
                }
            }

            // Layout is redone only on change. A false result means the component was left
            // untouched.
            if (changed)
            {
                component.Attributes.ExpireLayout();
                component.Attributes.PerformLayout();
            }
            return changed;
        }
    }
}
