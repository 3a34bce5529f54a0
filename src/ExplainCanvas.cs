/*
 * Reads a Grasshopper document into an OpGraph of nodes, ports and wires that an explanation is
 * built from, then draws that explanation back onto the canvas as coloured groups, Scribbles and a
 * notes panel, each tagged with Marker so it can be found again. Read walks the whole document, or
 * a selection plus up to two levels of upstream sources kept as context, builds one node per
 * object from its kind, saved values and port settings, and then links wires and user groups by
 * position. Reading.Objects and Graph.Nodes are filled in step, and the part member indices and
 * wire source pairs all refer to that shared position. Apply first clears the earlier drawing that
 * Previous finds, then adds the new objects under a single undo record; Remove takes every tagged
 * object away in the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvolix;

internal static partial class ExplainCanvas
{
    /// <summary>
    /// Every group, Scribble and panel this class adds gets this text as its Description, and Ours
    /// compares against it, so changing it orphans drawings made before the change.
    /// </summary>
    internal const string Marker = "Jalvolix · explanation";
    /// <summary>
    /// Part outlines cycle through these semi-transparent ARGB colours by part number, so part 1
    /// gets the first and part 8 wraps back to the first.
    /// </summary>
    private static readonly System.Drawing.Color[] colours =
    {
        System.Drawing.Color.FromArgb(120, 134, 172, 230),
        System.Drawing.Color.FromArgb(120, 126, 196, 136),
        System.Drawing.Color.FromArgb(120, 236, 170, 98),
        System.Drawing.Color.FromArgb(120, 182, 146, 222),
        System.Drawing.Color.FromArgb(120, 104, 192, 186),
        System.Drawing.Color.FromArgb(120, 228, 134, 152),
        System.Drawing.Color.FromArgb(120, 210, 192, 104)
    };
    /// <summary>
    /// Outline colour used instead of the cycle for parts flagged as inputs.
    /// </summary>
    private static readonly System.Drawing.Color inputs = System.Drawing.Color.FromArgb(120, 170, 170, 168);
    /// <summary>
    /// Opaque background colour of the notes panel.
    /// </summary>
    private static readonly System.Drawing.Color paper = System.Drawing.Color.FromArgb(255, 252, 248, 232);

    /// <summary>
    /// Result of Read: the graph handed to the explanation step plus the document objects it came
    /// from, both indexed by the same position.
    /// </summary>
    internal sealed class Reading
    {
        /// <summary>
        /// Graph.Nodes[i] describes Objects[i]; Read adds to both together, and Explained, Wires
        /// and Groups rely on that pairing.
        /// </summary>
        internal readonly OpGraph Graph = new OpGraph();
        internal readonly List<Grasshopper.Kernel.IGH_DocumentObject> Objects = new List<Grasshopper.Kernel.IGH_DocumentObject>();
        /// <summary>
        /// Yields only the objects the user asked about, skipping the upstream nodes Read marked as
        /// Context, in their reading order.
        /// </summary>
        internal System.Collections.Generic.IEnumerable<Grasshopper.Kernel.IGH_DocumentObject> Explained
        {
            get { for (int i = 0; i < this.Objects.Count; i++) if (!this.Graph.Nodes[i].Context) yield return this.Objects[i]; }
        }
        /// <summary>
        /// True when the reading covers a selection rather than the whole definition; Previous uses
        /// it to narrow what gets cleared.
        /// </summary>
        internal bool Selection;
    }

    /// <summary>
    /// Identifies objects this class drew purely by their Description, so a user object whose
    /// Description equals Marker is treated as ours too.
    /// </summary>
    internal static bool Ours(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        return obj != null && obj.Description == Marker;
    }

    /// <summary>
    /// Throws InvalidOperationException when there is no document or when a selection reading finds
    /// nothing selected; otherwise returns a Reading with wires and user groups already resolved.
    /// </summary>
    internal static Reading Read(Grasshopper.Kernel.GH_Document doc, bool selection)
    {
        if (doc == null) throw new System.InvalidOperationException("Open a Grasshopper definition first.");
        Reading reading = new Reading { Selection = selection };
        // Stays null for a whole-definition reading, which turns off both the membership filter
        // and the upstream passes below.
        System.Collections.Generic.HashSet<System.Guid> explained = null;
        if (selection)
        {
            explained = Jalvolix.CanvasOperations.ExpandSelection(doc);
            if (explained.Count == 0) throw new System.InvalidOperationException("Select what to explain first, or explain the whole definition.");
        }
        // Groups, markup and our own drawing are skipped so an earlier explanation never becomes
        // part of what is explained.
        foreach (Grasshopper.Kernel.IGH_DocumentObject obj in doc.Objects)
        {
            if (obj == null || obj.Attributes == null || obj is Grasshopper.Kernel.Special.GH_Group || obj is Grasshopper.Kernel.Special.GH_Markup || Ours(obj)) continue;
            if (explained != null && !explained.Contains(obj.InstanceGuid)) continue;
            // A Scribble becomes a note node carrying its text, and only when that text is not
            // blank; empty scribbles are dropped entirely.
            Grasshopper.Kernel.Special.GH_Scribble scribble = obj as Grasshopper.Kernel.Special.GH_Scribble;
            if (scribble != null)
            {
                if (!string.IsNullOrWhiteSpace(scribble.Text))
                {
                    reading.Objects.Add(obj);
                    reading.Graph.Add(new OpNode { Name = "Scribble", Kind = "note", Value = scribble.Text, Bounds = obj.Attributes.Bounds });
                }
                continue;
            }
            // Anything else that is not an active object (components and parameters) is ignored.
            if (!(obj is Grasshopper.Kernel.IGH_ActiveObject)) continue;
            OpNode node;
            // A node that throws while being read is skipped before anything is added, which keeps
            // Objects and Graph.Nodes aligned.
            try { node = Node(obj); } catch (System.Exception) { continue; }
            reading.Objects.Add(obj);
            reading.Graph.Add(node);
        }
        if (explained != null)
        {
            // Each pass adds the direct sources of everything gathered so far, including context
            // found in the first pass, so sources up to two wires upstream of the selection are
            // pulled in.
            for (int pass = 0; pass < 2; pass++)
            {
                System.Collections.Generic.HashSet<System.Guid> inside = new System.Collections.Generic.HashSet<System.Guid>(
                    reading.Objects.Select(o => o.InstanceGuid));
                System.Collections.Generic.List<Grasshopper.Kernel.IGH_DocumentObject> upstream = new System.Collections.Generic.List<Grasshopper.Kernel.IGH_DocumentObject>();
                // ToList takes a snapshot because the list grows within this method; the inside
                // set stops an object from being added twice, whether it is already read or
                // reached through two wires.
                foreach (Grasshopper.Kernel.IGH_DocumentObject obj in reading.Objects.ToList())
                    foreach (Grasshopper.Kernel.IGH_Param input in Inputs(obj))
                        foreach (Grasshopper.Kernel.IGH_Param source in input.Sources)
                        {
                            // A source can be an output of a component, so the top-level
                            // attributes are used to reach the owning document object.
                            Grasshopper.Kernel.IGH_Attributes top = source.Attributes == null ? null : source.Attributes.GetTopLevel;
                            Grasshopper.Kernel.IGH_DocumentObject up = top == null ? null : top.DocObject;
                            if (up != null && !(up is Grasshopper.Kernel.Special.GH_Group) && !Ours(up) && inside.Add(up.InstanceGuid))
                                upstream.Add(up);
                        }
                // Upstream objects are read with the same Node as the selection but flagged as
                // Context, which keeps them out of Explained.
                foreach (Grasshopper.Kernel.IGH_DocumentObject obj in upstream)
                {
                    OpNode node;
                    try { node = Node(obj); } catch (System.Exception) { continue; }
                    node.Context = true;
                    reading.Objects.Add(obj);
                    reading.Graph.Add(node);
                }
            }
        }
        // Wires and Groups run after every object is in place, since both map document objects to
        // their final positions.
        Wires(reading);
        Groups(doc, reading);
        return reading;
    }

    /// <summary>
    /// Builds the node from the object's identity and bounds, then fills ports and values by kind;
    /// Attributes must be non-null, which Read checks before calling.
    /// </summary>
    private static OpNode Node(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        OpNode node = new OpNode {
            Name = obj.Name ?? "", NickName = obj.NickName ?? "",
            Category = obj.Category ?? "", SubCategory = obj.SubCategory ?? "",
            Bounds = obj.Attributes.Bounds, Named = Named(obj)
        };
        Grasshopper.Kernel.IGH_PreviewObject preview = obj as Grasshopper.Kernel.IGH_PreviewObject;
        // Preview is true only for preview-capable objects that are not hidden.
        node.Preview = preview != null && preview.IsPreviewCapable && !preview.Hidden;
        Grasshopper.Kernel.IGH_Component component = obj as Grasshopper.Kernel.IGH_Component;
        if (component != null)
        {
            // Order matters: a cluster is never tested as an expression, and an object that passes
            // Expression is never classed as script even if Script would also match.
            node.Kind = obj is Grasshopper.Kernel.Special.GH_Cluster ? "cluster" : Expression(obj) ? "expression" : Script(obj) ? "script" : "component";
            foreach (Grasshopper.Kernel.IGH_Param p in component.Params.Input) node.Inputs.Add(Port(p, true));
            foreach (Grasshopper.Kernel.IGH_Param p in component.Params.Output) node.Outputs.Add(Port(p, false));
            // Only plain components report a plugin name; clusters, expressions and scripts keep
            // the default.
            if (node.Kind == "component") node.Plugin = Plugin(obj);
            // The names are tried in order against properties and then against serialized items by
            // Saved.
            if (node.Kind == "expression") node.Value = Saved(obj, "Expression", "Formula", "Function");
            if (node.Kind == "script") node.Code = Saved(obj, "Code", "ScriptCode", "Script", "CodeInput", "ScriptSource", "Source", "Text");
            return node;
        }
        // A parameter has one port on each side: the input port carries its wire flags and, when
        // unwired, its own values, while the output port only names it.
        Grasshopper.Kernel.IGH_Param param = obj as Grasshopper.Kernel.IGH_Param;
        if (param != null)
        {
            // Kind narrows special parameters such as sliders and panels; Held runs only for the
            // generic "param" kind.
            node.Kind = Kind(obj);
            node.Inputs.Add(Port(param, false));
            node.Outputs.Add(new OpPort { Name = param.Name, NickName = param.NickName, TypeName = param.TypeName });
            // Unlike the input port's value, this also covers slider, toggle, list and panel
            // values.
            node.Value = Value(obj);
            if (node.Kind == "param") Held(param, node);
        }
        return node;
    }

    /// <summary>
    /// Tests in a fixed order and falls back to "param"; a viewer is recognised only by "Viewer"
    /// appearing anywhere in the type name, in any case.
    /// </summary>
    private static string Kind(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        if (obj is Grasshopper.Kernel.Special.GH_NumberSlider || obj is Grasshopper.Kernel.Special.GH_MultiDimensionalSlider) return "slider";
        if (obj is Grasshopper.Kernel.Special.GH_BooleanToggle) return "toggle";
        if (obj is Grasshopper.Kernel.Special.GH_ValueList) return "list";
        if (obj is Grasshopper.Kernel.Special.GH_ButtonObject) return "button";
        if (obj is Grasshopper.Kernel.Special.GH_ColourSwatch) return "swatch";
        if (obj is Grasshopper.Kernel.Special.GH_Panel) return "panel";
        if (obj.GetType().Name.IndexOf("Viewer", System.StringComparison.OrdinalIgnoreCase) >= 0) return "viewer";
        return "param";
    }

    /// <summary>
    /// True when the subcategory is exactly "Script", ignoring case, or when the full type name
    /// contains "Script" anywhere.
    /// </summary>
    private static bool Script(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        return string.Equals(obj.SubCategory, "Script", System.StringComparison.OrdinalIgnoreCase)
            || obj.GetType().FullName.IndexOf("Script", System.StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// True for an object named "Expression" or "Evaluate" in any case; otherwise the type name
    /// must contain "Expression" while the full type name must not contain "Script" (that check is
    /// case-sensitive).
    /// </summary>
    private static bool Expression(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        string name = obj.Name ?? "";
        if (!string.Equals(name, "Expression", System.StringComparison.OrdinalIgnoreCase)
         && !string.Equals(name, "Evaluate", System.StringComparison.OrdinalIgnoreCase))
            return obj.GetType().Name.IndexOf("Expression", System.StringComparison.OrdinalIgnoreCase) >= 0
                && (obj.GetType().FullName ?? "").Contains("Script") == false;
        return true;
    }

    /// <summary>Read what the user saved in a component, without running it:
    /// the formula of an Expression component, or the source of a script.</summary>
    private static string Saved(Grasshopper.Kernel.IGH_DocumentObject obj, params string[] names)
    {
        // First pass uses reflection: each name is tried as a public, non-indexed instance
        // property, and a non-string value is searched one level deeper for string ScriptCode,
        // Code or Text properties.
        foreach (string name in names)
        {
            try
            {
                System.Reflection.PropertyInfo p = obj.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                if (p == null || p.GetIndexParameters().Length != 0) continue;
                object value = p.GetValue(obj, null);
                string direct = value as string;
                // For example, a Code property holding an object whose Text property is a string
                // yields that text when it is not blank.
                if (direct == null && value != null)
                    foreach (string inner in new[] { "ScriptCode", "Code", "Text" })
                    {
                        System.Reflection.PropertyInfo q = value.GetType().GetProperty(inner);
                        if (q != null && q.PropertyType == typeof(string))
                        {
                            direct = q.GetValue(value, null) as string;
                            if (!string.IsNullOrWhiteSpace(direct)) break;
                        }
                    }
                // Failures on one name are swallowed so the next name is still tried.
                if (!string.IsNullOrWhiteSpace(direct)) return direct.Trim();
            }
            catch (System.Exception) { }
        }
        // When no property gives text, the object is written into a fresh archive and the chunk
        // tree is searched for a string item with one of the names.
        try
        {
            GH_IO.GH_ISerializable item = obj;
            if (item == null) return null;
            GH_IO.Serialization.GH_Archive archive = new GH_IO.Serialization.GH_Archive();
            archive.CreateNewRoot(true);
            GH_IO.Serialization.GH_Chunk root = archive.GetRootNode;
            // The object writes into a child chunk of the root, so its own items sit at depth 1 of
            // the search.
            item.Write(root.CreateChunk("Jalvolix"));
            return Find(root, names, 0);
        }
        catch (System.Exception) { return null; }
    }

    /// <summary>
    /// Depth-first search that returns the first non-blank string item matching a name, trimmed, or
    /// null.
    /// </summary>
    private static string Find(GH_IO.Serialization.GH_Chunk chunk, string[] names, int depth)
    {
        // The depth limit means chunks down to depth 6 below the root are searched, seven levels
        // in all.
        if (chunk == null || depth > 6) return null;
        // Items of the current chunk are checked before any child chunk, so a shallower match wins
        // over a deeper one, and within a chunk earlier names take priority.
        foreach (string name in names)
            foreach (GH_IO.Types.GH_Item item in chunk.Items)
                if (item != null && string.Equals(item.Name, name, System.StringComparison.OrdinalIgnoreCase)
                    && item.Type == GH_IO.Types.GH_Types.gh_string && !string.IsNullOrWhiteSpace(item._string))
                    return item._string.Trim();
        foreach (GH_IO.Serialization.GH_IChunk inner in chunk.Chunks)
        {
            string found = Find(inner as GH_IO.Serialization.GH_Chunk, names, depth + 1);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// True when the user gave the object a nickname of their own: not blank, not equal to its
    /// Name, and not equal to the default nickname of its component type, all ignoring case.
    /// </summary>
    private static bool Named(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        string nick = (obj.NickName ?? "").Trim();
        if (nick.Length == 0 || string.Equals(nick, obj.Name, System.StringComparison.OrdinalIgnoreCase)) return false;
        string original = null;
        try
        {
            // When the component server cannot supply a default nickname, original stays null and
            // any non-blank nickname different from Name counts as user-given.
            Grasshopper.Kernel.IGH_ObjectProxy proxy = Grasshopper.Instances.ComponentServer.EmitObjectProxy(obj.ComponentGuid);
            if (proxy != null && proxy.Desc != null) original = proxy.Desc.NickName;
        }
        catch (System.Exception) { }
        return original == null || !string.Equals(nick, original.Trim(), System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the trimmed assembly name of a third-party plugin, and an empty string for the core
    /// library, for an author matching the fixed name below, or when lookup fails.
    /// </summary>
    private static string Plugin(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        try
        {
            Grasshopper.Kernel.GH_AssemblyInfo assembly = Grasshopper.Instances.ComponentServer.FindAssemblyByObject(obj);
            if (assembly == null || assembly.IsCoreLibrary) return "";
            if ((assembly.AuthorName ?? "").IndexOf("McNeel", System.StringComparison.OrdinalIgnoreCase) >= 0) return "";
            return (assembly.Name ?? "").Trim();
        }
        catch (System.Exception) { return ""; }
    }

    /// <summary>
    /// Copies the port's names and its reverse, flatten, graft and simplify settings; flatten and
    /// graft come from the single DataMapping value, so at most one of them is true.
    /// </summary>
    private static OpPort Port(Grasshopper.Kernel.IGH_Param p, bool input)
    {
        OpPort port = new OpPort {
            Name = p.Name ?? "", NickName = p.NickName ?? "", TypeName = p.TypeName ?? "",
            Reverse = p.Reverse, Flatten = p.DataMapping == Grasshopper.Kernel.GH_DataMapping.Flatten,
            Graft = p.DataMapping == Grasshopper.Kernel.GH_DataMapping.Graft, Simplify = p.Simplify
        };
        // Only an unwired input reports its own values; wired inputs get their meaning from
        // Sources, which Wires fills in.
        if (input && p.SourceCount == 0) port.Value = Values(p);
        return port;
    }

    /// <summary>
    /// Returns the value an input object shows, or null when it is wired or has nothing quotable.
    /// </summary>
    private static string Value(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        Grasshopper.Kernel.Special.GH_NumberSlider slider = obj as Grasshopper.Kernel.Special.GH_NumberSlider;
        // Up to four decimals with no trailing zeros in invariant culture: 2.5 reads "2.5" and
        // 0.123456 reads "0.1235".
        if (slider != null) return slider.CurrentValue.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        Grasshopper.Kernel.Special.GH_BooleanToggle toggle = obj as Grasshopper.Kernel.Special.GH_BooleanToggle;
        if (toggle != null) return toggle.Value ? "True" : "False";
        Grasshopper.Kernel.Special.GH_ValueList list = obj as Grasshopper.Kernel.Special.GH_ValueList;
        // A value list reports the name of its first selected item, or null when none is selected.
        if (list != null) { var item = list.FirstSelectedItem; return item == null ? null : item.Name; }
        Grasshopper.Kernel.Special.GH_Panel panel = obj as Grasshopper.Kernel.Special.GH_Panel;
        if (panel != null)
        {
            // A wired panel only displays upstream data, so it has no text of its own to quote.
            if (panel.SourceCount > 0) return null;
            // Lines split on CR or LF, trimmed, and blank ones dropped; "a\r\n\r\nb" becomes "a"
            // and "b", then joined as "a, b" when the panel feeds other objects or "a b" when it
            // feeds nothing.
            var lines = (panel.UserText ?? "").Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Trim()).Where(l => l.Length > 0);
            return string.Join(panel.Recipients.Count > 0 ? ", " : " ", lines);
        }
        Grasshopper.Kernel.IGH_Param param = obj as Grasshopper.Kernel.IGH_Param;
        if (param == null || param.SourceCount != 0) return null;
        return Values(param);
    }

    /// <summary>
    /// Quotes between one and three items joined by ", "; four or more items, no data, or any item
    /// Simple cannot word gives null for the whole input.
    /// </summary>
    private static string Values(Grasshopper.Kernel.IGH_Param p)
    {
        try
        {
            Grasshopper.Kernel.Data.IGH_Structure data = Own(p);
            if (data == null || data.DataCount == 0 || data.DataCount > 3) return null;
            List<string> values = new List<string>();
            foreach (Grasshopper.Kernel.Types.IGH_Goo goo in data.AllData(true))
            {
                string text = Simple(goo);
                if (text == null) return null;
                values.Add(text);
            }
            return values.Count == 0 ? null : string.Join(", ", values);
        }
        catch (System.Exception) { return null; }
    }

    /// <summary>One item as a sentence can quote it: a number, a whole number, true/false or a
    /// short text. Geometry and anything else has no words of its own, so it gives null and the
    /// notes speak of the input by its kind instead.</summary>
    private static string Simple(Grasshopper.Kernel.Types.IGH_Goo goo)
    {
        if (goo == null || !goo.IsValid || goo is Grasshopper.Kernel.Types.IGH_GeometricGoo) return null;
        object value = goo.ScriptVariable();
        // "True"/"False" are the words Logic turns into «true»/«verdadero».
        if (value is bool) return (bool)value ? "True" : "False";
        // Numbers read as sliders do: invariant culture, up to four decimals.
        if (value is double) return ((double)value).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
        // Whole numbers also use invariant culture; any other value type falls through to the
        // string check and is null unless it is non-blank text.
        if (value is int) return ((int)value).ToString(System.Globalization.CultureInfo.InvariantCulture);
        string text = value as string;
        return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
    }

    /// <summary>Whether a Param node holds its data or holds a reference to where it comes from.</summary>
    private static void Held(Grasshopper.Kernel.IGH_Param param, OpNode node)
    {
        try
        {
            // An empty or wired parameter leaves the node's flags and count untouched.
            Grasshopper.Kernel.Data.IGH_Structure data = Own(param);
            if (data == null || data.DataCount == 0) return;
            bool referenced = false;
            // One referenced geometry item is enough to mark the whole parameter as referenced;
            // otherwise its data counts as internalised, including non-geometry data.
            foreach (Grasshopper.Kernel.Types.IGH_Goo goo in data.AllData(true))
            {
                Grasshopper.Kernel.Types.IGH_GeometricGoo geometry = goo as Grasshopper.Kernel.Types.IGH_GeometricGoo;
                if (geometry != null && geometry.IsReferencedGeometry) { referenced = true; break; }
            }
            node.Referenced = referenced;
            node.Internalised = !referenced;
            node.Count = data.DataCount;
        }
        catch (System.Exception) { }
    }

    /// <summary>
    /// Returns the data a parameter holds itself, or null when it is wired: persistent data read by
    /// reflection if non-empty, otherwise volatile data if any.
    /// </summary>
    private static Grasshopper.Kernel.Data.IGH_Structure Own(Grasshopper.Kernel.IGH_Param p)
    {
        if (p == null || p.SourceCount > 0) return null;
        try
        {
            // Looked up by name because PersistentData is not part of the IGH_Param interface; a
            // type without it falls back to volatile data.
            System.Reflection.PropertyInfo property = p.GetType().GetProperty("PersistentData");
            Grasshopper.Kernel.Data.IGH_Structure own = property == null ? null : property.GetValue(p, null) as Grasshopper.Kernel.Data.IGH_Structure;
            if (own != null && own.DataCount > 0) return own;
        }
        catch (System.Exception) { }
        return p.VolatileDataCount > 0 ? p.VolatileData : null;
    }

    /// <summary>
    /// Lists the parameters that wires arrive at: a component's inputs, a parameter itself as its
    /// single input, and an empty list for anything else.
    /// </summary>
    internal static System.Collections.Generic.IList<Grasshopper.Kernel.IGH_Param> Inputs(Grasshopper.Kernel.IGH_DocumentObject obj)
    {
        Grasshopper.Kernel.IGH_Component component = obj as Grasshopper.Kernel.IGH_Component;
        if (component != null) return component.Params.Input;
        Grasshopper.Kernel.IGH_Param param = obj as Grasshopper.Kernel.IGH_Param;
        return param == null ? new List<Grasshopper.Kernel.IGH_Param>() : new List<Grasshopper.Kernel.IGH_Param> { param };
    }

    /// <summary>
    /// Records each wire on the receiving port as a pair of upstream node index and output index,
    /// keeping only wires whose source is in the reading.
    /// </summary>
    private static void Wires(Reading reading)
    {
        // A dictionary from instance id to position; a later duplicate id would overwrite an
        // earlier one.
        Dictionary<System.Guid, int> position = new Dictionary<System.Guid, int>();
        for (int i = 0; i < reading.Objects.Count; i++) position[reading.Objects[i].InstanceGuid] = i;
        for (int i = 0; i < reading.Objects.Count; i++)
        {
            System.Collections.Generic.IList<Grasshopper.Kernel.IGH_Param> inputs = Inputs(reading.Objects[i]);
            OpNode node = reading.Graph.Nodes[i];
            // Inputs from Inputs and the node's input ports are walked side by side, bounded by
            // the shorter, which holds for components and for a parameter's single self-port.
            for (int j = 0; j < inputs.Count && j < node.Inputs.Count; j++)
                foreach (Grasshopper.Kernel.IGH_Param source in inputs[j].Sources)
                {
                    Grasshopper.Kernel.IGH_Attributes top = source.Attributes == null ? null : source.Attributes.GetTopLevel;
                    int up;
                    if (top != null && top.DocObject != null && position.TryGetValue(top.DocObject.InstanceGuid, out up) && up != i)
                    {
                        Grasshopper.Kernel.IGH_Component upstream = top.DocObject as Grasshopper.Kernel.IGH_Component;
                        // For a component source, the output's index among its outputs, with a
                        // not-found -1 clamped to 0; a parameter source always gives 0.
                        int output = upstream == null ? 0 : System.Math.Max(0, upstream.Params.Output.IndexOf(source));
                        node.Inputs[j].Sources.Add(new[] { up, output });
                    }
                }
        }
    }

    /// <summary>
    /// Lists every user group (ours excluded) in Graph.UserGroups and gives each read node the
    /// index of the smallest group that contains it.
    /// </summary>
    private static void Groups(Grasshopper.Kernel.GH_Document doc, Reading reading)
    {
        Dictionary<System.Guid, int> position = new Dictionary<System.Guid, int>();
        for (int i = 0; i < reading.Objects.Count; i++) position[reading.Objects[i].InstanceGuid] = i;
        Dictionary<int, int> groupsize = new Dictionary<int, int>();
        foreach (Grasshopper.Kernel.Special.GH_Group group in doc.Objects.OfType<Grasshopper.Kernel.Special.GH_Group>().Where(g => !Ours(g)))
        {
            // The index is taken before members are read, so a group whose members cannot be read
            // still occupies a slot, just with no nodes pointing at it.
            int index = reading.Graph.UserGroups.Count;
            reading.Graph.UserGroups.Add(group.NickName ?? "");
            List<Grasshopper.Kernel.IGH_DocumentObject> members;
            // ObjectsRecursive includes objects in nested groups, so a node inside an inner group
            // also counts as a member of the outer one.
            try { members = group.ObjectsRecursive(); } catch (System.Exception) { continue; }
            foreach (Grasshopper.Kernel.IGH_DocumentObject child in members)
            {
                int place;
                if (child == null || !position.TryGetValue(child.InstanceGuid, out place)) continue;
                int smallest;
                // A strictly smaller member count wins, so on a tie the group met first keeps the
                // node; a node in groups of 5 and 2 members ends with the 2-member group.
                if (!groupsize.TryGetValue(place, out smallest) || smallest > members.Count)
                { groupsize[place] = members.Count; reading.Graph.Nodes[place].UserGroup = index; }
            }
        }
    }

    /// <summary>Draw the explanation onto the canvas: one group and one Scribble per
    /// part, and the notes as a GH_Panel. Reversible with Remove.</summary>
    internal static int Apply(Grasshopper.GUI.Canvas.GH_Canvas canvas, Reading reading, Explanation explanation, ExplainOptions options)
    {
        // Returns the number of objects added, after solving when a notes panel was added and
        // redrawing the canvas.
        if (canvas == null || canvas.Document == null) throw new System.InvalidOperationException("Open a Grasshopper definition first.");
        Grasshopper.Kernel.GH_Document doc = canvas.Document;
        Grasshopper.Kernel.Special.GH_Panel transcript;
        int number = Apply(doc, reading, explanation, options, out transcript);
        if (transcript != null) doc.NewSolution(false);
        canvas.Refresh();
        return number;
    }

    /// <summary>Draw the explanation into a document without a canvas. Separated so the
    /// same drawing can run headless, where there is no canvas to refresh — and the
    /// caller decides when to solve.</summary>
    internal static int Apply(Grasshopper.Kernel.GH_Document doc, Reading reading, Explanation explanation, ExplainOptions options, out Grasshopper.Kernel.Special.GH_Panel panel)
    {
        // Works on the document alone and hands back the notes panel, or null, so the caller can
        // decide whether to solve.
        if (doc == null) throw new System.InvalidOperationException("Open a Grasshopper definition first.");
        // Removals and additions are collected into this one record and registered at the end, so
        // a single undo reverses the whole redraw.
        Grasshopper.Kernel.Undo.GH_UndoRecord record = new Grasshopper.Kernel.Undo.GH_UndoRecord("Jalvolix · Explain definition");
        // For a selection reading only the earlier drawing around that selection is cleared; a
        // whole-definition reading clears every tagged object.
        List<Grasshopper.Kernel.IGH_DocumentObject> old = Previous(doc, reading);
        foreach (Grasshopper.Kernel.IGH_DocumentObject o in old)
            record.AddAction(new Grasshopper.Kernel.Undo.Actions.GH_RemoveObjectAction(o));
        if (old.Count > 0) doc.RemoveObjects(old, false);
        // Ids of what was just removed, used to keep those objects out of the free-space check,
        // part members and panel placement.
        HashSet<System.Guid> removed = new HashSet<System.Guid>(old.Select(o => o.InstanceGuid));
        // The parts' objects keep their own positions, so every element added below —
        // scribbles included — must be measured against the definition itself, or two
        // of them land on top of each other.
        List<System.Drawing.RectangleF> taken = doc.Objects
            .Where(o => o.Attributes != null && !(o is Grasshopper.Kernel.Special.GH_Group) && !removed.Contains(o.InstanceGuid))
            .Select(o => o.Attributes.Bounds).ToList();
        int count = 0;
        bool es = options.Language == Language.Spanish;
        foreach (ExplainPart part in explanation.Parts)
        {
            // Part member indices outside the reading are ignored, as are objects just removed.
            List<Grasshopper.Kernel.IGH_DocumentObject> members = part.Members
                .Where(m => m >= 0 && m < reading.Objects.Count).Select(m => reading.Objects[m])
                .Where(o => !removed.Contains(o.InstanceGuid)).ToList();
            if (members.Count == 0) continue;
            // Outlines only span two or more members, and are suppressed when the options keep
            // user groups and the part already matches one.
            bool outline = options.Groups && members.Count >= 2 && !(options.KeepGroups && part.UserGroup >= 0);
            Grasshopper.Kernel.Special.GH_Group group = null;
            if (outline)
            {
                group = new Grasshopper.Kernel.Special.GH_Group();
                group.CreateAttributes();
                group.NickName = part.Number + " · " + part.Title;
                group.Description = Marker;
                // Part numbers are expected to start at 1; part 9 takes colour index 8 % 7 = 1.
                group.Colour = part.Inputs ? inputs : colours[(part.Number - 1) % colours.Length];
                foreach (Grasshopper.Kernel.IGH_DocumentObject o in members) group.AddObject(o.InstanceGuid);
            }
            if (options.Scribbles)
            {
                // The Scribble carries the part title itself only when there is no outline,
                // because otherwise the group nickname already shows it.
                Grasshopper.Kernel.Special.GH_Scribble scribble = Scribble(part, !outline, taken);
                doc.AddObject(scribble, false, int.MaxValue);
                record.AddAction(new Grasshopper.Kernel.Undo.Actions.GH_AddObjectAction(scribble));
                // Each placed Scribble is added to taken so later scribbles avoid it.
                count++; taken.Add(scribble.Attributes.Bounds);
                if (group != null && !(options.KeepGroups && part.UserGroup >= 0))
                    group.AddObject(scribble.InstanceGuid);
            }
            if (group != null)
            {
                // The group goes in at index 0, behind the other objects, and only after the
                // Scribble has joined it, so its layout wraps members and text together.
                doc.AddObject(group, false, 0);
                record.AddAction(new Grasshopper.Kernel.Undo.Actions.GH_AddObjectAction(group));
                count++; group.ExpireCaches(); group.Attributes.ExpireLayout(); group.Attributes.PerformLayout();
            }
        }
        panel = null;
        if (options.Panel)
        {
            // The panel is placed relative to the explained objects that remain, not to the
            // upstream context.
            panel = Notes(explanation, es, Bounds(reading.Explained.Where(o => !removed.Contains(o.InstanceGuid))));
            doc.AddObject(panel, false, int.MaxValue);
            record.AddAction(new Grasshopper.Kernel.Undo.Actions.GH_AddObjectAction(panel));
            // The count covers scribbles, groups and the panel added here.
            count++; panel.ExpireSolution(false);
        }
        doc.UndoUtil.RecordEvent(record);
        return count;
    }

    /// <summary>What this plugin has already drawn, which is where Explain definition starts from.</summary>
    internal static List<Grasshopper.Kernel.IGH_DocumentObject> Previous(Grasshopper.Kernel.GH_Document doc, Reading reading)
    {
        // Everything tagged by Ours, groups, scribbles and panels alike.
        List<Grasshopper.Kernel.IGH_DocumentObject> previous = doc.Objects.Where(Ours).ToList();
        if (reading == null || !reading.Selection) return previous;
        // Only the part of the drawing this selection explains is cleared away; an
        // outline group nobody explained is not mistaken for part of it.
        HashSet<System.Guid> explained = new HashSet<System.Guid>(reading.Explained.Select(o => o.InstanceGuid));
        List<Grasshopper.Kernel.IGH_DocumentObject> scoped = new List<Grasshopper.Kernel.IGH_DocumentObject>();
        // A tagged group is cleared when any object it holds is in the current selection, and so
        // is every tagged object inside it, such as its Scribble.
        foreach (Grasshopper.Kernel.Special.GH_Group group in previous.OfType<Grasshopper.Kernel.Special.GH_Group>())
            if (group.ObjectIDs.Any(explained.Contains))
            {
                scoped.Add(group);
                foreach (System.Guid id in group.ObjectIDs)
                {
                    Grasshopper.Kernel.IGH_DocumentObject member = doc.FindObject(id, true);
                    if (Ours(member) && !scoped.Contains(member)) scoped.Add(member);
                }
            }
        // Scribbles drawn without an outline and the notes panel belong to no group: those lying
        // where Apply puts them for this selection are cleared too, that is the panel in the 550
        // units left of it and each scribble within 18 units above or below it.
        HashSet<System.Guid> grouped = new HashSet<System.Guid>(previous.OfType<Grasshopper.Kernel.Special.GH_Group>().SelectMany(g => g.ObjectIDs));
        System.Drawing.RectangleF around = Bounds(reading.Explained);
        foreach (Grasshopper.Kernel.IGH_DocumentObject loose in previous.Where(o => !(o is Grasshopper.Kernel.Special.GH_Group) && !grouped.Contains(o.InstanceGuid)))
        {
            System.Drawing.RectangleF box = loose.Attributes.Bounds;
            // With explained bounds spanning x 1000 to 1400 and y 500 to 800 and a loose box 40
            // high, the test region runs x 450 to 1400 and y 442 to 858; a panel from Notes sits
            // at x 450 to 910, inside it.
            if (System.Drawing.RectangleF.FromLTRB(around.Left - 550, around.Top - 18 - box.Height, around.Right, around.Bottom + 18 + box.Height).IntersectsWith(box)) scoped.Add(loose);
        }
        return scoped;
    }

    /// <summary>Take away everything this plugin drew, and nothing of yours.</summary>
    internal static int Remove(Grasshopper.GUI.Canvas.GH_Canvas canvas)
    {
        if (canvas == null || canvas.Document == null) throw new System.InvalidOperationException("Open a Grasshopper definition first.");
        int removed = Remove(canvas.Document);
        canvas.Refresh();
        return removed;
    }

    /// <summary>
    /// Clears every tagged object under one undo record and returns how many were removed, or 0
    /// without recording anything.
    /// </summary>
    internal static int Remove(Grasshopper.Kernel.GH_Document doc)
    {
        // A null reading makes Previous return every tagged object, not only those near a
        // selection.
        List<Grasshopper.Kernel.IGH_DocumentObject> ours = Previous(doc, null);
        if (ours.Count == 0) return 0;
        Grasshopper.Kernel.Undo.GH_UndoRecord record = new Grasshopper.Kernel.Undo.GH_UndoRecord("Jalvolix · Remove explanation");
        foreach (Grasshopper.Kernel.IGH_DocumentObject o in ours)
            record.AddAction(new Grasshopper.Kernel.Undo.Actions.GH_RemoveObjectAction(o));
        doc.RemoveObjects(ours, false);
        doc.UndoUtil.RecordEvent(record);
        return ours.Count;
    }

    /// <summary>
    /// Builds a 14-point Scribble of the part's wrapped summary, optionally headed by its number
    /// and title, and places it next to the part without overlapping taken.
    /// </summary>
    private static Grasshopper.Kernel.Special.GH_Scribble Scribble(ExplainPart part, bool titled, List<System.Drawing.RectangleF> taken)
    {
        Grasshopper.Kernel.Special.GH_Scribble scribble = new Grasshopper.Kernel.Special.GH_Scribble();
        scribble.CreateAttributes();
        scribble.Description = Marker;
        scribble.Font = Grasshopper.Kernel.GH_FontServer.NewFont(Grasshopper.Kernel.GH_FontServer.FamilyStandard, 14, System.Drawing.FontStyle.Regular);
        // A line length that follows the part's width, within limits.
        int width = (int)System.Math.Max(36, System.Math.Min(72, part.Bounds.Width / 7.5f));
        // The line width is the part width divided by 7.5, clamped to 36..72 characters: a part
        // 400 wide gives 53, one 200 wide gives 36 and one 900 wide gives 72.
        string wrapped = Wrap(part.Summary, width);
        scribble.Text = titled ? part.Number + " · " + part.Title + "\n" + wrapped : wrapped;
        scribble.Attributes.ExpireLayout();
        scribble.Attributes.PerformLayout();
        // The text takes whatever height it takes, and nothing above
        // the group is guaranteed free of another part's objects.
        System.Drawing.SizeF size = scribble.Attributes.Bounds.Size;
        // Both candidate spots are aligned with the part's left edge and kept 18 units clear of
        // its top or bottom.
        System.Drawing.RectangleF above = new System.Drawing.RectangleF(part.Bounds.Left, part.Bounds.Top - 18 - size.Height, size.Width, size.Height);
        System.Drawing.RectangleF below = new System.Drawing.RectangleF(part.Bounds.Left, part.Bounds.Bottom + 18, size.Width, size.Height);
        // Above is used when it is free or when below is not free either, so below is chosen only
        // when it alone is clear.
        System.Drawing.RectangleF spot = Free(above, taken) || !Free(below, taken) ? above : below;
        // The pivot is nudged 5 units into the spot, and layout runs again so the bounds follow
        // the new pivot.
        scribble.Attributes.Pivot = new System.Drawing.PointF(spot.Left + 5, spot.Top + 5);
        scribble.Attributes.ExpireLayout();
        scribble.Attributes.PerformLayout();
        return scribble;
    }

    /// <summary>Whether a rectangle touches nothing already drawn here.</summary>
    private static bool Free(System.Drawing.RectangleF box, List<System.Drawing.RectangleF> taken)
    {
        // Touching counts as a clash only through RectangleF.IntersectsWith.
        return !taken.Any(t => t.IntersectsWith(box));
    }

    /// <summary>Break text into lines of at most the given width.</summary>
    internal static string Wrap(string text, int width)
    {
        // Splits only on spaces, so a word longer than width stays whole on its own line and line
        // breaks inside the text are kept as they are.
        List<string> lines = new List<string>();
        StringBuilder line = new StringBuilder();
        foreach (string word in (text ?? "").Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            // With width 10, "alpha beta gamma" gives "alpha beta" (exactly 10 fits) then "gamma";
            // null or blank text gives an empty string.
            if (line.Length > 0 && line.Length + 1 + word.Length > width)
            { lines.Add(line.ToString()); line.Clear(); }
            if (line.Length > 0) line.Append(' ');
            line.Append(word);
        }
        if (line.Length > 0) lines.Add(line.ToString());
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Builds the notes panel: wrapped multiline text on the paper colour, sized to the text and
    /// placed left of the given bounds.
    /// </summary>
    private static Grasshopper.Kernel.Special.GH_Panel Notes(Explanation explanation, bool es, System.Drawing.RectangleF around)
    {
        Grasshopper.Kernel.Special.GH_Panel panel = new Grasshopper.Kernel.Special.GH_Panel();
        panel.CreateAttributes();
        panel.NickName = es ? "Notas" : "Notes";
        panel.Description = Marker;
        // Newlines are converted to the platform's line break for the panel text.
        string text = explanation.Notes.Replace("\n", System.Environment.NewLine);
        panel.UserText = text;
        panel.Properties.Multiline = true;
        panel.Properties.Wrap = true;
        panel.Properties.Colour = paper;
        panel.Properties.Alignment = Grasshopper.Kernel.Special.GH_Panel.Alignment.Near;
        try { panel.Properties.Font = Grasshopper.Kernel.GH_FontServer.NewFont(Grasshopper.Kernel.GH_FontServer.FamilyStandard, 9, System.Drawing.FontStyle.Regular); }
        catch (System.Exception) { }
        float height;
        // Height is measured at a 444-unit text width with 34 added for the panel's own margins.
        try { height = Grasshopper.Kernel.GH_FontServer.MeasureString(text, panel.Properties.Font, 444).Height + 34; }
        catch (System.Exception) { height = 14 * (text.Length / 60 + explanation.Notes.Count(c => c == '\n') + 2); }
        // Clamped to between 120 and 3000 units, so the 84 above becomes 120.
        height = System.Math.Max(120, System.Math.Min(3000, height));
        // To the left of everything explained.
        System.Drawing.RectangleF box = new System.Drawing.RectangleF(
            new System.Drawing.PointF(around.Left - 460 - 90, around.Top),
            new System.Drawing.SizeF(460, height));
        // The panel is 460 wide with its right edge 90 units left of the explained objects and its
        // top level with theirs.
        panel.Attributes.Bounds = box;
        panel.Attributes.Pivot = box.Location;
        panel.Attributes.ExpireLayout();
        panel.Attributes.PerformLayout();
        return panel;
    }

    /// <summary>
    /// Union of the attribute bounds of the given objects, skipping any without attributes; with
    /// none it stays RectangleF.Empty, at the origin.
    /// </summary>
    private static System.Drawing.RectangleF Bounds(System.Collections.Generic.IEnumerable<Grasshopper.Kernel.IGH_DocumentObject> objects)
    {
        System.Drawing.RectangleF result = System.Drawing.RectangleF.Empty;
        bool first = true;
        foreach (Grasshopper.Kernel.IGH_DocumentObject o in objects)
            if (o.Attributes != null)
            {
                result = first ? o.Attributes.Bounds : System.Drawing.RectangleF.Union(result, o.Attributes.Bounds);
                first = false;
            }
        return result;
    }

    /// <summary>Select the objects a part talks about and bring them into view.</summary>
    internal static void Show(Grasshopper.GUI.Canvas.GH_Canvas canvas, Reading reading, ExplainPart part)
    {
        // Does nothing for a missing canvas, document or part, or when none of the part's objects
        // remain in the document.
        if (canvas == null || canvas.Document == null || part == null) return;
        Grasshopper.Kernel.GH_Document doc = canvas.Document;
        // Only what is still in the document.
        List<Grasshopper.Kernel.IGH_DocumentObject> members = part.Members
            .Where(m => m >= 0 && m < reading.Objects.Count).Select(m => reading.Objects[m])
            .Where(o => o.Attributes != null && doc.FindObject(o.InstanceGuid, true) != null).ToList();
        if (members.Count == 0) return;
        // Replaces the current selection with the part's objects.
        doc.DeselectAll();
        foreach (Grasshopper.Kernel.IGH_DocumentObject o in members) o.Attributes.Selected = true;
        // A failure to zoom is ignored; the selection is kept and the canvas still redraws.
        try { canvas.Viewport.Focus(members.Select(o => o.Attributes).ToList()); } catch (System.Exception) { }
        canvas.Refresh();
    }
}
