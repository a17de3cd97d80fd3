/*
 * Identifies a feature for one robot. Equality and hashing compare FeatureId without regard to
 * case, using the invariant culture, and compare RobotNumber exactly, so instances can serve as
 * dictionary keys or set members.
 */
using System;
namespace OptionManager
{
	public sealed class Feature
	{
		private string _featureId;
		private int _robotNumber;
		private string _featureDisplayName;
		public string FeatureId
		{
			get
			{
				return _featureId;
			}
			set
			{
				_featureId = value;
			}
		}
		public int RobotNumber
		{
			get
			{
				return _robotNumber;
			}
			set
			{
				_robotNumber = value;
			}
		}
		public Feature()
		{
		}
		public string FeatureDisplayName
		{
			get
			{
				return _featureDisplayName;
			}
			set
			{
				_featureDisplayName = value;
			}
		}
		public Feature(string featureId, int robotNumber)
		{
			FeatureId = featureId;
			RobotNumber = robotNumber;
		}
		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return ConstantTable.qy(0) != 0;
			}
			Feature featureObj = (Feature)obj;
			// Both ids are lowercased, so a null FeatureId on either side throws
			// NullReferenceException. For example, "Abc"/1 and "ABC"/1 match, but "Abc"/2 does
			// not.
			if (FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == featureObj.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) && RobotNumber == featureObj.RobotNumber)
			{
				return ConstantTable.qy(1) != 0;
			}
			return ConstantTable.qy(0) != 0;
		}
		public override int GetHashCode()
		{
			// Lowercases the id the same way as Equals, so ids that differ only in case produce
			// the same hash.
			return FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode() ^ RobotNumber.GetHashCode();
		}
	}
}
