/*
 * Writes three output files from the chosen products and features: an indented XML system file, an
 * indented XML settings file, and a plain ASCII key.id file. Each public method checks its input
 * object first and throws ArgumentException with a resource message when something required is
 * missing. It then writes elements in document order. Feature names and classifications come from
 * the RoboticsOption object through GetFeatureInformation. GenerateKeyIdFile hands each product's
 * features to WriteKeyIdData, which shares the output streams and a byte buffer with it by
 * reference.
 */
namespace OptionManager
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// FileGenerator class
    /// </summary>
    public static class FileGenerator
    {
        /// <summary>
        /// Creates File based on the product information
        /// </summary>
        /// <param name="sysInputsData">collection of product information</param>
        public static void GenerateSystemFile(ICollection<SystemFileProductInfo> sysInputsData)
        {
            if (sysInputsData == null)
            {
                throw new ArgumentException(Resources.NullSysFileData);
            }

            // Ends up holding the last entry whose product type names RobotWare. That entry
            // supplies the file path, system name, serial number and robot features, so if there
            // are two RobotWare entries the earlier one is not used for these.
            SystemFileProductInfo sysProductInfo = null;
            foreach (SystemFileProductInfo sysInputData in sysInputsData)
            {
                // Every entry is checked here, before the RobotWare filter below, so a missing
                // field on any product stops the whole file.
                if (string.IsNullOrEmpty(sysInputData.LicenseSerialNumber) ||
                    sysInputData.RoboticsOptionObject == null || sysInputData.ProductInfo == null ||
                    string.IsNullOrEmpty(sysInputData.SystemFilePath) || string.IsNullOrEmpty(sysInputData.SystemName) || 
                    sysInputData.SelectedFeatures == null)
                {
                    throw new ArgumentException(Resources.NullSysFileParam);
                }

                // The product type is lower-cased in the invariant culture before the compare, so
                // the resource string must be lower case to ever match.
                if (sysInputData.ProductType.ToString().ToLower(CultureInfo.InvariantCulture) != Resources.RobotWareStr)
                {
                    continue;
                }

                sysProductInfo = sysInputData;

                // Only a RobotWare entry must have at least one selected feature. Other products
                // may pass with an empty list and then get a controller section with no options
                // further down.
                if (sysInputData.SelectedFeatures.Count <= 0)
                {
                    throw new ArgumentException(Resources.InputDataOptionManagerMsg);
                }
            }

            // Also reached when the collection is empty, since then nothing was assigned.
            if (sysProductInfo == null)
            {
                throw new ArgumentException(Resources.NoRobotWareProduct);
            }

            // UTF-8 without a byte order mark. The settings file instead uses Encoding.UTF8, which
            // does write one.
            UTF8Encoding noBomUtf8Encoding = new UTF8Encoding(false);
            using XmlTextWriter writer = new XmlTextWriter(sysProductInfo.SystemFilePath, noBomUtf8Encoding);
            writer.WriteStartDocument();
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            writer.WriteStartElement(Resources.SystemStr);
            writer.WriteStartElement(Resources.SystemNameStr);
            writer.WriteString(sysProductInfo.SystemName);
            // WriteFullEndElement always writes a separate closing tag, so an empty value still
            // gives an open and close tag pair, not a self-closing tag.
            writer.WriteFullEndElement();
            writer.WriteStartElement(Resources.LicenseSerialNumberStr);
            writer.WriteString(sysProductInfo.LicenseSerialNumber);
            writer.WriteFullEndElement();
            writer.WriteStartElement(Resources.SoftwareStr);
            // Lists every input entry, RobotWare and others alike, as a licensed product with its
            // install folder, name and version as attributes.
            foreach (var productinfo in sysInputsData)
            {
                writer.WriteStartElement(Resources.LicensedProductStr);
                writer.WriteAttributeString(Resources.InstalledFolderStr,productinfo.ProductInfo.ProductInstallationPath);
                writer.WriteAttributeString(Resources.Name,productinfo.ProductInfo.ProductIdentity.Name);
                writer.WriteAttributeString(Resources.InstalledVersionStr,productinfo.ProductInfo.ProductIdentity.Version);
                writer.WriteFullEndElement();
            }

            writer.WriteFullEndElement();
            writer.WriteStartElement(Resources.FeatureElementStr);
            foreach (Feature feature in sysProductInfo.SelectedFeatures)
            {
                // Only features classified as System go in this system-wide block. Robot features
                // are written per robot below, and other classifications are left out here.
                if (sysProductInfo.RoboticsOptionObject.GetFeatureInformation(feature.FeatureId).Classification ==
                    FeatureType.System)
                {
                    writer.WriteStartElement(Resources.OptionNameStr);
                    writer.WriteAttributeString(Resources.NameStr,sysProductInfo.RoboticsOptionObject.GetFeatureInformation(feature.FeatureId).Name);
                    writer.WriteFullEndElement();
                }
            }

            writer.WriteFullEndElement();

            ////Getting the distint robots from selected features

            List<int> robotnums = new List<int>();
            foreach (Feature robotHwOptFeature in sysProductInfo.SelectedFeatures)
            {
                // Robot number 0 means the feature is not bound to a robot, so it opens no robot
                // section, and duplicates are dropped. Example: robot numbers 2, 0, 1, 2 give the
                // list 2, 1, which is then sorted to 1, 2.
                if (robotHwOptFeature.RobotNumber != 0)
                {
                    if (!robotnums.Contains(robotHwOptFeature.RobotNumber))
                    {
                        robotnums.Add(robotHwOptFeature.RobotNumber);
                    }
                }
            }

            // Sorting makes robot sections come out in ascending robot order, whatever order the
            // features were selected in.
            robotnums.Sort();

            ////Adding sections for each robots in the Control section
            foreach (int robId in robotnums)
            {
                writer.WriteStartElement(Resources.FeatureElementStr);
                writer.WriteStartElement(Resources.ControllerStr);
                // The controller name is the resource prefix followed by the robot number, for
                // example the prefix plus 2 for robot 2.
                writer.WriteString(Resources.RobotControllerPrefix + robId.ToString());
                writer.WriteFullEndElement();
                foreach (Feature robotHwOptFeature in sysProductInfo.SelectedFeatures)
                {
                    // Each robot section rescans all selected features and keeps those with this
                    // robot number and Robot classification. A robot whose features are all System
                    // still gets a section that holds only the controller name.
                    if (robotHwOptFeature.RobotNumber == robId)
                    {
                        if (sysProductInfo.RoboticsOptionObject.GetFeatureInformation(robotHwOptFeature.FeatureId).Classification == FeatureType.Robot)
                        {
                            writer.WriteStartElement(Resources.OptionNameStr);
                            writer.WriteAttributeString(Resources.NameStr,sysProductInfo.RoboticsOptionObject.GetFeatureInformation(robotHwOptFeature.FeatureId).Name);
                            writer.WriteFullEndElement();
                        }
                    }
                }

                writer.WriteFullEndElement();
            }

            // Each non-RobotWare product gets its own section, named after the product, listing
            // all of its selected features with no classification filter.
            foreach (SystemFileProductInfo sysProInfo in sysInputsData)
            {
                if (sysProInfo.ProductType.ToString().ToLower(CultureInfo.InvariantCulture) == Resources.RobotWareStr)
                {
                    continue;
                }

                writer.WriteStartElement(Resources.FeatureElementStr);
                writer.WriteStartElement(Resources.ControllerStr); 
                writer.WriteString(sysProInfo.ProductInfo.ProductIdentity.Name);
                writer.WriteFullEndElement();
                foreach (var productfeature in sysProInfo.SelectedFeatures)
                {
                    writer.WriteStartElement(Resources.OptionNameStr);
                    writer.WriteAttributeString(Resources.NameStr, sysProInfo.RoboticsOptionObject.GetFeatureInformation(productfeature.FeatureId).Name);
                    writer.WriteFullEndElement();
                }

                writer.WriteFullEndElement();
            }

            // Closes the root System element. Software, the system feature block and every
            // controller section sit directly inside it.
            writer.WriteFullEndElement();
            writer.WriteEndDocument();
            // The using declaration also closes the writer when an exception ends the method.
            writer.Close();
        }

        /// <summary>
        /// Generates Settings file based on the input data
        /// </summary>
        /// <param name="settingsInputData">SettingsFile Data</param>
        public static void GenerateSettingsFile(SettingsFileInputData settingsInputData)
        {
            if (settingsInputData == null)
            {
                throw new ArgumentException(Resources.NullSettingsObject);
            }

            // All four inputs are required. ProductsInfo may still be empty, which yields a
            // Products element with no children.
            if (settingsInputData.ProductsInfo == null || settingsInputData.SelectedFeatures == null
                || string.IsNullOrEmpty(settingsInputData.SettingsFilePath)
                || settingsInputData.RoboticsOptionObject == null)
            {
                throw new ArgumentException(Resources.NullSettingsParameter);
            }

            if (settingsInputData.SelectedFeatures.Count <= 0)
            {
                throw new ArgumentException(Resources.SelectedFeaturesCount);
            }

            using XmlTextWriter xmlWriterObj = new XmlTextWriter(settingsInputData.SettingsFilePath, Encoding.UTF8);
            // The true argument marks the XML declaration as standalone.
            xmlWriterObj.WriteStartDocument(true);
            xmlWriterObj.Formatting = Formatting.Indented;
            xmlWriterObj.Indentation = 2;
            xmlWriterObj.WriteStartElement(Resources.SettingsStr);
            xmlWriterObj.WriteAttributeString(Resources.VersionAttribute, Resources.SettingsVersion);
            xmlWriterObj.WriteStartElement(Resources.ProductsStr);

            foreach (ProductId productId in settingsInputData.ProductsInfo)
            {
                xmlWriterObj.WriteStartElement(Resources.ProductStr);
                xmlWriterObj.WriteAttributeString(Resources.Name, productId.Name);
                xmlWriterObj.WriteAttributeString(Resources.Version, productId.Version.ToString());
                xmlWriterObj.WriteAttributeString(Resources.Id, productId.Id.ToString());
                xmlWriterObj.WriteStartElement(Resources.FeatureStr);

                // The features come from GetProductFeatures for this product and the selected
                // list, not from the selected list directly.
                foreach (Feature feature in settingsInputData.RoboticsOptionObject.GetProductFeatures(productId, settingsInputData.SelectedFeatures))
                {
                    xmlWriterObj.WriteStartElement(Resources.FeatureElementStr);
                    xmlWriterObj.WriteAttributeString(Resources.FeatureIdStr, feature.FeatureId);
                    xmlWriterObj.WriteAttributeString(Resources.OptionNameStr, settingsInputData.RoboticsOptionObject.GetFeatureInformation(feature.FeatureId).Name);
                    // Only robots 2 to 4 are written as numbers. 0, 1 and any other value get the
                    // SameAsSystem text. Example: robot 3 writes 3, and robot 1 writes
                    // SameAsSystem.
                    if (feature.RobotNumber == 2 || feature.RobotNumber == 3 || feature.RobotNumber == 4)
                    {
                        xmlWriterObj.WriteAttributeString(Resources.Robot, feature.RobotNumber.ToString(CultureInfo.CurrentCulture.NumberFormat));
                    }
                    else
                    {
                        xmlWriterObj.WriteAttributeString(Resources.Robot, Resources.SameAsSystem);
                    }

                    xmlWriterObj.WriteEndElement();
                }

                // The first end closes the FeatureStr wrapper and the second closes the Product
                // element.
                xmlWriterObj.WriteEndElement();
                xmlWriterObj.WriteEndElement();
            }

            // Closes Products, then the Settings root.
            xmlWriterObj.WriteEndElement();
            xmlWriterObj.WriteEndElement();
            xmlWriterObj.WriteEndDocument();
            xmlWriterObj.Close();
        }

        /// <summary>
        /// Generates the key.id file: the key data of the selected features of every product, in
        /// product order
        /// </summary>
        /// <param name="keyIdInputData">KeyId file data</param>
        public static void GenerateKeyIdFile(KeyIdFileInputData keyIdInputData)
        {
            if (keyIdInputData == null || keyIdInputData.ProdSelectedOptionsInfo == null
                || string.IsNullOrEmpty(keyIdInputData.KeyIdFilePath) || keyIdInputData.RoboticsOptionObject == null)
            {
                throw new ArgumentException(Resources.NullKeyIdParameter);
            }

            byte[] fileText = null;
            // FileMode.Create creates or truncates the file at once, but all key data is first
            // gathered in memory. If a feature lacks information, the helper throws before
            // anything is copied, and the file is left empty.
            FileStream keyIdFile = new FileStream(keyIdInputData.KeyIdFilePath, FileMode.Create, FileAccess.Write);
            MemoryStream memStream = new MemoryStream();
            foreach (ProductSelectedOptionsInfo productOptions in keyIdInputData.ProdSelectedOptionsInfo)
            {
                // The streams and buffer are passed by reference so the helper can write to the
                // shared memory stream and close both streams before it throws. Products are
                // written in collection order.
                WriteKeyIdData(ref fileText, ref keyIdFile, ref memStream, productOptions.SelectedFeatures, keyIdInputData.RoboticsOptionObject);
            }

            // Copies all buffered content to the file in one step, and only after every product
            // has been written without error.
            memStream.WriteTo(keyIdFile);
            memStream.Close();
            keyIdFile.Close();
        }

        /// <summary>
        /// Writes the key data of the selected features to the memory stream
        /// </summary>
        /// <param name="fileText">buffer for the text to write</param>
        /// <param name="keyIdFile">KeyId file</param>
        /// <param name="memStream">stream that receives the key data</param>
        /// <param name="selectedFeatures">selected features</param>
        /// <param name="roboticsOption">option data</param>
        private static void WriteKeyIdData(ref byte[] fileText, ref FileStream keyIdFile, ref MemoryStream memStream, ICollection<Feature> selectedFeatures, RoboticsOption roboticsOption)
        {
            int robotId;

            // For each feature, writes a header (a blank line, a START OF OPTION line with its
            // name, and another blank line), then one line for each of its key data entries.
            foreach (Feature selectedFeature in selectedFeatures)
            {
                robotId = selectedFeature.RobotNumber;
                // A feature with no robot number is written as robot 1, so every <RobotNumber>
                // placeholder is filled with a real number.
                if (robotId == 0)
                {
                    robotId = 1;
                }

                FeatureInformation featureInfo = roboticsOption.GetFeatureInformation(selectedFeature.FeatureId);

                // Both streams are closed here because the caller's own close calls are skipped
                // once this throws. No header is written for the failing feature.
                if (featureInfo == null)
                {
                    memStream.Close();
                    keyIdFile.Close();
                    throw new ArgumentException(Resources.NoFeatureInfo);
                }

                // Encoding.ASCII replaces any non-ASCII character in names or keys with a question
                // mark.
                fileText = Encoding.ASCII.GetBytes("\n");
                memStream.Write(fileText, 0, fileText.Length);
                fileText = Encoding.ASCII.GetBytes("================ START OF OPTION " + featureInfo.Name + "\n");
                memStream.Write(fileText, 0, fileText.Length);
                fileText = Encoding.ASCII.GetBytes("\n");
                memStream.Write(fileText, 0, fileText.Length);

                foreach (FeatureData featureData in featureInfo.FeatureIdKeyData)
                {
                    ////if it is a unique key
                    if (featureData.Key.Contains(Resources.Uniquekeystr))
                    {
                        // Detection uses a case-sensitive Contains, while the position uses a
                        // case-insensitive search. The text after the marker, with placeholders
                        // filled and whitespace trimmed, is the value written between RegisterId
                        // and RegisterSerial.
                        int uniquekeyindex = featureData.Key.IndexOf(Resources.Uniquekeystr, StringComparison.OrdinalIgnoreCase) + Resources.Uniquekeystr.Length;

                        // Example: an Id of a<RobotNumber>b for robot 2 becomes a2b. The key goes
                        // through the same replacement after the part up to its marker is cut off.
                        fileText = Encoding.ASCII.GetBytes(Resources.Componentstr + featureData.Id.Replace("<RobotNumber>", robotId.ToString()) + Resources.RegisterId + featureData.Key.Substring(uniquekeyindex).Replace("<RobotNumber>", robotId.ToString()).Trim() + Resources.RegisterSerial);
                        memStream.Write(fileText, 0, fileText.Length);
                        // The continue stops an entry already written as a unique key from also
                        // matching the software key or plain key cases, so the unique key marker
                        // wins when both markers appear.
                        continue;
                    }

                    if (featureData.Key.Contains(Resources.softwareKey))
                    {
                        var softwareKeyIndex = featureData.Key.IndexOf(Resources.softwareKey, StringComparison.OrdinalIgnoreCase) + Resources.softwareKey.Length;

                        // Same shape as the unique key line, but with RegisterSoftwareKey before
                        // the value.
                        fileText = Encoding.ASCII.GetBytes(Resources.Componentstr + featureData.Id.Replace("<RobotNumber>", robotId.ToString()) + Resources.RegisterSoftwareKey + featureData.Key.Substring(softwareKeyIndex).Replace("<RobotNumber>", robotId.ToString()).Trim() + Resources.RegisterSerial);
                        memStream.Write(fileText, 0, fileText.Length);
                        continue;
                    }

                    // Any other entry writes its whole key, with placeholders filled and
                    // whitespace trimmed, between RegisterKeyData and RegisterFeature.
                    fileText = Encoding.ASCII.GetBytes(Resources.Componentstr + featureData.Id.Replace("<RobotNumber>", robotId.ToString()) + Resources.RegisterKeyData + featureData.Key.Replace("<RobotNumber>", robotId.ToString()).Trim() + Resources.RegisterFeature);
                    memStream.Write(fileText, 0, fileText.Length);
                }
            }
        }
    }
}
