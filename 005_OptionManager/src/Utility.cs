namespace OptionManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Utility class
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Retrieves Robotware version from the collection
        /// </summary>
        /// <param name="products">products information</param>
        /// <returns>Robotware version</returns>
        public static string GetRobotWareVersion(IEnumerable<ProductInformation> products)
        {
            // Null input throws; a collection without a RobotWare product returns null instead.
            if (products == null)
            {
                throw new ArgumentException(Resources.NullRobotWareObject);
            }

            foreach (ProductInformation product in products)
            {
                // The first product whose lower-cased name matches wins; a null name throws here.
                if (product.Name.ToLower(CultureInfo.InvariantCulture) == Resources.RobotWareStr)
                {
                    return product.Version;
                }
            }

            return null;
        }

        /// <summary>
        /// Deep Clones the object
        /// </summary>
        /// <typeparam name="T">Type of the data input data to clone</typeparam>
        /// <param name="source">source from where to clone</param>
        /// <returns>cloned Object</returns>
        public static T Clone<T>(T source)
        {
            // The check is on the static type T, so a serializable runtime object passed as a
            // non-serializable base type is still rejected.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException(Resources.ClassIsNotSerializable, Resources.parameter);
            }

            // The null check follows the type check, so a null of a non-serializable type still
            // throws.
            if (ReferenceEquals(source, null))
            {
                return default(T);
            }

            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (Stream stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                // The stream is rewound after writing so deserialization reads from the start.
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        ///  Gets Platform type
        /// </summary>
        /// <param name="plat">plat as string</param>
        /// <returns>platform type</returns>
        internal static Platform GetPlatformType(string plat)
        {
            // A null name is mapped to an empty string, which matches no platform and gives None;
            // ToLower here uses the current culture.
            string platformName = plat != null ? plat.ToLower() : string.Empty;

            if (platformName == Resources.PlatformWindows)
            {
                return Platform.WINDOWS;
            }

            if (platformName == Resources.PlatformNovb)
            {
                return Platform.NOVB;
            }

            if (platformName == Resources.PlatformLinux)
            {
                return Platform.LINUX;
            }

            return Platform.None;
        }

        /// <summary>
        /// Loads an XML file for XPath queries.
        /// </summary>
        /// <param name="path">path of the file</param>
        /// <returns>the loaded document</returns>
        internal static IXPathNavigable ReadXmlFile(string path)
        {
            return new XPathDocument(path);
        }

        /// <summary>
        /// Loads an XML document from the whole stream for XPath queries. The stream is read from its
        /// start and left open and rewound, as one stream feeds several readers.
        /// </summary>
        /// <param name="stream">stream holding the document</param>
        /// <returns>the loaded document</returns>
        internal static IXPathNavigable ReadXmlFile(MemoryStream stream)
        {
            stream.Position = 0;
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
            {
                XPathDocument document = new XPathDocument(reader);
                stream.Position = 0;
                return document;
            }
        }
    }
}
