/*
 * Holds the settings for one product install, which callers fill in through its properties.
 */
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    public sealed class InstallProductContext
    {
        public InstallProductContext()
        {
            // Starting with an empty list lets callers add package names straight away without a
            // null check.
            ProductPackages = new List<string>();
        }

        public ProductId ProductIdentity {get;set;}

        public string ProductManifestFilePath { get; set; }

        public ICollection<string> ProductPackages {get;set;}

        public ProductType ProductInstallType {get;set;}

        public string ProductPackagesPath { get; set; }
    }
}
