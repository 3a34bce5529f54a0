namespace Jalvolix
{
    /// <summary>
    /// What the explain dialog asks to be drawn onto the canvas. Kept apart from the settings, so
    /// Apply draws what is ticked now, even before the choice has been saved.
    /// </summary>
    public sealed class ExplainOptions
    {
        /// <summary>The language of the scribbles and the notes panel.</summary>
        public Language Language;
        /// <summary>Outline each part with a coloured group.</summary>
        public bool Groups;
        /// <summary>Write each part's summary in a scribble beside it.</summary>
        public bool Scribbles;
        /// <summary>Put the whole notes into a panel left of the definition.</summary>
        public bool Panel;
        /// <summary>A part that already is one of the user's own groups gets no second outline.</summary>
        public bool KeepGroups;
        /// <summary>Only the selection was read, as the dialog was set when Apply was pressed.</summary>
        public bool Selection;
    }
}
