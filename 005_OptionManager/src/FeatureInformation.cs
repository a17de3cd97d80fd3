/*
 * Reads a product manifest's XML into one FeatureInformation per feature element, in document
 * order. Each entry point gets an iterator over feature elements and hands every node to
 * ParseFeature. ParseFeature reads the attributes into a new instance, applies usage bounds that
 * depend on the classification, and then collects the child id/key pairs through ParseFeatureData.
 * Attribute and element names come from StringTable. GetFeatures walks the same kind of node list
 * but returns only the id attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Globalization;
using System.Linq;
namespace OptionManager
{
	public class FeatureInformation
	{
		private string _id;
		private string _name;
		private bool _isRequiredLicense;
		private bool _isInternal;
		private bool _isSelectionLocked;
		private bool _isDefaultSelected;
		/// <summary>
		/// Null means the manifest gave no bound; ParseFeature may fill it in from the
		/// classification.
		/// </summary>
		private int? _minimumUsage;
		private int? _maximumUsage;
		private FeatureType _classification;
		/// <summary>
		/// Starts empty so an instance never exposes null; ParseFeature replaces it with the parsed
		/// list.
		/// </summary>
		private ICollection<FeatureData> _featureIdKeyData = new List<FeatureData>();
		public string Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public bool IsRequiresLicense
		{
			get
			{
				return _isRequiredLicense;
			}
			set
			{
				_isRequiredLicense = value;
			}
		}
		public bool IsInternal
		{
			get
			{
				return _isInternal;
			}
			set
			{
				_isInternal = value;
			}
		}
		public bool IsSelectionLocked
		{
			get
			{
				return _isSelectionLocked;
			}
			set
			{
				_isSelectionLocked = value;
			}
		}
		public bool isDefaultSelected
		{
			get
			{
				return _isDefaultSelected;
			}
			set
			{
				_isDefaultSelected = value;
			}
		}
		public int? MinimumUsage
		{
			get
			{
				return _minimumUsage;
			}
			set
			{
				_minimumUsage = value;
			}
		}
		public int? MaximumUsage
		{
			get
			{
				return _maximumUsage;
			}
			set
			{
				_maximumUsage = value;
			}
		}
		public FeatureType Classification
		{
			get
			{
				return _classification;
			}
			set
			{
				_classification = value;
			}
		}
		public IEnumerable<FeatureData> FeatureIdKeyData
		{
			get
			{
				return _featureIdKeyData;
			}
		}
		/// <summary>
		/// Private, so instances are created only by ParseFeature; both usage bounds start as null.
		/// </summary>
		private FeatureInformation()
		{
			MinimumUsage = default(int?);
			MaximumUsage = default(int?);
		}
		public static IEnumerable<FeatureInformation> GetFeatureInformation(string productManifestFilePath)
		{
			List<FeatureInformation> list = new List<FeatureInformation>();
			// The path is relative to the document root, so only feature elements directly under a
			// root PackDescriptor are read. If nothing matches, the result is an empty list.
			XPathNodeIterator xPathNodeIterator = Utility.ReadXmlFile(productManifestFilePath).CreateNavigator().Select("PackDescriptor/Feature");
			try
			{
				while (xPathNodeIterator.MoveNext())
				{
					list.Add(ParseFeature(xPathNodeIterator.Current));
				}
			}
			finally
			{
				// Runs even when parsing throws, and disposes the iterator only if it implements
				// IDisposable.
				IDisposable disposable = xPathNodeIterator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return list;
		}
		public static IEnumerable<FeatureInformation> GetFeatureInformation(MemoryStream productManifest)
		{
			List<FeatureInformation> list = new List<FeatureInformation>();
			// Parses the same way as the file-path overload, but the manifest comes from a stream
			// passed to Utility.ReadXmlFile.
			XPathNodeIterator xPathNodeIterator = Utility.ReadXmlFile(productManifest).CreateNavigator().Select("PackDescriptor/Feature");
			try
			{
				while (xPathNodeIterator.MoveNext())
				{
					list.Add(ParseFeature(xPathNodeIterator.Current));
				}
			}
			finally
			{
				IDisposable disposable = xPathNodeIterator as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
			return list;
		}
		/// <summary>
		/// Takes a node list that has already been selected, so the caller decides which elements
		/// count as features.
		/// </summary>
		internal static IEnumerable<FeatureInformation> GetFeatureInformation(XPathNodeIterator featureXmlNodeList)
		{
			List<FeatureInformation> list = new List<FeatureInformation>();
			IEnumerator enumerator = featureXmlNodeList.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					list.Add(ParseFeature((XPathNavigator)enumerator.Current));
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
		private static bool ParseFlag(string value)
		{
			// Lowercases the text with a culture built from table values, then compares it with
			// one fixed table string. The flag depends only on whether they are equal, so every
			// other value gives the same result.
			return ((value.ToLower(new CultureInfo(StringTable.qv(13657), ConstantTable.qy(0) != 0)) == StringTable.qv(13663)) ? ConstantTable.qy(1) : ConstantTable.qy(0)) != 0;
		}
		private static int ParseUsage(string value)
		{
			// Convert.ToInt16 limits accepted values to -32768..32767 even though the result is
			// widened to int. For example, "40000" throws OverflowException and "abc" throws
			// FormatException.
			return (int)Convert.ToInt16(value.ToLower(new CultureInfo(StringTable.qv(13657), ConstantTable.qy(0) != 0)));
		}
		private static FeatureInformation ParseFeature(XPathNavigator navigator)
		{
			FeatureInformation featureInformation = new FeatureInformation();
			// GetAttribute returns an empty string for a missing attribute, so Id and Name are
			// never null here.
			featureInformation.Id = navigator.GetAttribute(StringTable.qv(13388), "");
			featureInformation.Name = navigator.GetAttribute(StringTable.qv(13504), "");
			string requiresLicense = navigator.GetAttribute(StringTable.qv(13673), "");
			// An empty or missing flag attribute leaves the field at its bool default, false.
			if (!string.IsNullOrEmpty(requiresLicense))
			{
				featureInformation.IsRequiresLicense = ParseFlag(requiresLicense);
			}
			string isInternal = navigator.GetAttribute(StringTable.qv(13650), "");
			if (!string.IsNullOrEmpty(isInternal))
			{
				featureInformation.IsInternal = ParseFlag(isInternal);
			}
			string selectionLocked = navigator.GetAttribute(StringTable.qv(13647), "");
			if (!string.IsNullOrEmpty(selectionLocked))
			{
				featureInformation.IsSelectionLocked = ParseFlag(selectionLocked);
			}
			string defaultSelected = navigator.GetAttribute(StringTable.qv(14001), "");
			if (!string.IsNullOrEmpty(defaultSelected))
			{
				featureInformation.isDefaultSelected = ParseFlag(defaultSelected);
			}
			// Bounds given in the manifest are stored before the classification is examined, so
			// the second classification branch can keep them.
			string minimumUsage = navigator.GetAttribute(StringTable.qv(13987), "");
			if (!string.IsNullOrEmpty(minimumUsage))
			{
				featureInformation.MinimumUsage = new int?(ParseUsage(minimumUsage));
			}
			string maximumUsage = navigator.GetAttribute(StringTable.qv(13982), "");
			if (!string.IsNullOrEmpty(maximumUsage))
			{
				featureInformation.MaximumUsage = new int?(ParseUsage(maximumUsage));
			}
			string featureType = navigator.GetAttribute(StringTable.qv(13372), "");
			// Contains matches substrings, and this test runs first. A type value that matches
			// both table strings therefore takes this branch, which overwrites any manifest bounds
			// with fixed ConstantTable values.
			if (featureType.Contains(StringTable.qv(13363)))
			{
				featureInformation.Classification = (FeatureType)ConstantTable.qy(0);
				featureInformation.MinimumUsage = new int?(ConstantTable.qy(1));
				featureInformation.MaximumUsage = new int?(ConstantTable.qy(1));
			}
			else if (featureType.Contains(StringTable.qv(13352)))
			{
				// This branch fills in only the bounds the manifest left null; a feature with only
				// a maximum attribute keeps that maximum and gets a default minimum. If neither
				// branch matches, Classification stays default(FeatureType) and the bounds stay as
				// parsed.
				featureInformation.Classification = (FeatureType)ConstantTable.qy(1);
				if (!featureInformation.MinimumUsage.HasValue)
				{
					featureInformation.MinimumUsage = new int?(ConstantTable.qy(1));
				}
				if (!featureInformation.MaximumUsage.HasValue)
				{
					featureInformation.MaximumUsage = new int?(ConstantTable.qy(5));
				}
			}
			// Child id/key elements are selected relative to this feature node.
			featureInformation._featureIdKeyData = ParseFeatureData(navigator.Select(StringTable.qv(13965)));
			return featureInformation;
		}
		/// <summary>
		/// Builds one FeatureData per matched node, in document order. A missing id or key
		/// attribute becomes an empty string, and duplicates are kept.
		/// </summary>
		private static ICollection<FeatureData> ParseFeatureData(XPathNodeIterator featureDataXmlNodeList)
		{
			List<FeatureData> list = new List<FeatureData>();
			IEnumerator enumerator = featureDataXmlNodeList.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					XPathNavigator navigator = (XPathNavigator)enumerator.Current;
					string id = navigator.GetAttribute(StringTable.qv(13388), "");
					string key = navigator.GetAttribute(StringTable.qv(14064), "");
					FeatureData featureData = new FeatureData();
					featureData.Id = id;
					featureData.Key = key;
					list.Add(featureData);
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
		/// <summary>
		/// Returns the ids of all the manifest's features.
		/// </summary>
		internal static IEnumerable<string> GetFeatures(IXPathNavigable productManifest)
		{
			return GetFeatures(productManifest.CreateNavigator().Select(Constants.ALLFEATURESPATH));
		}
		/// <summary>
		/// A null node list throws ArgumentException before any work is done. Each matched node
		/// adds its id attribute (empty when absent), keeping order and duplicates.
		/// </summary>
		internal static IEnumerable<string> GetFeatures(XPathNodeIterator featureXmlNodeList)
		{
			if (featureXmlNodeList == null)
			{
				throw new ArgumentException(StringTable.qv(14068));
			}
			List<string> list = new List<string>();
			IEnumerator enumerator = featureXmlNodeList.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					XPathNavigator navigator = (XPathNavigator)enumerator.Current;
					list.Add(navigator.GetAttribute(StringTable.qv(13388), ""));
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
	}
}
