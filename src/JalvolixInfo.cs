/*
 * Describes the plugin assembly to Grasshopper by name, description, id and icon, and runs the
 * shelf runtime's setup before loading goes on.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace Jalvolix
{
    public sealed class JalvolixInfo : GH_AssemblyInfo
    {
        public override string Name => "Jalvolix";
        public override string Description => "Your favorites, recipes and tools, one wire away.";
        /// <summary>
        /// Grasshopper uses this fixed id to tell plugins apart, so it must stay unchanged.
        /// </summary>
        public override Guid Id => new Guid("0b6a3316-b9de-4441-8c44-2b893cf33731");
        public override string AuthorName => "Alex Example";
        public override string AuthorContact => "";
        public override string Version => "1.3.0";
        public override Bitmap Icon => ShelfRuntime.Icon;
    }

    public sealed class Priority : GH_AssemblyPriority
    {
        public override GH_LoadingInstruction PriorityLoad()
        {
            ShelfRuntime.Initialize();
            // Proceed lets Grasshopper carry on loading this assembly.
            return GH_LoadingInstruction.Proceed;
        }
    }
}
