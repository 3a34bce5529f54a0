using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace Jalvolix
{
    /// <summary>
    /// One stop of a gradient: a fractional position and an ARGB colour.
    /// </summary>
    [DataContract]
    public sealed class GradientStop
    {
        [DataMember] public double Position;
        [DataMember] public int Argb;
        /// <summary>
        /// Argb holds alpha too, so the Colour property round-trips transparency.
        /// </summary>
        public Color Colour { get { return Color.FromArgb(Argb); } set { Argb = value.ToArgb(); } }
    }

    /// <summary>
    /// A gradient is a colour track with a fractional position for each
    /// stop. Stops are held in ascending position.
    /// </summary>
    [DataContract]
    public sealed class GradientEntry
    {
        // DataContractJsonSerializer ignores the field initialisers, so reset
        // the members before reading; members present in the record then
        // overwrite these defaults.
        [OnDeserializing]
        private void Fresh(StreamingContext context)
        {
            // Without this, a record with no Stops member would leave Stops null and fail in Copy
            // and the sampling code.
            Name = ""; Source = ""; Linear = true;
            Stops = new List<GradientStop>();
        }

        public GradientEntry Copy()
        {
            var copy = new GradientEntry { Name = Name, Source = Source, Linear = Linear };
            foreach (var stop in Stops)
                copy.Stops.Add(new GradientStop { Position = stop.Position, Argb = stop.Argb });
            return copy;
        }

        [DataMember] public string Name = "";
        [DataMember] public string Source = "";
        [DataMember] public bool Linear = true;
        [DataMember] public List<GradientStop> Stops = new List<GradientStop>();

        // "Name · Source" when a source was recorded, otherwise the name.
        public string Title
        {
            // A null Source would throw here; the initialiser and Fresh both set it to empty.
            get { return Source.Length == 0 ? Name : Name + " · " + Source; }
        }
    }
}
