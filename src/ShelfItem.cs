using System;
using System.Runtime.Serialization;

namespace Jalvolix
{
    /// <summary>
    /// One favorite on the shelf. Only DataMember fields are stored; IsGroup and IsRecipe are
    /// derived from which payload is present. Equality stays by reference, because the grid keys
    /// its cells by the item itself and two favorites may carry the same facts.
    /// </summary>
    [DataContract]
    public sealed class ShelfItem
    {
        [DataMember] public string Name;
        [DataMember] public string Notes;
        /// <summary>
        /// The component a plain favorite or a recipe inserts; for a group, the first icon.
        /// </summary>
        [DataMember] public Guid   ComponentId;
        [DataMember] public Guid   SecondIconId;
        [DataMember] public string GroupXml;
        /// <summary>
        /// The captured object's own settings, as an archive, so the recipe comes back configured.
        /// </summary>
        [DataMember] public string RecipeXml;
        /// <summary>
        /// The group's preferred ports, as chosen in its dialog, for a wire that reaches it.
        /// </summary>
        [DataMember] public int    InputIndex;
        [DataMember] public int    OutputIndex;

        public bool IsGroup  => !string.IsNullOrEmpty(GroupXml);
        public bool IsRecipe => !string.IsNullOrEmpty(RecipeXml);
    }
}
