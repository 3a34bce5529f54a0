using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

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
        /// of a selected group, as the ids of the document's top-level objects. Groups stay in the
        /// set, so a press on a group's outline is known to be a press on something moving.
        /// </summary>
        internal static HashSet<Guid> ExpandSelection(GH_Document document)
        {
            var expanded = new HashSet<Guid>();
            var pending = new Stack<IGH_DocumentObject>(document.SelectedObjects());
            while (pending.Count > 0)
            {
                var obj = pending.Pop();
                // A group met twice (or holding itself through another) is opened only once.
                if (!expanded.Add(obj.InstanceGuid) || !(obj is GH_Group group)) continue;
                foreach (var id in group.ObjectIDs)
                {
                    // Ids of members deleted since are skipped.
                    var member = document.FindObject(id, true);
                    if (member != null) pending.Push(member);
                }
            }
            return expanded;
        }
    }
}
