// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// The archive: named chunks holding typed items, written as XML or binary and read back.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GH_IO.Serialization;
using GH_IO.Types;

namespace GH_IO
{
    /// <summary>Anything that writes its state into a chunk and reads it back.</summary>
    public partial interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }
}

namespace GH_IO.Types
{
    /// <summary>
    /// The kinds of value an item holds, written with their codes. gh_string is 10 because the
    /// group favourites find the items they blank by type_code 10; the other codes just count on.
    /// </summary>
    public enum GH_Types
    {
        /// <summary>
        /// This stub's enum has only eight kinds of value. The GH_IO library also has others, such
        /// as gh_int64, gh_single and gh_date, so an archive that holds those cannot be read back
        /// through these codes.
        /// </summary>
        gh_bool,
        gh_int32,
        gh_double,
        gh_guid,
        gh_string = 10,
        gh_drawing_color,
        gh_drawing_pointf,
        gh_drawing_rectanglef,
    }

    /// <summary>One named (and optionally indexed) value of a chunk.</summary>
    public partial class GH_Item
    {
        public GH_Item(string name, int index, GH_Types type, object value)
        {
            Name = name; Index = index; Type = type; Value = value;
        }

        public string Name { get; }
        /// <summary>-1 when the item is not one of an indexed list.</summary>
        public int Index { get; }
        public GH_Types Type { get; }
        public object Value { get; }

        public string _string => Value as string;
        public bool _boolean => Value is bool b && b;
        public int _int32 => Value is int i ? i : 0;
        public double _double => Value is double d ? d : 0;
        public Guid _guid => Value is Guid g ? g : Guid.Empty;
        public Color _drawing_color => Value is Color c ? c : Color.Empty;
        public PointF _drawing_pointf => Value is PointF p ? p : PointF.Empty;
        public RectangleF _drawing_rectanglef => Value is RectangleF r ? r : RectangleF.Empty;

        /// <summary>The value as archive text, invariant.</summary>
        internal string Text
        {
            get
            {
                var c = CultureInfo.InvariantCulture;
                switch (Type)
                {
                    case GH_Types.gh_bool: return _boolean ? "true" : "false";
                    case GH_Types.gh_int32: return _int32.ToString(c);
                    case GH_Types.gh_double: return _double.ToString("R", c);
                    case GH_Types.gh_guid: return _guid.ToString("D");
                    case GH_Types.gh_drawing_color: return _drawing_color.ToArgb().ToString(c);
                    case GH_Types.gh_drawing_pointf: return Join(_drawing_pointf.X, _drawing_pointf.Y);
                    case GH_Types.gh_drawing_rectanglef:
                        var r = _drawing_rectanglef;
                        return Join(r.X, r.Y, r.Width, r.Height);
                    default: return _string ?? "";
                }
            }
        }

        static string Join(params float[] values) =>
            string.Join(";", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture)));

        /// <summary>Rebuilds an item from its archive text.</summary>
        internal static GH_Item Parse(string name, int index, GH_Types type, string text)
        {
            var c = CultureInfo.InvariantCulture;
            float[] f = type >= GH_Types.gh_drawing_pointf
                ? text.Split(';').Select(s => float.Parse(s, c)).ToArray() : null;
            object value;
            switch (type)
            {
                case GH_Types.gh_bool: value = text == "true"; break;
                case GH_Types.gh_int32: value = int.Parse(text, c); break;
                case GH_Types.gh_double: value = double.Parse(text, c); break;
                case GH_Types.gh_guid: value = new Guid(text); break;
                case GH_Types.gh_drawing_color: value = Color.FromArgb(int.Parse(text, c)); break;
                case GH_Types.gh_drawing_pointf: value = new PointF(f[0], f[1]); break;
                case GH_Types.gh_drawing_rectanglef: value = new RectangleF(f[0], f[1], f[2], f[3]); break;
                default: value = text; break;
            }
            return new GH_Item(name, index, type, value);
        }
    }
}

namespace GH_IO.Serialization
{
    public partial interface GH_IWriter
    {
        /// <summary>
        /// The GH_IO library's writer also has setters for other kinds, such as SetInt64, SetSingle
        /// and SetByteArray. This stub offers only the setters listed here, and the reader below
        /// offers only the matching getters.
        /// </summary>
        void SetString(string name, string value);
        void SetString(string name, int index, string value);
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetInt32(string name, int index, int value);
        void SetDouble(string name, double value);
        void SetDouble(string name, int index, double value);
        void SetGuid(string name, Guid value);
        void SetGuid(string name, int index, Guid value);
        void SetDrawingColor(string name, Color value);
        void SetDrawingColor(string name, int index, Color value);
        void SetDrawingPointF(string name, PointF value);
        void SetDrawingRectangleF(string name, RectangleF value);
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
    }

    public partial interface GH_IReader
    {
        bool ItemExists(string name);
        string GetString(string name);
        string GetString(string name, int index);
        bool GetBoolean(string name);
        int GetInt32(string name);
        int GetInt32(string name, int index);
        double GetDouble(string name);
        double GetDouble(string name, int index);
        Guid GetGuid(string name);
        Guid GetGuid(string name, int index);
        Color GetDrawingColor(string name);
        Color GetDrawingColor(string name, int index);
        PointF GetDrawingPointF(string name);
        RectangleF GetDrawingRectangleF(string name);
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
    }

    public partial interface GH_IChunk : GH_IWriter, GH_IReader
    {
        string Name { get; }
        int Index { get; }
    }

    /// <summary>A named node of an archive: its items and its child chunks.</summary>
    public partial class GH_Chunk : GH_IChunk
    {
        public GH_Chunk(string name) : this(name, -1) { }

        public GH_Chunk(string name, int index)
        {
            Name = name; Index = index;
        }

        public string Name { get; }
        public int Index { get; }
        public List<GH_Item> Items { get; } = new List<GH_Item>();
        public List<GH_IChunk> Chunks { get; } = new List<GH_IChunk>();

        void Set(string name, int index, GH_Types type, object value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An item needs a name.");
            // Setting an item twice keeps the last value, so a chunk never holds duplicates.
            Items.RemoveAll(i => i.Name == name && i.Index == index);
            Items.Add(new GH_Item(name, index, type, value));
        }

        GH_Item Get(string name, int index, GH_Types type)
        {
            var item = Items.FirstOrDefault(i => i.Name == name && i.Index == index);
            if (item == null) throw new KeyNotFoundException("The archive has no item " + name + (index >= 0 ? "(" + index + ")" : "") + " in chunk " + Name + ".");
            if (item.Type != type) throw new InvalidCastException("Item " + name + " holds " + item.Type + ", not " + type + ".");
            return item;
        }

        public void SetString(string name, string value) => Set(name, -1, GH_Types.gh_string, value ?? "");
        public void SetString(string name, int index, string value) => Set(name, index, GH_Types.gh_string, value ?? "");
        public void SetBoolean(string name, bool value) => Set(name, -1, GH_Types.gh_bool, value);
        public void SetInt32(string name, int value) => Set(name, -1, GH_Types.gh_int32, value);
        public void SetInt32(string name, int index, int value) => Set(name, index, GH_Types.gh_int32, value);
        public void SetDouble(string name, double value) => Set(name, -1, GH_Types.gh_double, value);
        public void SetDouble(string name, int index, double value) => Set(name, index, GH_Types.gh_double, value);
        public void SetGuid(string name, Guid value) => Set(name, -1, GH_Types.gh_guid, value);
        public void SetGuid(string name, int index, Guid value) => Set(name, index, GH_Types.gh_guid, value);
        public void SetDrawingColor(string name, Color value) => Set(name, -1, GH_Types.gh_drawing_color, value);
        public void SetDrawingColor(string name, int index, Color value) => Set(name, index, GH_Types.gh_drawing_color, value);
        public void SetDrawingPointF(string name, PointF value) => Set(name, -1, GH_Types.gh_drawing_pointf, value);
        public void SetDrawingRectangleF(string name, RectangleF value) => Set(name, -1, GH_Types.gh_drawing_rectanglef, value);

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);

        public GH_IWriter CreateChunk(string name, int index)
        {
            var chunk = new GH_Chunk(name, index);
            Chunks.Add(chunk);
            return chunk;
        }

        public bool ItemExists(string name) => Items.Any(i => i.Name == name && i.Index == -1);
        public string GetString(string name) => Get(name, -1, GH_Types.gh_string)._string;
        public string GetString(string name, int index) => Get(name, index, GH_Types.gh_string)._string;
        public bool GetBoolean(string name) => Get(name, -1, GH_Types.gh_bool)._boolean;
        public int GetInt32(string name) => Get(name, -1, GH_Types.gh_int32)._int32;
        public int GetInt32(string name, int index) => Get(name, index, GH_Types.gh_int32)._int32;
        public double GetDouble(string name) => Get(name, -1, GH_Types.gh_double)._double;
        public double GetDouble(string name, int index) => Get(name, index, GH_Types.gh_double)._double;
        public Guid GetGuid(string name) => Get(name, -1, GH_Types.gh_guid)._guid;
        public Guid GetGuid(string name, int index) => Get(name, index, GH_Types.gh_guid)._guid;
        public Color GetDrawingColor(string name) => Get(name, -1, GH_Types.gh_drawing_color)._drawing_color;
        public Color GetDrawingColor(string name, int index) => Get(name, index, GH_Types.gh_drawing_color)._drawing_color;
        public PointF GetDrawingPointF(string name) => Get(name, -1, GH_Types.gh_drawing_pointf)._drawing_pointf;
        public RectangleF GetDrawingRectangleF(string name) => Get(name, -1, GH_Types.gh_drawing_rectanglef)._drawing_rectanglef;

        public GH_IReader FindChunk(string name) => FindChunk(name, -1);
        public GH_IReader FindChunk(string name, int index) =>
            Chunks.FirstOrDefault(c => c.Name == name && c.Index == index);

        /// <summary>Binary form: name, index, items, then the child chunks, depth first.</summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Index);
            writer.Write(Items.Count);
            foreach (var item in Items)
            {
                writer.Write(item.Name);
                writer.Write(item.Index);
                writer.Write((int)item.Type);
                writer.Write(item.Text);
            }
            writer.Write(Chunks.Count);
            foreach (GH_Chunk chunk in Chunks) chunk.Write(writer);
        }

        internal XElement ToXml(string tag)
        {
            var element = new XElement(tag, new XAttribute("name", Name));
            if (Index >= 0) element.Add(new XAttribute("index", Index));
            var items = new XElement("items", new XAttribute("count", Items.Count));
            foreach (var item in Items)
            {
                var x = new XElement("item", new XAttribute("name", item.Name));
                if (item.Index >= 0) x.Add(new XAttribute("index", item.Index));
                x.Add(new XAttribute("type_name", item.Type.ToString()), new XAttribute("type_code", (int)item.Type), item.Text);
                items.Add(x);
            }
            element.Add(items);
            var chunks = new XElement("chunks", new XAttribute("count", Chunks.Count));
            foreach (GH_Chunk chunk in Chunks) chunks.Add(chunk.ToXml("chunk"));
            element.Add(chunks);
            return element;
        }

        internal static GH_Chunk FromXml(XElement element)
        {
            var index = element.Attribute("index");
            var chunk = new GH_Chunk((string)element.Attribute("name") ?? "", index == null ? -1 : (int)index);
            foreach (var x in element.Elements("items").Elements("item"))
            {
                var i = x.Attribute("index");
                chunk.Items.Add(GH_Item.Parse((string)x.Attribute("name"), i == null ? -1 : (int)i,
                    (GH_Types)(int)x.Attribute("type_code"), x.Value));
            }
            foreach (var x in element.Elements("chunks").Elements("chunk")) chunk.Chunks.Add(FromXml(x));
            return chunk;
        }
    }

    /// <summary>A chunk that stands on its own, outside any archive.</summary>
    public partial class GH_LooseChunk : GH_Chunk
    {
        public GH_LooseChunk(string name) : base(name) { }

        public byte[] Serialize_Binary()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                Write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }

        public string Serialize_Xml() => ToXml("chunk").ToString();
    }

    /// <summary>A whole archive: one root chunk whose top-level chunks hold what was stored.</summary>
    public partial class GH_Archive
    {
        GH_Chunk root = new GH_Chunk("Root");

        public GH_Chunk GetRootNode => root;

        /// <summary>Starts an empty archive when the flag says to drop what the old root holds.</summary>
        public void CreateNewRoot(bool discard)
        {
            if (discard) root = new GH_Chunk("Root");
        }

        public GH_IWriter CreateTopLevelNode(string name) => root.CreateChunk(name);

        /// <summary>Reads the top-level chunk of this name into the object (a document receives the objects).</summary>
        public bool ExtractObject(GH_ISerializable obj, string name)
        {
            var chunk = root.FindChunk(name);
            if (obj == null || chunk == null) return false;
            return obj.Read(chunk);
        }

        public string Serialize_Xml() =>
            new XDocument(new XDeclaration("1.0", "utf-8", null), root.ToXml("Archive")).ToString();

        public bool Deserialize_Xml(string xml)
        {
            try
            {
                var element = XDocument.Parse(xml).Root;
                if (element == null || element.Name != "Archive") return false;
                root = GH_Chunk.FromXml(element);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
