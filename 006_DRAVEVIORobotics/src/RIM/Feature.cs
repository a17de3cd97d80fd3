using System;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class that represent a feature
    /// </summary>
    public sealed class Feature : IEquatable<Feature>
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class with combination of feature id and robot number.
        /// </summary>
        /// <param name="featureId">featureId</param>
        /// <param name="robotNumber">robotNumber</param> 
        /// <exception cref="InvalidRobotNumberException">robotNumber is not between 1 and 4</exception>  
        public Feature(string featureId,int robotNumber)
        {
            // Robot numbers are 1-based and allow at most four robots; 0 or 5 throws before any
            // property is set.
            if (robotNumber < 1 || robotNumber > 4)
            {
                throw new InvalidRobotNumberException("Robot number must be in between 1 to 4");
            }
            // A null featureId is not rejected here, but Equals and GetHashCode later call ToLower
            // on it and would throw.
            FeatureId = featureId;
            RobotNumber = robotNumber;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class with combination of feature id and robot number and display name.
        /// </summary>
        /// <param name="featureId">featureId</param>
        /// <param name="displayName">displayName</param> 
        /// <param name="robotNumber">robotNumber</param> 
        /// <exception cref="InvalidRobotNumberException">robotNumber is not between 1 and 4</exception> 
        public Feature(string featureId, string displayName, int robotNumber)
        {
            // Same 1 to 4 range check as the two-argument constructor.
            if (robotNumber < 1 || robotNumber > 4)
            {
                throw new InvalidRobotNumberException("Robot number must be in between 1 to 4");
            }

            FeatureId = featureId;
            RobotNumber = robotNumber;
            DisplayName = displayName;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the feature id.
        /// </summary>
        /// <value>
        /// The feature id.
        /// </value>
        public string FeatureId { get; set; }

        /// <summary>
        /// Gets the robot number.
        /// </summary>
        /// <value>
        /// The robot number.
        /// </value>
        public int RobotNumber { get; set; }

        /// <summary>
        /// Gets the display NAme.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other">other</paramref> parameter; otherwise, false.
        /// </returns>
        public bool Equals(Feature other)
        {
            // Feature ids compare case-insensitively with the invariant culture, so "Abc" and
            // "ABC" on the same robot are equal; DisplayName is not compared.
            return other != null && 
                FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) == other.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) 
                && this.RobotNumber == other.RobotNumber;
        }
        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Comparing exact types keeps Equals symmetric; the class is sealed, so only another
            // Feature can match.
            if (ReferenceEquals(null, obj)
                || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((Feature)obj);
        }
        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            // The hash lowercases the id the same way as Equals, so equal features land in the
            // same bucket. The properties have public setters, so changing FeatureId or
            // RobotNumber on a feature held in a HashSet or dictionary key loses it there.
            return (this.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode() ^ this.RobotNumber.GetHashCode());
        }
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Without a display name the text is the id and robot number, for example "X_2" for id
            // X on robot 2.
            if (string.IsNullOrEmpty(this.DisplayName))
            {
                return this.FeatureId + "_" + this.RobotNumber.ToString();
            }
            else
            {
                return this.DisplayName;
            }
        }
        #endregion
    }
}
