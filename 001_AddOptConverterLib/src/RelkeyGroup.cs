/*
 * Collects the items read for one relkey group. A group with a SubGroupId is a subgroup, reached
 * from the items that name it; ParentItems lists those items once the reader links them.
 */
using System.Collections.Generic;

namespace AddOptConverterLib
{
    public class RelkeyGroup
    {
        readonly List<RelkeyGroupItem> items = new List<RelkeyGroupItem>();

        public RelkeyGroup()
        {            
        }

        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string SubGroupId { get; set; }

        public void AddItem(RelkeyGroupItem item)
        {
            items.Add(item);
        }

        public bool IsSubGroup => !IsMainGroup;

        /// <summary>
        /// A null or empty SubGroupId marks a main group; IsSubGroup is its exact complement.
        /// </summary>
        public bool IsMainGroup => string.IsNullOrEmpty(SubGroupId);

        public bool HasItems => items.Count > 0;

        public List<RelkeyGroupItem> Items => items;
        
        public bool IsSynthesized { get; set; }

        public string GroupName { get; set; }

        readonly List<RelkeyGroupItem> parentItems = new List<RelkeyGroupItem>();

        public bool HasParentItems()
        {
            return parentItems.Count > 0;
        }

        /// <summary>
        /// Null is ignored, so main groups linked without a parent keep an empty list. An item is
        /// recorded once even if it is linked repeatedly.
        /// </summary>
        public void AddParent(RelkeyGroupItem parentItem)
        {
            if (parentItem == null)
                return;

            if (!parentItems.Contains(parentItem))
            {
                parentItems.Add(parentItem);
            }
        }

        public List<RelkeyGroupItem> ParentItems => parentItems;
    }
}
