using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using GH_IO;
using GH_IO.Serialization;

namespace Jalvolix
{
    /// <summary>
    /// The data footprint of Grasshopper objects.
    /// </summary>
    public static class DataWeight
    {
        /// <summary>
        /// The size in bytes from which an object counts as heavy.
        /// </summary>
        public const long Heavy = 65536;

        // The count of data any kind of Grasshopper parameter holds, read by
        // reflection so the library does not have to name each one. A kind
        // without one counts zero.
        private static readonly Dictionary<Type, PropertyInfo> counts =
            new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// The data a component or parameter holds quite apart from its source,
        /// read from PersistentDataCount: for a parameter its own count, for a
        /// component the sum over its inputs.
        /// </summary>
        public static int Internalised(IGH_DocumentObject obj)
        {
            // A parameter reports its own count; only a component falls through to summing its
            // inputs.
            var param = obj as IGH_Param;
            if (param != null) return Count(param);

            var component = obj as IGH_Component;
            if (component == null) return 0;

            int items = 0;
            // Only inputs hold data apart from a source, so outputs are never counted here.
            foreach (var input in component.Params.Input)
                items += Count(input);
            return items;
        }

        private static int Count(IGH_Param param)
        {
            if (param == null) return 0;

            var kind = param.GetType();
            PropertyInfo property;
            // Types without a usable property are cached as null too, so each kind is looked up by
            // reflection only once.
            if (!counts.TryGetValue(kind, out property))
            {
                property = kind.GetProperty("PersistentDataCount",
                    BindingFlags.Public | BindingFlags.Instance);
                // A different property under the same name would not be a count.
                if (property != null && property.PropertyType != typeof(int))
                    property = null;
                counts[kind] = property;
            }
            if (property == null) return 0;

            // The type check above makes the cast hold; a getter that throws counts as zero rather
            // than failing the measurement.
            try { return (int)property.GetValue(param, null); }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Bytes: the size of an object as Grasshopper itself would write it.
        /// </summary>
        public static long Bytes(IGH_DocumentObject obj)
        {
            var chunk = new GH_LooseChunk("Object");
            // An object that declines to write is reported as zero bytes.
            if (!obj.Write(chunk)) return 0;
            return chunk.Serialize_Binary().Length;
        }

        /// <summary>
        /// Raw bytes: the serialised size of any Grasshopper data structure.
        /// An empty structure is zero.
        /// </summary>
        public static long Raw(IGH_Structure data)
        {
            var serialisable = data as GH_ISerializable;
            // Data that cannot serialise and empty data both read zero without building a chunk.
            if (serialisable == null || data.DataCount == 0) return 0;

            var chunk = new GH_LooseChunk("Data");
            // This writes the chunk's own binary form to a stream rather than using
            // Serialize_Binary as Bytes does.
            if (!serialisable.Write(chunk)) return 0;
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                chunk.Write(writer);
                // Flush so every written byte is in the stream before its length is read.
                writer.Flush();
                return stream.Length;
            }
        }

        /// <summary>
        /// Bytes of the data the object's outputs carry now: the sum over a
        /// component's outputs, or a parameter's own volatile data.
        ///
        /// On an object that has never been run it reads zero.
        /// </summary>
        public static long Flow(IGH_DocumentObject obj)
        {
            var component = obj as IGH_Component;
            if (component != null)
            {
                long sum = 0;
                // An output that fails to serialise is skipped, so the others still add to the
                // sum.
                foreach (var output in component.Params.Output)
                    try { sum += Raw(output.VolatileData); }
                    catch (Exception) { }
                return sum;
            }

            var param = obj as IGH_Param;
            if (param == null) return 0;
            try { return Raw(param.VolatileData); }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// Megabytes, written with the invariant culture.
        /// </summary>
        public static string Megabytes(long bytes)
        {
            // 524288 bytes gives "0.500", while 3145728 bytes gives "3.00".
            double mb = bytes / (1024.0 * 1024.0);
            // Small values need more precision to differ, large ones do not.
            string f = bytes < 1024 * 1024 ? "0.000" : "0.00";
            return mb.ToString(f, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a byte count the way a person reads one: bytes below a
        /// kilobyte, megabytes above one, and kilobytes between.
        /// </summary>
        public static string Describe(long bytes)
        {
            // 512 gives "512 B", 1536 gives "1.5 KB", and 1048576 gives "1.00 MB".
            if (bytes < 1024) return bytes + " B";
            // From 51 bytes short of a megabyte the kilobytes would round to "1024.0 KB".
            if (bytes >= 1024 * 1024 - 51) return Megabytes(Math.Max(bytes, 1024 * 1024)) + " MB";
            return (bytes / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + " KB";
        }

        /// <summary>
        /// The objects worth listing: the ones that internalise data, and the
        /// ones at least Heavy in size, still in the document. Every word of
        /// the query must appear in the name, nickname, category, subcategory
        /// or id. The heaviest come first.
        /// </summary>
        public static List<FinderEntry> Read(GH_Document doc, string query,
            IDictionary<Guid, FinderEntry> measured)
        {
            // A null document or map yields an empty list rather than an exception.
            if (doc == null || measured == null) return new List<FinderEntry>();

            // A null or blank query has no words, so every listed object matches. Only spaces
            // separate words.
            string[] words = (query ?? "").Split(new[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries);

            // The reference comparison drops entries whose object was removed, or replaced under
            // the same id, since it was measured.
            return measured.Values
                .Where(e => (e.Items > 0 || e.Bytes >= Heavy) &&
                            doc.FindObject(e.Object.InstanceGuid, true) == e.Object)
                .Where(e => words.All(word => (e.Name
                    + " " + e.NickName
                    + " " + e.Object.Category
                    + " " + e.Object.SubCategory
                    + " " + e.Object.InstanceGuid.ToString()
                    ).IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderByDescending(e => e.Bytes).ThenBy(e => e.Name)
                .ToList();
        }

        /// <summary>
        /// Every object that serialises, groups aside, measured once.
        /// </summary>
        public static Dictionary<Guid, FinderEntry> Measure(GH_Document doc)
        {
            var measured = new Dictionary<Guid, FinderEntry>();
            if (doc == null) return measured;

            foreach (var o in doc.Objects)
            {
                // Groups are never measured or listed.
                if (o is GH_Group) continue;
                long size;
                // An object whose serialisation throws is left out entirely rather than listed at
                // zero.
                try { size = Bytes(o); }
                catch (Exception) { continue; }
                // Entries are keyed by instance id, so a repeated id keeps only the last object.
                measured[o.InstanceGuid] = new FinderEntry {
                    Object = o, Bytes = size, Items = Internalised(o),
                    Flow = Flow(o), Weighed = true
                };
            }
            return measured;
        }
    }

}
