using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;

namespace Jalvolix
{
    /// <summary>
    /// Questions about the canvas that more than one gesture or command asks, answered once so
    /// they all agree on the same objects.
    /// </summary>
    internal static class CanvasOperations
    {
        /// <summary>
        /// What a drag moves: the selected objects and, through groups inside groups, every member
        /// of a selected group, as the ids of the document's top-level objects. It is the walk a
        /// favorite group is gathered by, so a drag and a save take the same objects. Groups stay
        /// in the set, so a press on a group's outline is known to be a press on something moving.
        /// </summary>
        internal static HashSet<Guid> ExpandSelection(GH_Document document) =>
            new HashSet<Guid>(GroupFavorites.Gather(document, document.SelectedObjects()).Select(o => o.InstanceGuid));
    }
}
