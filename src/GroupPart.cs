using System;
using System.Drawing;

namespace Jalvolix
{
    /// <summary>
    /// One kind of object inside a saved group, offered as an icon choice. ToString gives the
    /// name, because the icon pickers list the part itself.
    /// </summary>
    internal sealed class GroupPart
    {
        public Guid   ComponentId;
        public string Name;
        public Image  Icon;
        public bool   IsComponent;

        public override string ToString() => Name;
    }
}
