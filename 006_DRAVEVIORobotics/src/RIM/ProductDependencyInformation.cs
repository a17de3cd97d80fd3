using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Container class for product dependency information.
    /// </summary>
    public sealed class ProductDependencyInformation
    { 
        /// <summary>
        /// Gets the Product Id.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets the Product name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the maximum version.
        /// </summary>
        public string MaxVersion { get; internal set; }

        /// <summary>
        /// Gets the minimum version.
        /// </summary>
        public string MinVersion { get; internal set; }

        /// <summary>
        /// Gets the publisher name.
        /// </summary>
        public string Publisher { get; internal set; }

        /// <summary>
        /// Gets the type of the product.
        /// </summary>
        public ProductType ProductType { get; internal set; }

        /// <summary>
        /// Gets or sets the support platform types.
        /// </summary>
        /// <value>
        /// The platform types.
        /// </value>
        public ICollection<PlatformType> PlatformTypes { get; set; }

        public ProductDependencyInformation()
        {
            // PlatformTypes starts empty, not null, but its public setter lets a caller replace
            // it, including with null.
            PlatformTypes = new List<PlatformType>();
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Each version bound appears only when it is set, for example Id "P" with MinVersion
            // "1.0" and no MaxVersion gives "P Min: 1.0".
            string min = !string.IsNullOrEmpty(this.MinVersion) ? " Min: " + this.MinVersion : string.Empty;
            string max = !string.IsNullOrEmpty(this.MaxVersion) ? " Max: " + this.MaxVersion : string.Empty;
            // A non-empty Name takes the place of the id and both versions.
            return string.IsNullOrEmpty(this.Name) ? (this.Id + min + max) : this.Name;
        }
    }
}
