using System;
using System.IO;
using System.Runtime.Serialization.Json;

namespace Jalvolix
{
    public static class ColourStore
    {
        // A missing file starts from defaults; a present but invalid library
        // is an error rather than a silent reset.
        public static ColourLibrary Load(string path)
        {
            if (!File.Exists(path)) return ColourLibrary.Defaults();
            // Read validates the library, so a corrupt or hand-edited file throws here instead of
            // loading partially.
            using (var stream = File.OpenRead(path)) return Read(stream);
        }

        public static ColourLibrary Read(Stream stream)
        {
            var serializer = new DataContractJsonSerializer(typeof(ColourLibrary));
            var library = (ColourLibrary)serializer.ReadObject(stream);
            // ReadObject returns null for a JSON "null" document; that is treated as bad data, not
            // as an empty library.
            if (library == null) throw new InvalidDataException("The colour library is empty.");
            library.Validate();
            return library;
        }

        // Writes to a temporary file first and then swaps it in, keeping the
        // previous file as a .bak copy.
        public static void Save(ColourLibrary library, string path)
        {
            // The full path gives a bare file name its folder, the current one.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            // A unique temporary name per call keeps two concurrent saves from writing into the
            // same file.
            string temp = path + ".tmp-" + Guid.NewGuid().ToString("N");

            try
            {
                using (var stream = File.Create(temp))
                {
                    var serializer = new DataContractJsonSerializer(typeof(ColourLibrary));
                    serializer.WriteObject(stream, library);
                }

                // File.Replace needs the destination to exist, so the first save falls back to a
                // plain move.
                if (File.Exists(path))
                    File.Replace(temp, path, path + ".bak");
                else
                    File.Move(temp, path);
            }
            finally
            {
                // On success the temporary file has been consumed; this only removes a partial
                // file left by a failed write or swap.
                if (File.Exists(temp)) File.Delete(temp);
            }
        }
    }
}
