/*
 * Builds a tree of named category groups from XML, where each group holds nested groups and
 * feature references. GetCategoryGroups and ParseGroup recurse through nested group elements and
 * call GroupFeatureInformation.ParseGroupFeatures for features. The same categoryFeatures
 * collection is passed all the way down, so it gathers feature ids from the whole tree, and
 * recursion depth follows the XML nesting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
namespace OptionManager
{
	public class GroupInformation
	{
		private string _name;
		private ICollection<GroupInformation> _groups;
		private ICollection<GroupFeatureInformation> _groupFeatures;
		public string Name
		{
			get
			{
				return _name;
			}
			internal set
			{
				_name = value;
			}
		}
		public ICollection<GroupInformation> Groups
		{
			get
			{
				return _groups;
			}
			internal set
			{
				_groups = value;
			}
		}
		public ICollection<GroupFeatureInformation> Features
		{
			get
			{
				return _groupFeatures;
			}
			internal set
			{
				_groupFeatures = value;
			}
		}
		/// <summary>
		/// Empty lists keep Groups and Features non-null for instances created directly; ParseGroup
		/// replaces both.
		/// </summary>
		public GroupInformation()
		{
			Groups = new List<GroupInformation>();
			Features = new List<GroupFeatureInformation>();
		}
		internal static ICollection<GroupInformation> GetCategoryGroups(XPathNodeIterator categoryGroupsGroupXmlNodeList, ICollection<string> categoryFeatures)
		{
			List<GroupInformation> list = new List<GroupInformation>();
			IEnumerator enumerator = categoryGroupsGroupXmlNodeList.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					list.Add(ParseGroup((XPathNavigator)enumerator.Current, categoryFeatures));
				}
			}
			finally
			{
				IDisposable disposable = enumerator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return list;
		}
		private static GroupInformation ParseGroup(XPathNavigator navigator, ICollection<string> categoryFeatures)
		{
			// Object initializers run in the order written, so feature ids from nested groups
			// reach categoryFeatures before this group's own features.
			return new GroupInformation
			{
				Name = navigator.GetAttribute(StringTable.qv(13504), ""),
				Groups = GetCategoryGroups(navigator.Select(StringTable.qv(13358)), categoryFeatures),
				Features = GroupFeatureInformation.ParseGroupFeatures(navigator.Select(StringTable.qv(13377)), categoryFeatures)
			};
		}
	}
}
