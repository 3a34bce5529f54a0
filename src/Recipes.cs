using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Jalvolix
{
    /// <summary>
    /// Single favorites: a component kept with its own settings (a recipe), and the way any single
    /// favorite reaches the canvas. Both travel as the same one-object archive a group is saved as,
    /// so one insertion places, wires and undoes them all alike.
    /// </summary>
    internal static class Recipes
    {
        /// <summary>The object as it stands, settings and all; it need not sit in any document, as the
        /// catalogue's panel presets do not.</summary>
        internal static ShelfItem Capture(IGH_DocumentObject obj)
        {
            // A group marker alone keeps nothing; its members are saved as a favorite group.
            if (obj is GH_Group) throw new InvalidOperationException("Save a group as a favorite group, with its members.");
            ShelfItem item = new ShelfItem
            {
                Name = obj.Name,
                // A nickname the user gave is kept in the notes, where the search finds it.
                Notes = obj.Name + (string.IsNullOrEmpty(obj.NickName) || obj.NickName == obj.Name ? "" : " “" + obj.NickName + "”")
                    + " with its own settings · " + obj.Category,
                ComponentId = obj.ComponentGuid,
                RecipeXml = Archive(obj),
            };
            // The same limits as a favorite group.
            GroupFavorites.Limit(item);
            return item;
        }

        /// <summary>What every copy has of its own (identity, names, wires, place), so no setting.</summary>
        private static readonly string[] incidental = { "InstanceGuid", "NickName", "Description", "Source", "SourceCount" };

        /// <summary>
        /// Whether the object differs from a fresh one of its kind in more than what every copy
        /// has of its own: only then is there anything for a recipe to bring back.
        /// </summary>
        internal static bool HasSettings(IGH_DocumentObject obj)
        {
            IGH_DocumentObject fresh = Instances.ComponentServer.EmitObjectProxy(obj.ComponentGuid)?.CreateInstance();
            // With no fresh one to compare with, only its own archive could bring it back.
            return fresh == null || Settings(obj) != Settings(fresh);
        }

        private static string Settings(IGH_DocumentObject obj)
        {
            GH_LooseChunk chunk = new GH_LooseChunk("Settings");
            obj.Write(chunk);
            Strip(chunk);
            return chunk.Serialize_Xml();
        }

        private static void Strip(GH_Chunk chunk)
        {
            chunk.Items.RemoveAll(i => incidental.Contains(i.Name));
            chunk.Chunks.RemoveAll(c => c.Name == "Attributes");
            foreach (GH_Chunk inner in chunk.Chunks.OfType<GH_Chunk>()) Strip(inner);
        }

        /// <summary>
        /// The params that can take a wire: a component's outputs when the wire came from an input,
        /// else its inputs; a floating param is its own port when it has the grip on that side.
        /// </summary>
        internal static List<IGH_Param> Ports(IGH_DocumentObject obj, bool fromInput)
        {
            if (obj is IGH_Component component) return (fromInput ? component.Params.Output : component.Params.Input).ToList();
            List<IGH_Param> ports = new List<IGH_Param>();
            if (obj is IGH_Param param && param.Attributes != null && (fromInput ? param.Attributes.HasOutputGrip : param.Attributes.HasInputGrip))
                ports.Add(param);
            return ports;
        }

        /// <summary>
        /// A plain favorite or a recipe, placed with its port at <paramref name="position"/> and wired
        /// to <paramref name="anchor"/> when there is one. A favorite of a plug-in that is not loaded
        /// is refused by name, rather than placed as a missing object.
        /// </summary>
        internal static IList<IGH_DocumentObject> Insert(GH_Document document, ShelfItem item, System.Drawing.PointF position, IGH_Param anchor, bool fromInput)
        {
            IGH_ObjectProxy proxy = Instances.ComponentServer.EmitObjectProxy(item.ComponentId);
            if (proxy == null) throw new InvalidOperationException("Grasshopper does not have “" + item.Name + "”"
                + (string.IsNullOrEmpty(item.Notes) ? "" : " (" + item.Notes + ")") + ". Load its plug-in to use this favorite.");
            // A plain favorite is a fresh object as Grasshopper makes it.
            string xml = item.IsRecipe ? item.RecipeXml : Archive(proxy.CreateInstance());
            return GroupFavorites.Insert(document, new ShelfItem { Name = item.Name, GroupXml = xml }, position, anchor, fromInput, 0, false);
        }

        /// <summary>Read back, the archive's wires name ids that are not in it, so the object arrives
        /// unwired whatever it was wired to.</summary>
        private static string Archive(IGH_DocumentObject obj)
        {
            return GroupFavorites.Serialize(new GH_Document(), new List<IGH_DocumentObject> { obj });
        }
    }
}
