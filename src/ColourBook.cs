/*
 * Keeps one shared colour library in memory, loading it on first use from a JSON file in the
 * runtime storage directory. If loading throws, the defaults are used instead, the unreadable file
 * is copied aside under a UTC timestamp suffix, and the error is reported in Rhino's command line.
 * Save writes the library back, clears the cached preview images and raises Changed. Use swaps the
 * in-memory library and clears the images without writing anything.
 */
using System;
using System.IO;
using Grasshopper;
using Rhino;

namespace Jalvolix
{
    internal static class ColourBook
    {
        private static ColourLibrary library;

        internal static event Action Changed;

        internal static string Path =>
            System.IO.Path.Combine(ShelfRuntime.Storage.DirectoryPath, "colours.jalvolix.json");

        internal static ColourLibrary Library
        {
            get
            {
                // Once set, the cached library is reused; only Use replaces it.
                if (library != null) return library;
                try
                {
                    library = ColourStore.Load(Path);
                }
                catch (Exception error)
                {
                    library = ColourLibrary.Defaults();
                    // Set an unreadable library aside so it is never silently replaced.
                    try
                    {
                        // The copy overwrites any existing file of that name, and a failed copy is
                        // ignored so the defaults are still returned.
                        File.Copy(Path, Path + ".unreadable-" + DateTime.UtcNow.ToString("yyyyMMddHHmmss"), true);
                    }
                    catch { }
                    RhinoApp.WriteLine("Jalvolix could not read its colour library and started from the defaults: " + error.Message);
                }
                return library;
            }
        }

        internal static void Save()
        {
            ColourStore.Save(Library, Path);
            ColourImages.Forget();
            // Copying the delegate first avoids a null call if the last handler unsubscribes
            // between the check and the call.
            var changed = Changed;
            if (changed != null) changed();
        }

        internal static void Use(ColourLibrary replacement)
        {
            library = replacement;
            ColourImages.Forget();
        }
    }
}
