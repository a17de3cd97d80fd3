using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace OptionManager
{
    /// <summary>
    /// Parses and returns the MediaInformation
    /// </summary>
    public class MediaInformation
    {
        #region Properties

        /// <summary>
        /// Contains the MediaFeature contexts
        /// </summary>
        public IEnumerable<MediaInformationContext> MediaContextInfo
        { get { return mediaContextInfoEntries; } }

        /// <summary>
        /// contains platformtypes info related to product
        /// </summary>
        internal ProductId ProductInfo
        { get { return productIdInformation; } }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        private MediaInformation()
        { }

        #endregion Constructor

        #region Data members

        /// <summary>
        /// the <see cref="productIdInformation"/>field is a meta object that contains the productname and version
        /// </summary>
        ProductId productIdInformation;

        /// <summary>
        /// the <see cref="featureName"/> holds the product name, used as feature id for nodes outside a feature.
        /// </summary>
        private string featureName;

        /// <summary>
        /// the <see cref="mediaContextInfoEntries"/>list that stores the filtered media contextinfo 
        /// </summary>
        private List<MediaInformationContext> mediaContextInfoEntries = new List<MediaInformationContext>();

        #endregion Data members

        #region Methods

        /// <summary>
        /// Static method to generate media information
        /// </summary>
        /// <param name="prodManifestFilePath"></param>
        /// <returns>MediaInformation</returns>
        public static MediaInformation GetMediaInformation(string prodManifestFilePath)
        {
            try
            {
                IXPathNavigable navigableProductManifestDoc = Utility.ReadXmlFile(prodManifestFilePath);

                XPathNodeIterator tempNodes = navigableProductManifestDoc.CreateNavigator().Select("Product/Family/Features/Feature");
                // Features take precedence. Product/PlatformType nodes are read only when the
                // manifest has no Product/Family/Features/Feature entries, so the two layouts are
                // never mixed.
                if (tempNodes.Count == 0)
                {
                    tempNodes = navigableProductManifestDoc.CreateNavigator().Select("Product/PlatformType");
                }


                // The constructor is private, so instances exist only through the
                // GetMediaInformation factories.
                MediaInformation mediaInfoObject = new MediaInformation();


                ProductInformation productInfoObject = ProductInformation.ParseProductInformation(navigableProductManifestDoc.CreateNavigator().SelectSingleNode("Product"));
                // featureName has to be set before MakeUpMediaContextObject runs, because
                // PlatformType nodes read it as their feature id.
                mediaInfoObject.featureName = productInfoObject.Name;
                mediaInfoObject.productIdInformation = new ProductId(productInfoObject.Name, productInfoObject.Version);

                MakeUpMediaContextObject(mediaInfoObject, tempNodes, productInfoObject.Version);

                return mediaInfoObject;
            }
            catch (Exception e)
            {
                // The inner exception is not kept. Its message is appended directly after the
                // fixed text, with no separator.
                throw new OptionManagerException("Error occured in Getting MediaInformation" + e.Message);
            }
        }

        /// <summary>
        /// Static method to generate media information
        /// </summary>
        /// <param name="prodManifestFile"></param>
        /// <returns>MediaInformation</returns>
        public static MediaInformation GetMediaInformation(System.IO.MemoryStream prodManifestFile)
        {
            try
            {
                // Same parsing as the file-path overload; the two bodies must be kept in step when
                // either changes.
                IXPathNavigable navigableProductManifestDoc = Utility.ReadXmlFile(prodManifestFile);

                 XPathNodeIterator tempNodes = navigableProductManifestDoc.CreateNavigator().Select("Product/Family/Features/Feature");
                 if (tempNodes.Count == 0)
                 {
                     tempNodes = navigableProductManifestDoc.CreateNavigator().Select("Product/PlatformType");
                 }


                MediaInformation mediaInfoObject = new MediaInformation();


                ProductInformation productInfoObject = ProductInformation.ParseProductInformation(navigableProductManifestDoc.CreateNavigator().SelectSingleNode("Product"));
                mediaInfoObject.featureName = productInfoObject.Name;
                mediaInfoObject.productIdInformation = new ProductId(productInfoObject.Name, productInfoObject.Version);

                MakeUpMediaContextObject(mediaInfoObject, tempNodes, productInfoObject.Version);

                return mediaInfoObject;
            }
            catch (Exception e)
            {
                // Same wrapping as the file-path overload; only the inner message text survives.
                throw new OptionManagerException("Error occured in Getting MediaInformation" + e.Message);
            }
        }

        /// <summary>
        /// Returns packages for the given platforms
        /// </summary>
        /// <param name="platform"></param>
        /// <returns>List of Package names</returns>
        public IEnumerable<String> GetPackages(Platform platform)
        {
            List<String> packageNames = new List<String>();

            // Asking for Common returns every package, whatever platforms it lists.
            if (platform == Platform.Common)
            {
                //A customer can just request a PlatformType.Of.Common or if
                //A platform not supported but have a defaultpackage available should be listed in the response to the request
                foreach (var item in mediaContextInfoEntries)
                {
                    packageNames.Add(item.RobotPackageName);
                }
            }
            else
            {
                foreach (var item in mediaContextInfoEntries)
                {
                    // For any other platform, a package is included when it names that platform or
                    // is marked Common. Packages tagged only with other values, such as NoChoice,
                    // are left out.
                    if (!item.PlatformTypes.Contains(platform))
                    {
                        // should be allowed to access common package only
                        if (!item.PlatformTypes.Contains(Platform.Common))
                        {
                            continue;
                        }
                    }
                    packageNames.Add(item.RobotPackageName);
                }
            }
            // Features can share a package name, so duplicates are removed. The first occurrence
            // keeps its position in manifest order.
            return packageNames.Distinct().ToList();
        }


        /// <summary>
        /// private method to make the mediacontext object  after applying the filter
        /// </summary>
        /// <param name="mediaInfoObject">mediaInfo object to be returned from the parent method</param>
        /// <param name="tempNodes">temp nodes containg the required info</param>
        /// <param name="productVersion">product version</param>
        private static void MakeUpMediaContextObject(MediaInformation mediaInfoObject, XPathNodeIterator tempNodes, string productVersion)
        {
            string platformList;
            try
            {
                foreach (XPathNavigator node in tempNodes)
                {
                    // Only Feature nodes carry child packages. Any other node, which here is a
                    // PlatformType, is itself the package and belongs to the product-level
                    // feature.
                    if (node.Name.Equals("Feature"))
                    {
                        string parentFeatureId = node.GetAttribute("Id", "");

                        // Every element child of a Feature becomes its own entry tagged with the
                        // parent Feature's Id, whatever the child's element name.
                        foreach (XPathNavigator childNode in node.Select("*"))
                        {
                            var featObject = new MediaInformationContext();
                            featObject.FeatureId = parentFeatureId;
                            // The package Id is the package's file name.
                            featObject.RobotPackageName = childNode.GetAttribute("Id", "");
                            featObject.PackageDigest = childNode.GetAttribute("Digest", "");

                            platformList = childNode.GetAttribute("Dependency", "");

                            // An empty attribute counts as absent; GetAttribute returns an empty
                            // string when the attribute is missing.
                            if (!String.IsNullOrEmpty(platformList))
                            {
                                // The Dependency list is split on commas as written, with no
                                // trimming. Every piece must therefore be exactly one of the
                                // supported words; an item with surrounding spaces is rejected.
                                if (platformList.Contains(","))
                                {
                                    string[] choice = platformList.Split(',');
                                    foreach (var item in choice)
                                    {
                                        MakeUpMediaContextObject(featObject, item);
                                    }
                                }
                                else
                                {
                                    MakeUpMediaContextObject(featObject, platformList);
                                }
                            }
                            else // when there is no PlatformType listed.
                            {
                                // A package with no Dependency attribute is treated as common and
                                // is returned for every platform request.
                                featObject.PlatformTypes.Add(Platform.Common);
                            }
                            mediaInfoObject.mediaContextInfoEntries.Add(featObject);
                        }
                    }
                    else
                    {
                        var featObject = new MediaInformationContext();
                        // Product-level packages use the product name as their feature id.
                        featObject.FeatureId = mediaInfoObject.featureName;
                        featObject.RobotPackageName = node.GetAttribute("Id", "");
                        featObject.PackageDigest = node.GetAttribute("Digest", "");

                        string platformtypeInfo = node.GetAttribute("Dependency", "");

                        if (!String.IsNullOrEmpty(platformtypeInfo))
                        {
                            if (platformtypeInfo.Contains(","))
                            {
                                string[] choice = platformtypeInfo.Split(',');
                                foreach (var item in choice)
                                {
                                    MakeUpMediaContextObject(featObject, item);
                                }
                            }
                            else
                            {
                                MakeUpMediaContextObject(featObject, platformtypeInfo);
                            }
                        }
                        else // when there is no PlatformType listed.
                        {
                            // Same rule as for feature children: no Dependency means the package
                            // is common.
                            featObject.PlatformTypes.Add(Platform.Common);
                        }
                        mediaInfoObject.mediaContextInfoEntries.Add(featObject);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including an unsupported platform word, ends the loop at that
                // node; it is written to the console and passed on, so the caller gets an error
                // rather than a shortened list.
                Console.Write(e);
                throw;
            }
        }

        /// <summary>
        /// Maps one Dependency word to a Platform value, ignoring case. It throws
        /// OptionManagerException when the word matches none of the supported values.
        /// </summary>
        private static void MakeUpMediaContextObject(MediaInformationContext mediaContextObject, string platformWord)
        {
            string word = platformWord.ToLower(System.Globalization.CultureInfo.InvariantCulture);

            bool matched = false;

            // word is already lower-cased with the invariant culture, so the comparison is
            // case-insensitive whatever the machine's culture. Several checks may run, but at most
            // one can match a single word.
            if (word == "no_choice")
            {
                mediaContextObject.PlatformTypes.Add(Platform.NoChoice);
                matched = true;
            }

            if (word == "nospawncheckneeded")
            {
                mediaContextObject.PlatformTypes.Add(Platform.NoSpawnCheckNeeded);
                matched = true;
            }

            if (word == "common")
            {
                mediaContextObject.PlatformTypes.Add(Platform.Common);
                matched = true;
            }

            // Reached only when no supported word matched, so an empty piece from a trailing comma
            // also throws.
            if (!matched)
            {
                throw new OptionManagerException("PlatformType not supported : " + platformWord);
            }
        }
        #endregion Methods
    }

    #region DPResponse Class

    /// <summary>
    /// The DPResponse object wraps both token and dependency selstion depending
    /// on our functionality
    /// </summary>
    public sealed class DependencySelection
    {
        /// <summary>
        /// The <see cref="selection"/> stack is the required list of features combination
        /// that should be selected to achive the required functionality
        /// from the selected featureoption.

        /// For a given such selection we require atleast one Repsonsetoken
        /// to bu fullfilled to achived the required selection.
        /// </summary>
        Stack<Feature> selection;

        public Stack<Feature> Selection { get { return selection; } }

        public DependencySelection(Stack<Feature> stack)
        {
            // The stack is copied in the same order, so later changes made by the caller do not
            // show through Selection.
            selection = new Stack<Feature>(stack.Reverse());
        }

        public override string ToString()
        {
            string temp = String.Empty;
            // The stack is enumerated from top to bottom, so the most recently pushed feature
            // comes first. The result ends with a trailing ", ", and is empty for an empty stack.
            foreach (Feature ftr in selection.ToList())
            {
                temp += ftr.FeatureId + ", ";
            }
            return temp;
        }
    }

    /// <summary>
    /// Class SelectionItem 
    /// </summary>

    public sealed class SelectionItems
    {
        /// <summary>
        /// The <see cref="status"/> specifies if the selection from the end user is
        /// Normal/Error it specifies type of selection
        /// </summary>
        SelectionStatus status;

        /// <summary>
        /// The <see cref="conflictFeatures"/> collection holds the features
        /// that conflict with the selection
        /// </summary>
        ICollection<Feature> conflictFeatures;

        /// <summary>
        /// The <see cref="dependencySelections"/> list is the required list of features combination
        /// that should be selected to achive the required functionality
        /// from the selected featureoption.

        /// For a given such selection we require atleast one Repsonsetoken
        /// to bu fullfilled to achived the required selection.
        /// </summary>
        ICollection<DependencySelection> dependencySelections;

        /// <summary>
        /// Both collections start empty rather than null, so callers can enumerate them without
        /// checks.
        /// </summary>
        public SelectionItems()
        {
            ConflictFeatures = new List<Feature>();
            DependencySelections = new List<DependencySelection>();
        }

        public SelectionStatus Status
        {
            get
            {
                return status;
            }
            internal set
            {
                status = value;
            }
        }

        public ICollection<Feature> ConflictFeatures
        {
            get
            {
                return conflictFeatures;
            }
            internal set
            {
                conflictFeatures = value;
            }
        }
        /// <summary>
        /// Getter Setter Dependency collection
        /// </summary>
        public ICollection<DependencySelection> DependencySelections
        {

            get
            {
                return dependencySelections;
            }
            internal set
            {
                dependencySelections = value;
            }
        }
    }

    /// <summary>
    /// Option and query selection Result class
    /// </summary>
    public sealed class OptionSelectionResult
    {
        // the features need to be selected
        internal List<String> andFeatureList = new List<String>();
        internal List<String> orFeatureList = new List<String>();
        // features to be deselected
        internal List<String> conflictFeatureList = new List<String>();
        SelectionStatus status;

        public IEnumerable<String> AndFeatures
        {
            get { return andFeatureList; }
        }

        public IEnumerable<String> OrFeatures
        {
            get { return orFeatureList; }
        }

        public ICollection<String> ConflictFeatures
        {
            get { return conflictFeatureList; }
        }

        public SelectionStatus Status
        {
            get
            {
                return status;
            }
            internal set
            {
                status = value;
            }
        }
    }

    /// <summary>
    /// Token class is the collection of 'Options' per context
    /// </summary>
    public class Token
    {
        /// <summary>
        /// the <see cref="refOption"/> object is the back pointer to the 
        /// featureopton which this token belongs to
        /// </summary>
        Option refOption;

        /// <summary>
        /// The <see cref="options"/> collection
        /// </summary>
        HashSet<Option> options;

        /// <summary>
        /// The <see cref="status"/> of token
        /// </summary>
        TokenStatus status;

        public TokenStatus TokenState
        {
            get
            {
                return status;
            }
            internal set
            {
                status = value;
            }
        }

        /// <summary>
        /// constructor initializes the options collection
        /// </summary>
        public Token()
        {
            options = new HashSet<Option>();
        }

        /// <summary>
        /// Setter for reference option
        /// </summary>
        public void SetReferenceOption(Option opt)
        {
            refOption = opt;
        }

        /// <summary>
        /// the <see cref="GetReferenceOption"/> method returns the backpointer reference option 
        /// for the current token.
        /// </summary>
        /// <returns>Option</returns>
        public Option GetReferenceOption()
        {
            return refOption;
        }

        /// <summary>
        /// Add an option to the List
        /// </summary>
        /// <param name="opt">the option to be added</param>
        public void AddOption(Option opt)
        {
            // The set uses Option.Equals and GetHashCode, so an option equal to one already
            // present is not added twice.
            options.Add(opt);
        }

        public void RemoveOption(Option opt)
        {
            options.Remove(opt);
        }

        /// <summary>
        /// Returns the reference value of the options collection
        /// as it is lazily evaluated.
        /// </summary>
        /// <returns>Returns the reference to the OPtions</returns>
        public IEnumerable<Option> GetOptions()
        {
            // Returns the live set rather than a copy, so later AddOption and RemoveOption calls
            // show through to anyone holding it.
            return options;
        }

        public IEnumerable<SystemOption> GetSystemOptions()
        {
            var tempOptions = new List<SystemOption>();
            foreach (Option opt in options)
            {
                // Exact type comparison, so subclasses of SystemOption are not returned.
                if (opt.GetType() == typeof(SystemOption))
                {
                    tempOptions.Add((SystemOption)opt);
                }
            }
            return tempOptions;
        }

        public IEnumerable<RobotOption> GetRobotsOptions()
        {
            var tempOptions = new List<RobotOption>();
            foreach (Option opt in options)
            {
                // Exact type comparison, so subclasses of RobotOption are not returned.
                if (opt.GetType() == typeof(RobotOption))
                {
                    tempOptions.Add((RobotOption)opt);
                }
            }
            return tempOptions;
        }

    }

    /// <summary>
    /// the class that encapsulate the required info for the selected featurOoption
    /// depending on the status its different token type is used.
    /// </summary>
    public class DPResponse
    {
        /// <summary>
        /// the <see cref="inputFeature"/> object hold the info for the inputFeature
        /// for which this FeatureOptionResponse object is created
        /// </summary>
        private Option inputFeature;

        /// <summary>
        /// the <see cref="tokens"/> list holds the tokens of this response
        /// </summary>
        private List<Token> tokens;

        /// <summary>
        /// the <see cref="dpResponseStatus"/> enum that give information on what type
        /// of featureOPtionResponse the current response is
        /// </summary>
        private ResponseStatus dpResponseStatus;

        public ResponseStatus DPResponseState { get { return dpResponseStatus; } internal set { dpResponseStatus = value; } }


        /// <summary>
        /// Constructor initilize with Feature
        /// </summary>
        /// <param name="inpFtr"></param>
        public DPResponse(Option inpFtr)
        {
            inputFeature = inpFtr;
            tokens = new List<Token>();
        }

        /// <summary>
        /// Gets the Input feature that is selected from GUI
        /// </summary>
        /// <returns>Returns the Option as defined in Manifest</returns>
        public Option GetInputOption()
        {
            return inputFeature;
        }

        /// <summary>
        /// the AddToken method
        /// </summary>
        /// <param name="tkn">the token object to be added in the currnet list
        /// of tokens</param>
        public void AddToken(Token tkn)
        {
            tokens.Add(tkn);
        }

        /// <summary>
        /// Inserts the token at the beginning of the list
        /// </summary>
        /// <param name="tkn">the token object to be added in the currnet list
        /// of tokens</param>
        public void InsertBeginToken(Token tkn)
        {
            // Order matters because the Get*Token methods return the first token with a matching
            // state. A token inserted here wins over any earlier token with the same state.
            tokens.Insert(0, tkn);
        }

        /// <summary>
        /// the AddToken list of method
        /// </summary>
        /// <param name="tkn">the token object to be added in the currnet list
        /// of tokens</param>
        public void AddToken(List<Token> tkn)
        {
            tokens.AddRange(tkn);
        }

        /// <summary>
        /// the GetReferenceToTokens method
        /// </summary>
        /// <returns>the tokens</returns>
        public IEnumerable<Token> GetTokens()
        {
            return tokens;
        }

        /// <summary>
        /// Returns the required token used after evaluation.
        /// </summary>
        public Token GetAndToken()
        {
            // Returns null when no token has the Required state.
            return tokens.Find(x => (x.TokenState == TokenStatus.AndToken));
        }

        /// <summary>
        /// the GetConflictTokens method
        /// </summary>
        /// <returns>the conflict token</returns>
        public Token GetConflictToken()
        {
            // Returns null when no token has the Conflict state.
            return tokens.Find(x => (x.TokenState == TokenStatus.ConflictToken));
        }

        /// <summary>
        /// Returns the consolodatedTokens
        /// </summary>
        public Token GetOrToken()
        {
            // Normal and Dependency tokens both count as the OR group; the first one in list order
            // is returned, or null if there is none.
            return tokens.Find(x => (x.TokenState == TokenStatus.OrTokenMutual || x.TokenState == TokenStatus.OrTokenIndependent));
        }


        /// <summary>
        /// Returns the serialized data & the dependency list string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Requires inputFeature to be non-null, since its display name is read here.
            string serializedData = "InputOption : " + inputFeature.OptionDisplayName + "\t";

            string datadump = String.Empty;
            foreach (Token opt in tokens)
            {
                datadump += String.Join(", ", opt.GetOptions().Select(o => o.OptionID)) + ", ";
            }
            return base.ToString() + "\t" + serializedData + datadump + "\tStatusType : " + DPResponseState.ToString();
        }
    }

    #endregion DPResponse Class.

    #region Option Class

    /// <summary>
    /// Option class do not have any childs always a leaf
    /// unable to take additional arguments or options
    /// as supported for FEatureKind.
    /// </summary>
    public class Option
    {
        #region Public Property

        /// <summary>
        /// Public property OptionID
        /// </summary>
        public string OptionID
        {
            get
            {
                return _optionId;
            }

            set
            {
                _optionId = value;
            }
        }

        /// <summary>
        /// Public property OptionDisplayName
        /// </summary>
        public string OptionDisplayName
        {
            get
            {
                return _optionDisplayName;
            }

            set
            {
                _optionDisplayName = value;
            }
        }

        /// <summary>
        /// Public property Path
        /// </summary>
        public string Path
        {
            get
            {
                return _qualifyingPath;
            }

            set
            {
                _qualifyingPath = value;
            }
        }

        #endregion Public Property

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public Option()
        { }

        #endregion Constructor

        #region Data members

        /// <summary>
        /// the <see cref="_optionId"/> member
        /// </summary>
        private string _optionId;

        /// <summary>
        /// the <see cref="_optionDisplayName"/> member
        /// </summary>
        private string _optionDisplayName;

        /// <summary>
        /// the <see cref="_qualifyingPath"/> member
        /// </summary>
        private string _qualifyingPath;

        #endregion Data members

        #region Methods
        /// <summary>
        /// Overriding the method equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            Option inputFeature = (Option)obj;
            // Two options are equal when their IDs match ignoring case and, when both Paths are
            // non-empty, the Paths match ignoring case. If either Path is null or empty, the IDs
            // alone decide. The exact runtime type must also match, so a subclass never equals a
            // base Option.
            return (OptionID.ToLower(System.Globalization.CultureInfo.InvariantCulture) == inputFeature.OptionID.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                   && ((Path != null && inputFeature.Path != null &&
                   Path != string.Empty && inputFeature.Path != string.Empty) ?
                   Path.ToLower(System.Globalization.CultureInfo.InvariantCulture) == inputFeature.Path.ToLower(System.Globalization.CultureInfo.InvariantCulture) : true);
        }

        /// <summary>
        /// Hash code generate is depending on option id as its unique
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses OptionID alone, ignoring case as Equals does, so options that differ
            // only by Path or by the case of their ID fall into the same bucket.
            return OptionID.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode();
        }
        #endregion Methods
    }


    public class SystemOption : Option
    {
        public SystemOption() { }

        public override bool Equals(object obj)
        {
            // Exact type check, so a SystemOption never equals a plain Option or another subclass.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            SystemOption other = (SystemOption)obj;

            if ((OptionID).ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                (other.OptionID).ToLower(System.Globalization.CultureInfo.InvariantCulture))
            {
                // Unlike the base Option, a SystemOption with a missing or empty Path on either
                // side is equal on ID alone. Paths are compared only when both are present.
                if (this.Path != null && other.Path != null && this.Path != string.Empty &&
                    other.Path != string.Empty)
                {
                    if ((this.Path).ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                        (other.Path).ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        return true;
                    }

                    return false;
                }

                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return OptionID.ToLower(System.Globalization.CultureInfo.InvariantCulture).GetHashCode();
        }

    }
    #endregion Option Class.
}
