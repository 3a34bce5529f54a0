using System.Drawing;
using System.Runtime.Serialization;

namespace Jalvolix
{
    /// <summary>
    /// One colour in the library: its ARGB value and the name it is filed
    /// under.
    /// </summary>
    [DataContract]
    public sealed class ColourEntry
    {
        /// <summary>
        /// Stored as signed ARGB; opaque colours are negative numbers in the JSON.
        /// </summary>
        [DataMember] public int Argb;
        [DataMember] public string Name = "";

        public Color Colour { get { return Color.FromArgb(Argb); } set { Argb = value.ToArgb(); } }
    }
}
