// Stand-in for the host (Grasshopper / Rhino), written from Jalvolix's calls: not the real product.
// Data: the values ("goo") parameters carry, and the flat lists that hold them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Types
{
    public partial interface IGH_Goo : GH_ISerializable
    {
        bool IsValid { get; }
        string TypeName { get; }
        object ScriptVariable();
        IGH_Goo Duplicate();
    }

    /// <summary>Geometry that may be a reference to an object in the Rhino document.</summary>
    public partial interface IGH_GeometricGoo : IGH_Goo
    {
        bool IsReferencedGeometry { get; }
    }

    public abstract partial class GH_Goo<T> : IGH_Goo
    {
        protected GH_Goo() { }
        protected GH_Goo(T value) { Value = value; }

        public T Value { get; set; }
        public virtual bool IsValid => Value != null;
        public abstract string TypeName { get; }
        public virtual object ScriptVariable() => Value;
        /// <summary>
        /// Every goo here is duplicated by a shallow field copy, so a reference-typed Value is
        /// shared with the copy, and it counts as valid whenever Value is not null. Grasshopper's
        /// GH_Goo&lt;T&gt; instead leaves Duplicate and IsValid for each goo type to implement.
        /// </summary>
        public IGH_Goo Duplicate() => (IGH_Goo)MemberwiseClone();
        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
        public abstract bool Write(GH_IWriter writer);
        public abstract bool Read(GH_IReader reader);
    }

    public partial class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override string TypeName => "Number";
        public override string ToString() => Value.ToString("0.######", CultureInfo.InvariantCulture);
        public override bool Write(GH_IWriter writer) { writer.SetDouble("Number", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetDouble("Number"); return true; }
    }

    public partial class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }
        public override string TypeName => "Text";
        public override bool Write(GH_IWriter writer) { writer.SetString("Text", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetString("Text"); return true; }
    }

    public partial class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override string TypeName => "Boolean";
        public override string ToString() => Value ? "True" : "False";
        public override bool Write(GH_IWriter writer) { writer.SetBoolean("Boolean", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetBoolean("Boolean"); return true; }
    }

    public partial class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }
        public override bool IsValid => !Value.IsEmpty;
        public override string TypeName => "Colour";
        public override string ToString() => Value.A == 255
            ? Value.R + "," + Value.G + "," + Value.B
            : Value.A + "," + Value.R + "," + Value.G + "," + Value.B;
        public override bool Write(GH_IWriter writer) { writer.SetDrawingColor("Colour", Value); return true; }
        public override bool Read(GH_IReader reader) { Value = reader.GetDrawingColor("Colour"); return true; }
    }

    /// <summary>Turns one kind of value into another, the way parameters accept what arrives on a wire.</summary>
    public static partial class GH_Convert
    {
        public static bool ToDouble(object data, out double value)
        {
            value = 0;
            data = Unwrap(data);
            switch (data)
            {
                case double d: value = d; return true;
                case int i: value = i; return true;
                case float f: value = f; return true;
                case decimal m: value = (double)m; return true;
                case bool b: value = b ? 1 : 0; return true;
                case string s: return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
                default: return false;
            }
        }

        public static bool ToColour(object data, out Color value)
        {
            value = Color.Empty;
            data = Unwrap(data);
            if (data is Color c) { value = c; return true; }
            if (data is int argb) { value = Color.FromArgb(argb); return true; }
            if (!(data is string s)) return false;
            var parts = s.Split(',').Select(p => p.Trim()).ToArray();
            var numbers = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i]) || numbers[i] < 0 || numbers[i] > 255) return false;
            if (numbers.Length == 3) { value = Color.FromArgb(numbers[0], numbers[1], numbers[2]); return true; }
            if (numbers.Length == 4) { value = Color.FromArgb(numbers[0], numbers[1], numbers[2], numbers[3]); return true; }
            return false;
        }

        public static bool ToString(object data, out string value)
        {
            value = data is IGH_Goo goo ? goo.ToString() : data == null ? null : Convert.ToString(data, CultureInfo.InvariantCulture);
            return value != null;
        }

        public static bool ToBoolean(object data, out bool value)
        {
            value = false;
            data = Unwrap(data);
            if (data is bool b) { value = b; return true; }
            if (data is string s) return bool.TryParse(s.Trim(), out value);
            if (ToDouble(data, out double d)) { value = d != 0; return true; }
            return false;
        }

        /// <summary>Wraps a plain value into the goo type asked for, or null when it cannot be had.</summary>
        public static IGH_Goo ToGoo(object data, Type gooType)
        {
            if (data != null && gooType.IsInstanceOfType(data)) return (IGH_Goo)data;
            if (gooType == typeof(GH_Number) || gooType == typeof(IGH_Goo) && Unwrap(data) is double)
                return ToDouble(data, out double d) ? new GH_Number(d) : null;
            if (gooType == typeof(GH_Colour) || gooType == typeof(IGH_Goo) && Unwrap(data) is Color)
                return ToColour(data, out Color c) ? new GH_Colour(c) : null;
            if (gooType == typeof(GH_Boolean) || gooType == typeof(IGH_Goo) && Unwrap(data) is bool)
                return ToBoolean(data, out bool b) ? new GH_Boolean(b) : null;
            if (gooType == typeof(GH_String) || gooType == typeof(IGH_Goo))
                return ToString(data, out string s) ? new GH_String(s) : null;
            return null;
        }

        static object Unwrap(object data) => data is IGH_Goo goo ? goo.ScriptVariable() : data;
    }
}

namespace Grasshopper.Kernel.Data
{
    public partial interface IGH_Structure
    {
        int DataCount { get; }
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    /// <summary>The data of a parameter, kept as one ordered list.</summary>
    public partial class GH_Structure<T> : IGH_Structure, GH_ISerializable where T : class, IGH_Goo
    {
        /// <summary>
        /// One flat list holds all the data, with no paths, so AllData, DataCount, Write and Read
        /// see a single sequence. Grasshopper's GH_Structure&lt;T&gt; instead keeps a tree of
        /// branches, each keyed by a GH_Path.
        /// </summary>
        readonly List<T> items = new List<T>();

        public int DataCount => items.Count;
        public void Append(T item) => items.Add(item);
        public void AppendRange(IEnumerable<T> range) => items.AddRange(range);
        public void Clear() => items.Clear();
        public IEnumerable<IGH_Goo> AllData(bool skipNulls) => items.Where(i => !skipNulls || i != null);
        public IList<T> Items => items.AsReadOnly();

        public bool Write(GH_IWriter writer)
        {
            writer.SetInt32("Count", items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null) continue;
                var chunk = writer.CreateChunk("Item", i);
                chunk.SetString("TypeName", items[i].GetType().FullName);
                items[i].Write(chunk);
            }
            return true;
        }

        public bool Read(GH_IReader reader)
        {
            items.Clear();
            int count = reader.GetInt32("Count");
            for (int i = 0; i < count; i++)
            {
                var chunk = reader.FindChunk("Item", i);
                if (chunk == null) { items.Add(null); continue; }
                var type = GH_TypeLookup.Find(chunk.GetString("TypeName"));
                if (type == null || !typeof(T).IsAssignableFrom(type))
                    throw new InvalidOperationException("The archive holds data of an unknown kind: " + chunk.GetString("TypeName"));
                var item = (T)Activator.CreateInstance(type);
                item.Read(chunk);
                items.Add(item);
            }
            return true;
        }
    }

    /// <summary>Finds a type by its full name in every loaded assembly, this one first.</summary>
    internal static class GH_TypeLookup
    {
        internal static Type Find(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            return typeof(GH_TypeLookup).Assembly.GetType(fullName)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }
    }
}
