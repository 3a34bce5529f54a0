/*
 * Holds one titled shelf section, serialised by data contract, with its items kept in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Jalvolix
{
    [DataContract]
    public sealed class ShelfSection
    {
        [DataMember] public Guid   Id    = Guid.NewGuid();
        [DataMember] public string Title = "Favorites";
        [DataMember] public List<ShelfItem> Items = new List<ShelfItem>();

        /// <summary>
        /// An empty section reports false here, although All on an empty list alone would return
        /// true.
        /// </summary>
        public bool HoldsGroups => Items.Count > 0 && Items.All(i => i.IsGroup);
        public override string ToString() => Title;
    }
}
