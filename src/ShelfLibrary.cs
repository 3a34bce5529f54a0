using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Jalvolix
{
    /// <summary>
    /// The whole shelf as it is saved. A shelf written before the catalogue existed has no
    /// CatalogRevision and reads as 0, so it still gains the catalogue's entries.
    /// </summary>
    [DataContract]
    public sealed class ShelfLibrary
    {
        [DataMember] public List<ShelfSection> Sections = new List<ShelfSection>();
        [DataMember] public int CatalogRevision;

        /// <summary>
        /// Deserialisation skips the constructor, so a file without Sections would leave the
        /// list null; it starts empty here instead.
        /// </summary>
        [OnDeserializing]
        private void Fresh(StreamingContext context)
        {
            Sections = new List<ShelfSection>();
        }
    }
}
