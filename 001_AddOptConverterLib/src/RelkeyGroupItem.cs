/*
 * One option line of a group: its display name, dat filename, raw constraints and optional
 * subgroup reference, plus a back-link to the owning group.
 */
using System.Collections.Generic;

namespace AddOptConverterLib
{
    public class RelkeyGroupItem
    {        
        readonly RelkeyGroup group;

        readonly Dictionary<string, object> customPropertiesDictionary = new Dictionary<string, object>();
        public RelkeyGroupItem(string displayName, RelkeyGroup group)
        {            
            DisplayName = displayName;
            this.group = group;
        }
        public string DisplayName { get; set; }
        public RelkeyGroup ParentGroup => group;
        public string DatFilename { get; set; }

        /// <summary>
        /// Any DatFilename other than "void", including null, counts as a feature; IsGroup is true
        /// only for "void".
        /// </summary>
        public bool IsFeature => DatFilename != "void";

        public bool IsGroup => !IsFeature;

        public string SubGroupRefenceId { get; set; }

        public bool HasSubGroup => !string.IsNullOrEmpty(SubGroupRefenceId);
        public RelkeyGroupItemConstraints Constraints { get; set; }

        public Dictionary<string, object> CustomPropertiesDictionary => customPropertiesDictionary;
    }
}
