using System.Collections.Generic;

namespace OptionManager
{
    /// <summary>
    /// Pairs a product's installation path with its identity. Both properties are public and stay
    /// null until set.
    /// </summary>
    public class SystemProductInfo
    {
        public string ProductInstallationPath { get; set; }

        public ProductId ProductIdentity { get; set; }
    }

    /// <summary>
    /// This is the input for writing a System file. The selected features and the product info are
    /// fixed at construction. The path, name, serial number, type and option are filled in
    /// afterwards by the caller.
    /// </summary>
    public sealed class SystemFileProductInfo
    {
        /// <summary>
        /// Initializes a new instance of the SystemFileProductInfo class.
        /// </summary>
        /// <param name="productInfo">
        /// Options for the product being installed.
        /// </param>
        public SystemFileProductInfo(SystemProductInfo productInfo, ICollection<Feature> selectedFeatures)
        {
            // The collection reference is stored as given, not copied, so later changes made
            // through the caller's reference show up here. A null is stored as is.
            this.SelectedFeatures = selectedFeatures;
            this.ProductInfo = productInfo;
        }

        /// <summary>
        /// Gets or sets the absolute path of the System file.
        /// </summary>
        public string SystemFilePath { get; set; }

        /// <summary>
        /// Gets or sets the system name in the System file.
        /// </summary>
        public string SystemName { get; set; }

        /// <summary>
        /// Gets the list of selected features.
        /// </summary>
        public ICollection<Feature> SelectedFeatures { get; internal set; }

        /// <summary>
        /// Gets or sets the license serial number.
        /// </summary>
        public string LicenseSerialNumber { get; set; }

        /// <summary>
        /// Gets the specific product informatin.
        /// </summary>
        public SystemProductInfo ProductInfo { get; internal set; }

        /// <summary>
        /// Gets or sets the product type to be written in the System file.
        /// </summary>
        public string ProductType { get; set; }

        public RoboticsOption RoboticsOptionObject { get; set; }
    }

    /// <summary>
    /// Groups the features chosen for one product with that product's ID and description. Several
    /// of these make up KeyIdFileInputData.
    /// </summary>
    public sealed class ProductSelectedOptionsInfo
    {
        /// <summary>
        /// Initializes a new instance of the ProductSelectedOptionsInfo class.
        /// </summary>
        public ProductSelectedOptionsInfo(ICollection<Feature> selectedFeatures, ProductId pId, string productDescription)
        {  
                // The collection is stored by reference, not copied. The internal setters stop
                // code outside this assembly from replacing it, but not from changing its
                // contents.
                this.SelectedFeatures = selectedFeatures;
                this.Pid = pId;
                this.ProductDescription = productDescription;
        }

        /// <summary>
        /// Gets the list of selected features.
        /// </summary>
        public ICollection<Feature> SelectedFeatures
        { 
            get; 
            internal set;
        }

        /// <summary>
        /// Gets the Product Information for which the options have been selectd
        /// </summary>
        public ProductId Pid
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets the Product Description for which the options have been selectd
        /// </summary>
        public string ProductDescription
        { 
            get; 
            internal set; 
        }
    }

    /// <summary>
    /// This is the input for creating a KeyID file. There is one ProductSelectedOptionsInfo per
    /// product, and the output path and serial number are set after construction.
    /// </summary>
    public sealed class KeyIdFileInputData
    {
        /// <summary>
        /// Initializes a new instance of the KeyIdFileInputData class.
        /// </summary>
        /// <param name="prodSelectedOptionsInfo">products selected options info. </param>
        public KeyIdFileInputData(ICollection<ProductSelectedOptionsInfo> prodSelectedOptionsInfo)
        {
            // The per-product collection is kept by reference, and null is stored unchecked.
            this.ProdSelectedOptionsInfo = prodSelectedOptionsInfo;
        }

        /// <summary>
        /// Gets or sets the path used to store the new KeyID.
        /// </summary>
        public string KeyIdFilePath { get; set; }

        /// <summary>
        /// Gets the list of selected options info per product.
        /// </summary>
        public ICollection<ProductSelectedOptionsInfo> ProdSelectedOptionsInfo { get; internal set; }

        /// <summary>
        /// Gets or sets the license serial number.
        /// </summary>
        public string LicenseSerialNumber { get; set; }

        public string RobotWareVersion { get; set; }

        public RoboticsOption RoboticsOptionObject { get; set; }
    }

    /// <summary>
    /// This is the input for updating a settings file. Unlike the other input types, all four
    /// values, including the option, are fixed at construction for code outside this assembly.
    /// </summary>
    public sealed class SettingsFileInputData
    {
        /// <summary>
        /// Initializes a new instance of the SettingsFileInputData class.
        /// </summary>
        /// <param name="filePath">Specitys the path to the settings file for which the data is being passed to update the settings file.</param>
        /// <param name="selectedFeatures">Specifies the list of selected features for which the settings file is being updated.</param>
        ///<param name="productsInfo">ProductsInfo.</param>
        ///<param name="option">option.</param>
        public SettingsFileInputData(string filePath, ICollection<Feature> selectedFeatures, ICollection<ProductId> productsInfo, RoboticsOption option)
        {
            // No argument is validated. Null paths or collections pass through to whatever reads
            // this object.
            this.SettingsFilePath = filePath;
            this.SelectedFeatures = selectedFeatures;
            this.ProductsInfo = productsInfo;
            this.RoboticsOptionObject = option;
        }

        /// <summary>
        /// Gets the absolute path of the settings file.
        /// </summary>
        public string SettingsFilePath { get; internal set; }

        /// <summary>
        /// Gets the list of selected features.
        /// </summary>
        public ICollection<Feature> SelectedFeatures { get; internal set; }

        /// <summary>
        /// Gets the Robotics option.
        /// </summary>
        public RoboticsOption RoboticsOptionObject { get; internal set; }

        /// <summary>
        /// Gets the Product information list
        /// </summary>
        public ICollection<ProductId> ProductsInfo { get; internal set; }
    }
}
