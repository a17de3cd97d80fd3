using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace OptionManager
{
    /// <summary>
    /// A manifest category: its name, the kind of features it lists, its group tree and every
    /// feature id found in that tree.
    /// </summary>
    public class CategoryInformation
    {
        /// <summary>
        /// Category name.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Kind of feature ids the category lists.
        /// </summary>
        public CategoryFeaturesType CategoryFeaturesType { get; internal set; }

        /// <summary>
        /// Top-level groups of the category.
        /// </summary>
        public ICollection<GroupInformation> Groups { get; internal set; }

        /// <summary>
        /// Every feature id in the group tree, in the order the groups are parsed.
        /// </summary>
        public ICollection<string> CategoryFeatures { get; internal set; }

        /// <summary>
        /// The collections start empty.
        /// </summary>
        public CategoryInformation()
        {
            Groups = new List<GroupInformation>();
            CategoryFeatures = new List<string>();
        }

        /// <summary>
        /// Parses one category per node: the Name and FeaturesType attributes and the Group children.
        /// </summary>
        internal static IEnumerable<CategoryInformation> GetCategoryInformation(XPathNodeIterator categoryXmlNodeList)
        {
            List<CategoryInformation> list = new List<CategoryInformation>();
            foreach (XPathNavigator navigator in categoryXmlNodeList)
            {
                CategoryInformation category = new CategoryInformation();
                category.Name = navigator.GetAttribute("Name", "");
                category.CategoryFeaturesType = string.Equals(navigator.GetAttribute("FeaturesType", ""), CategoryFeaturesType.ContainsProductIds.ToString(), StringComparison.OrdinalIgnoreCase)
                    ? CategoryFeaturesType.ContainsProductIds : CategoryFeaturesType.ContainsOptionIds;
                category.Groups = GroupInformation.GetCategoryGroups(navigator.Select("Group"), category.CategoryFeatures);
                list.Add(category);
            }
            return list;
        }
    }
}
