/*
 * Holds one id and key pair read from a feature's child element; the setters are internal.
 */
using System.Xml.XPath;
namespace OptionManager
{
	public sealed class FeatureData
	{
		private string _id;
		private string _key;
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
		public string Key
		{
			get
			{
				return _key;
			}
			internal set
			{
				_key = value;
			}
		}
	}
}
