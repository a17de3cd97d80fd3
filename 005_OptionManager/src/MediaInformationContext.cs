/*
 * Carries a feature id, robot package name, platform list and package digest; all setters are
 * internal.
 */
using System.Collections.Generic;
namespace OptionManager
{
	public class MediaInformationContext
	{
		private string _featureId;
		private string _robotPackageName;
		private ICollection<Platform> _platformTypes;
		private string _packageDigest;
		public string FeatureId
		{
			get
			{
				return _featureId;
			}
			internal set
			{
				_featureId = value;
			}
		}
		public string RobotPackageName
		{
			get
			{
				return _robotPackageName;
			}
			internal set
			{
				_robotPackageName = value;
			}
		}
		public ICollection<Platform> PlatformTypes
		{
			get
			{
				return _platformTypes;
			}
			internal set
			{
				_platformTypes = value;
			}
		}
		public string PackageDigest
		{
			get
			{
				return _packageDigest;
			}
			internal set
			{
				_packageDigest = value;
			}
		}
		public MediaInformationContext()
		{
			// Starts empty so PlatformTypes is non-null until internal code replaces it; the list
			// itself can still be modified.
			PlatformTypes = new List<Platform>();
		}
	}
}
