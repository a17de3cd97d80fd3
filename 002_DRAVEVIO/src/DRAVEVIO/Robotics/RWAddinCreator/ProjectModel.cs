namespace DRAVEVIO.Robotics.RWAddinCreator
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using System.Xml.Linq;
    using DRAVEVIO.Robotics.Packaging;
    using SoldeVex;

    /// <summary>
    /// An add-in project (.rpkproj): the product manifest and the files to pack. The file reads
    /// <code>
    /// &lt;RpkProject&gt;
    ///   &lt;ProductManifest ProductManifestVersion="2.0"&gt;
    ///     &lt;Product Identity="open.myaddin" Name="MyAddin" Type="AddIn" Version="1.0.0" VersionName="1.0.0" /&gt;
    ///     &lt;Package&gt;&lt;PackageReference Id="open.myaddin_1.0.0.rpk" /&gt;&lt;/Package&gt;
    ///   &lt;/ProductManifest&gt;
    ///   &lt;File Path="payload/readme.txt" /&gt;
    /// &lt;/RpkProject&gt;
    /// </code>
    /// File paths are relative to the project folder (or absolute).
    /// </summary>
    public class ProjectModel
    {
        /// <summary>
        /// Loads a project file.
        /// </summary>
        /// <param name="projectFilePath">Path of the .rpkproj file.</param>
        public ProjectModel(string projectFilePath)
        {
            ProjectFilePath = projectFilePath;
            XElement root = XDocument.Load(projectFilePath).Root;
            XElement manifest = root.Element("ProductManifest");
            XElement product = manifest.Element("Product");
            ProductManifest = new ProductManifest
            {
                ProductManifestVersion = (string)manifest.Attribute("ProductManifestVersion"),
                Product = new ProductManifestProduct
                {
                    Identity = (string)product.Attribute("Identity"),
                    Name = (string)product.Attribute("Name"),
                    Type = Enum.Parse<ProductManifestProductType>((string)product.Attribute("Type") ?? nameof(ProductManifestProductType.AddIn)),
                    VersionFormatted = (string)product.Attribute("Version"),
                    VersionName = (string)product.Attribute("VersionName")
                }
            };
            foreach (XElement package in manifest.Elements("Package"))
            {
                var manifestPackage = new ProductManifestPackage();
                manifestPackage.PackageReferencies.AddRange(package.Elements("PackageReference").Select(reference => new ProductManifestPackageReference { Id = (string)reference.Attribute("Id") }));
                ProductManifest.Packages.Add(manifestPackage);
            }
            Files.AddRange(root.Elements("File").Select(file => (string)file.Attribute("Path")));
        }

        /// <summary>
        /// Gets the path of the project file.
        /// </summary>
        public string ProjectFilePath { get; }

        /// <summary>
        /// Gets the product manifest.
        /// </summary>
        public ProductManifest ProductManifest { get; }

        /// <summary>
        /// Gets the files packed into every package reference, relative to the project folder.
        /// </summary>
        public List<string> Files { get; } = new List<string>();

        /// <summary>
        /// Writes the project back to its file.
        /// </summary>
        public void Save()
        {
            ProductManifestProduct product = ProductManifest.Product;
            new XDocument(new XElement("RpkProject",
                new XElement("ProductManifest",
                    new XAttribute("ProductManifestVersion", ProductManifest.ProductManifestVersion ?? string.Empty),
                    new XElement("Product",
                        new XAttribute("Identity", product.Identity ?? string.Empty),
                        new XAttribute("Name", product.Name ?? string.Empty),
                        new XAttribute("Type", product.Type),
                        new XAttribute("Version", product.VersionFormatted ?? string.Empty),
                        new XAttribute("VersionName", product.VersionName ?? string.Empty)),
                    ProductManifest.Packages.Select(package => new XElement("Package",
                        package.PackageReferencies.Select(reference => new XElement("PackageReference", new XAttribute("Id", reference.Id)))))),
                Files.Select(file => new XElement("File", new XAttribute("Path", file))))).Save(ProjectFilePath);
        }

        /// <summary>
        /// Builds the product distribution: a folder "&lt;Identity&gt;_&lt;Version&gt;" in the output
        /// folder with one .rpk (zip of the project's files) per package reference, named as the
        /// reference, and the manifest "&lt;Identity&gt;.rmf" listing the packages with their digests.
        /// </summary>
        /// <param name="outputFolder">Folder the distribution folder is made in.</param>
        /// <param name="publisherCertificate">Certificate that signs the manifest.</param>
        /// <param name="licensingCertificate">Second signer of the manifest; null for none.</param>
        /// <param name="timestampUrl">Timestamp server; null or empty for none.</param>
        /// <param name="sign">Whether the manifest is signed.</param>
        /// <returns>The distribution folder, relative to the output folder.</returns>
        public string BuildAndPublishPackage(string outputFolder, X509Certificate2 publisherCertificate, X509Certificate2 licensingCertificate, string timestampUrl, bool sign)
        {
            ProductManifestProduct product = ProductManifest.Product;
            string versionName = string.IsNullOrEmpty(product.VersionName) ? product.VersionFormatted : product.VersionName;
            string distributionName = product.Identity + "_" + product.VersionFormatted;
            string distributionFolder = Path.Combine(outputFolder, distributionName);
            Directory.CreateDirectory(distributionFolder);
            string projectFolder = Path.GetDirectoryName(Path.GetFullPath(ProjectFilePath));

            // The manifest is written in UTF-16 big endian, whose first byte 0xFE marks a plain
            // (not encrypted) manifest whose package digests are checked.
            XmlDocument manifest = new XmlDocument();
            manifest.AppendChild(manifest.CreateXmlDeclaration("1.0", "utf-16BE", null));
            XmlElement productElement = manifest.CreateElement("Product");
            manifest.AppendChild(productElement);
            productElement.SetAttribute("Id", product.Identity);
            productElement.SetAttribute("Name", product.Name);
            productElement.SetAttribute("Version", product.VersionFormatted);
            productElement.SetAttribute("VersionName", versionName);
            productElement.SetAttribute("Type", product.Type.ToString());
            productElement.SetAttribute("CreationDate", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            XmlElement informationElement = manifest.CreateElement("ProductInformation");
            informationElement.SetAttribute("ManifestVersion", ProductManifest.ProductManifestVersion);
            productElement.AppendChild(informationElement);

            foreach (ProductManifestPackageReference reference in ProductManifest.Packages.SelectMany(package => package.PackageReferencies))
            {
                string rpkPath = Path.Combine(distributionFolder, reference.Id);
                File.Delete(rpkPath);
                using (ZipArchive rpk = ZipFile.Open(rpkPath, ZipArchiveMode.Create))
                {
                    foreach (string file in Files)
                    {
                        string entryName = Path.IsPathRooted(file) ? Path.GetFileName(file) : file.Replace('\\', '/');
                        rpk.CreateEntryFromFile(Path.Combine(projectFolder, file), entryName);
                    }
                }
                XmlElement packageElement = manifest.CreateElement("PlatformType");
                packageElement.SetAttribute("Id", reference.Id);
                packageElement.SetAttribute("Digest", DSUtility.GetRPKDigest(rpkPath));
                productElement.AppendChild(packageElement);
            }

            string manifestPath = Path.Combine(distributionFolder, product.Identity + ".rmf");
            if (sign)
            {
                DSCreator.SignXML(manifest, manifestPath, publisherCertificate, licensingCertificate, string.IsNullOrEmpty(timestampUrl) ? null : new Uri(timestampUrl), FileType.Pub);
            }
            else
            {
                manifest.Save(manifestPath);
            }
            return distributionName;
        }
    }
}
