/*
 * Parses feature references inside category groups, in mutual recursion with GroupInformation.
 * Each feature element becomes a GroupFeatureInformation, whose nested group elements are parsed
 * by GroupInformation.GetCategoryGroups. That method in turn calls back here for the features of
 * those groups. The caller's categoryFeatures collection is shared through the whole walk and
 * receives every feature id encountered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.XPath;
namespace OptionManager
{
	public class GroupFeatureInformation
	{
		private string _id;
		private ICollection<GroupInformation> _groups;
		public string Id
		{
			get
			{
				return _id;
			}
			internal set
			{
				_id = value;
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
		internal static ICollection<GroupFeatureInformation> ParseGroupFeatures(XPathNodeIterator groupXmlNodeList, ICollection<string> categoryFeatures)
		{
			List<GroupFeatureInformation> list = new List<GroupFeatureInformation>();
			IEnumerator enumerator = groupXmlNodeList.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					XPathNavigator navigator = (XPathNavigator)enumerator.Current;
					GroupFeatureInformation groupFeatureInformation = new GroupFeatureInformation();
					PopulateGroupFeature(groupFeatureInformation, navigator, categoryFeatures);
					list.Add(groupFeatureInformation);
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
		private static void PopulateGroupFeature(GroupFeatureInformation groupFeatureInformation, XPathNavigator navigator, ICollection<string> categoryFeatures)
		{
			groupFeatureInformation.Id = navigator.GetAttribute(StringTable.qv(13388), "");
			// The id is added before the nested groups are parsed, so ids arrive in pre-order: a
			// feature's id comes before the ids of features beneath it. How duplicates are handled
			// depends on the collection the caller passes in.
			categoryFeatures.Add(groupFeatureInformation.Id);
			groupFeatureInformation.Groups = GroupInformation.GetCategoryGroups(navigator.Select(StringTable.qv(13358)), categoryFeatures);
		}
	}
}
