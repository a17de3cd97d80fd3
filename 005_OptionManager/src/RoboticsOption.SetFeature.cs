/*
 * Decides whether a feature can be selected and, when it can, stores it in FeatureLists, which is
 * indexed by robot number with index 0 for system features. SetFeature runs its checks in a fixed
 * order: argument, license, robot number, price item, usage limit, duplicate, conflicts, then
 * dependencies. Each check either returns a SelectionItems status early or lets the feature be
 * added through AddRobotFeature. Dependency stacks are built by AddDependencySelection through
 * BuildDependencySelection and LookupFeatureKey, and ApplyFeatureRules can call SetFeature again
 * for a system feature. The option helpers read and change the shared selectedOption by each
 * option's exact runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OptionManager
{
    public partial class RoboticsOption
    {
        #region public APIs

        /// <summary>
        /// selects an individual feature. Determines if the feature is able to be selected
        /// as a series of dependency rules, it may also select other combinations 
        /// of features, which are preferred. 
        /// </summary>
        /// <param name="feature">the feature to be selected</param>
        /// <returns>SelectionItems that indicates the status: success, or that additional
        /// features or options are requried</returns>
        [Obsolete]
        public SelectionItems SetFeature(Feature feature)
        {
            // A null feature or an empty id is rejected before any table lookup happens.
            if (feature == null || (string.IsNullOrEmpty(feature.FeatureId)))
            {
                throw new ArgumentException("Invalid Argument : Feature");
            }
            SelectionItems select = new SelectionItems();

            // find the feature information
            FeatureInformation featInfo = null;

            try
            {
                featInfo = GetFeatureInformation(feature.FeatureId);
            }
            catch (OptionManagerException ex)
            {
                // A lookup failure whose message names a missing feature counts as success, so an
                // unknown id returns SelectionOk without being added anywhere.
                if (ex.Message.Contains(missingFeatureMessage))
                {
                    select.Status = SelectionStatus.SelectionOk;
                    return select;
                }
                // Any other lookup failure is rethrown with its original stack.
                throw;
            }

            // determine if feature requires license
            if ((featInfo.IsRequiresLicense))
            {
                // The license is checked only when the feature information says one is required.
                if (!(licenseManagerObject.HasLicense(feature.FeatureId)))
                {
                    throw new OptionManagerException("The feature information for " + featInfo.Name + " indicates that it requires a license.");
                }
            }
            
            // robotNu stays 0 for non-robot features, so the later checks and the final add use
            // the system table at index 0.
            int robotNu = 0;

            // check robotic number
            if (featInfo.Classification == FeatureType.Robot)
            {
                // A robot feature must carry a nonzero robot number, because 0 would place it in
                // the system table.
                if (feature.RobotNumber == 0)
                {
                    throw new ArgumentException("This is a robot feature: " + featInfo.Name + " whose robot number is not set yet. Please set it for verification.");
                }
                robotNu = feature.RobotNumber;

                // check if selected feature is price item
                if (isPriceItem(feature.FeatureId))
                {
                    // check if selected feature already get selected
                    if (IsFeatureAlreadySet(feature.FeatureId, robotNu))
                    {
                        // A price item is never added here; the result only reports whether it is
                        // already in this robot's table.
                        select.Status = SelectionStatus.SelectionOk;
                    }
                    else
                    {
                        select.Status = SelectionStatus.SelectionFail;
                    }
                    return select;
                }
                // check if over limit of selection, only check general robot feature                
                else if (IsFeatureCountAtLeast(feature.FeatureId, (int)featInfo.MaximumUsage))
                {
                    // The maximum usage is truncated to int, and the feature is refused when
                    // IsFeatureCountAtLeast reports that limit is reached; for example, with a
                    // maximum of 2 and two copies already selected the result is ExceedUsageLimit.
                    select.Status = SelectionStatus.ExceedUsageLimit;
                    return select;
                }
            }

            // check the target against the selected options and features
            if (HasSameFeatureOnRobot(feature, robotNu))
            {
                // A feature that is already selected on this robot returns success without
                // changing any table.
                select.Status = SelectionStatus.SelectionOk;
                return select;
            }

            // check its conflicts
            IEnumerable<string> conflictIds = this.GetConflictFeatures(feature.FeatureId, robotNu);

            // !! feature conflict with selected options
            if (conflictIds.Count() > 0)
            {
                // Every conflicting id is reported in ConflictFeatures, and the robot number of
                // each entry depends on its classification.
                select.Status = SelectionStatus.FoundConflicts;

                // find all conflict features                
                foreach (var item in conflictIds)
                {
                    if (GetFeatureInformation(item).Classification == FeatureType.System)
                    {
                        // System conflicts are reported on robot 0, matching where system features
                        // are stored.
                        select.ConflictFeatures.Add(new Feature(item, 0));
                    }
                    else if (robotNu != 0)
                    {
                        // When the target robot is known, robot conflicts are reported on that
                        // robot.
                        select.ConflictFeatures.Add(new Feature(item, robotNu));
                    }
                    else // find rough robot's location
                    {
                        // With no target robot, robots 1 to 3 are scanned and the first one
                        // holding the id is used; if none holds it, robot 1 is reported, while an
                        // id found only on robot 2 is reported as robot 2.
                        int robotNumber = 1;
                        for (int i = 1; i < 4; i++)
                        {
                            if (ContainsFeatureId(item, i))
                            {
                                robotNumber = i;
                                break;
                            }
                        }
                        select.ConflictFeatures.Add(new Feature(item, robotNumber));
                    }
                }

                // check if it can remake a feature to be valid
                if (select.ConflictFeatures.Count == 1)
                {
                    // With exactly one conflict, the ids reachable from the conflicting feature
                    // are gathered through SelectionResolver.CollectFeatureIds for this robot.
                    List<string> alreadySelectedFeatures = new List<string>();
                    SelectionResolver.CollectFeatureIds(select.ConflictFeatures.FirstOrDefault().FeatureId, this, alreadySelectedFeatures, robotNu);

                    List<string> remakeItems = new List<string>();
                    foreach (var item in alreadySelectedFeatures)
                    {
                        // Only ids other than the conflicting one that are already selected on
                        // this robot are candidates for the remake.
                        if (item != select.ConflictFeatures.FirstOrDefault().FeatureId && IsFeatureAlreadySet(item, robotNu))
                        {
                            remakeItems.Add(item);
                        }
                    }

                    // When exactly one candidate remains, the first manifest whose dependency for
                    // it lists the target among its OR features causes the target to be added
                    // directly to the robot's table.
                    if (remakeItems.Count == 1)
                    {
                        // looking for right product manifest
                        foreach (var item in this.ManifestReaders)
                        {
                            Dependency remakeItem = item.RulesInfo.GetDependency(remakeItems.FirstOrDefault());
                            if (remakeItem != null) // find mid true candidate
                            {
                                if (remakeItem.DependencyORFeatures.Contains<string>(feature.FeatureId))
                                {
                                    this.FeatureLists[robotNu].Add(feature);
                                    break;
                                }
                            }
                        }
                    }
                }
                
                // The status stays FoundConflicts even when the remake above added the feature.
                return select;
            }

            // get the dependency
            Dependency dep = GetDependency(feature.FeatureId, robotNu);
            
            if (dep != null)
            {
                // Helios product ids stack their dependency through AddDependencySelection, which
                // also adds the feature and applies the rules; other ids replace select with the
                // resolver's result.
                if (feature.FeatureId.StartsWith("Feature_ProductId_Helios"))
                {
                    AddDependencySelection(select, dep, feature, robotNu);
                }
                else
                {
                    select = SelectionResolver.BuildSelections(this, dep, robotNu);
                }

                // The expanded items, not select, drive every remaining decision and return value.
                SelectionItems tempSelect = ExpandSelectionItems(select, robotNu);

                // nothing left to resolve
                if (tempSelect.DependencySelections.Count < 1)
                {
                    // With no dependency selections left after expansion, the feature is added and
                    // success is returned.
                    AddRobotFeature(feature, robotNu);
                    tempSelect.Status = SelectionStatus.SelectionOk;
                    return tempSelect;
                }

                // AreAllSelectionsSet returns true when every feature in the stacks is already
                // selected. So this early return hands back the expanded items unchanged, and the
                // feature is not added, when at least one dependency is still unselected.
                if (!AreAllSelectionsSet(tempSelect))
                {
                    return tempSelect;
                }

                if (feature.FeatureId.StartsWith("Feature_ProductId_Helios"))
                {
                    if (HasHeliosFeature(robotNu))
                    {
                        return ResolveDependencies(tempSelect, dep, feature, robotNu);
                    }
                }
                // All dependencies are already selected, so the feature is added and the expanded
                // items are returned as success.
                AddRobotFeature(feature, robotNu);
                tempSelect.Status = SelectionStatus.SelectionOk;
                return tempSelect;
            }
            else
            {
                SelectionItems secondCheck = new SelectionItems();
                // primary feature
                if (feature.FeatureId.StartsWith(HeliosConstant.PrimaryFeatureString))
                {
                    // A primary feature without a dependency gets its stack from
                    // BuildDependencySelection alone, because dep is passed as null.
                    return ResolveDependencies(secondCheck, null, feature, robotNu);
                }
                else
                {
                    // A feature with no dependency and no primary prefix is simply added.
                    AddRobotFeature(feature, robotNu);
                }
            }

            // Only the plain add in the no-dependency branch reaches this point.
            select.Status = SelectionStatus.SelectionOk;
            return select;
        }

        #endregion

        /// <summary>
        /// adds the dependency selection to the given items; if every selection is already
        /// satisfied, a successful result is returned instead.
        /// </summary>
        /// <param name="select"></param>
        /// <param name="dep"></param>
        /// <param name="feature"></param>
        /// <param name="robotNumber"></param>
        /// <returns></returns>
        [Obsolete]
        private SelectionItems ResolveDependencies(SelectionItems select, Dependency dep, Feature feature, int robotNumber)
        {
            // A fresh success result is returned in place of select when every stacked feature is
            // already set, so the caller then sees no pending selections.
            SelectionItems modelSelect = new SelectionItems();
            modelSelect.Status = SelectionStatus.SelectionOk;

            // This mutates select, which may gain a dependency stack and a FoundDependencies
            // status; the feature itself is added either way.
            AddDependencySelection(select, dep, feature, robotNumber);

            if (AreAllSelectionsSet(select))
            {
                return modelSelect;
            }
            return select;
        }

        /// <summary>
        /// Check whether every feature of the selection stacks is already selected.
        /// System features are looked up in the system table.
        /// </summary>
        /// <param name="select"></param>
        /// <returns></returns>
        private Boolean AreAllSelectionsSet(SelectionItems select)
        {
            // An empty DependencySelections list yields true, so an empty result counts as fully
            // set.
            foreach (DependencySelection model in select.DependencySelections)
            {
                foreach (Feature fo in model.Selection)
                {
                    // System features are looked up in table 0 whatever robot number the stacked
                    // Feature carries; robot features use their own number.
                    if (this.GetFeatureInformation(fo.FeatureId).Classification == FeatureType.System)
                    {
                        if (IsFeatureAlreadySet(fo.FeatureId, 0))
                        {
                            continue;
                        }
                        return false;
                    }
                    if (IsFeatureAlreadySet(fo.FeatureId, fo.RobotNumber))
                    {
                        continue;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// adds the feature to the selected table of the robot unless it is already there
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="robotNumber"></param>
        private void AddRobotFeature(Feature feature, int robotNumber)
        {
            // The existence check keeps a robot's table free of duplicate ids when the same
            // feature passes through several paths.
            if (!IsFeatureAlreadySet(feature.FeatureId, robotNumber))
            {
                FeatureLists[robotNumber].Add(feature);
            }
        }

        private void AddOption(Option option)
        {
            // Options that are already selected are ignored, so repeated adds leave one entry.
            if (ContainsOption(option))
            {
                return;
            }
            // Types are compared exactly, so a subclass of SystemOption or RobotOption is neither
            // added nor removed by these helpers.
            if (option.GetType() == typeof(SystemOption))
            {
                selectedOption.AddSysOption((SystemOption)option);
            }
            if (option.GetType() == typeof(RobotOption))
            {
                selectedOption.AddRobotOption((RobotOption)option);
            }
        }

        private Boolean IsOptionSelected(String featureId, Option option)
        {
            // A fresh option built by CreateOption from the id and template is tested by equality
            // against the selected options.
            return ContainsOption(CreateOption(featureId, option));
        }

        private Boolean ContainsOption(Option option)
        {
            if (option.GetType() == typeof(SystemOption))
            {
                // The list copies are compared with Contains, so the result depends on how Option
                // equality is defined.
                return (selectedOption.GetSysOptions().ToList().Contains<Option>(option));
            }
            if (option.GetType() == typeof(RobotOption))
            {
                return selectedOption.GetRobotOptions().ToList().Contains((RobotOption)option);
            }
            // Any option that is neither exact type is reported as not selected.
            return false;
        }

        private void RemoveOption(Option option)
        {
            if (option.GetType() == typeof(SystemOption))
            {
                selectedOption.RemoveSysOption((SystemOption)option);
            }
            if (option.GetType() == typeof(RobotOption))
            {
                selectedOption.RemoveRobotOption((RobotOption)option);
            }
        }

        private void RemoveTokenOptions(Token token)
        {
            // Each option the token holds is removed through RemoveOption, and ones of other types
            // are skipped silently.
            foreach (Option dOption in token.GetOptions())
                RemoveOption(dOption);
        }

        private Boolean HasOptionNamed(String optionId)
        {
            // The option id is used as a prefix, so any selected system or robot option whose id
            // starts with it counts.
            OptionIdPrefixFilter filter = new OptionIdPrefixFilter();
            filter.OptionIdPrefix = optionId;
            bool hasSystemOption = selectedOption.GetSysOptions().ToList().Exists(filter.MatchesOptionIdPrefix);
            bool hasRobotOption = selectedOption.GetRobotOptions().ToList().Exists(filter.MatchesOptionIdPrefix);
            // Both lists have already been searched, so the non-short-circuit OR only combines the
            // two results.
            return hasSystemOption | hasRobotOption;
        }

        private int CountOptionsNamed(String optionId)
        {
            // Unlike HasOptionNamed this matches whole ids, and the total adds both lists; for
            // example, one system match and two robot matches give 3.
            OptionIdFilter filter = new OptionIdFilter();
            filter.OptionIdValue = optionId;
            int systemCount = selectedOption.GetSysOptions().ToList().Count(filter.MatchesOptionId);
            int robotCount = selectedOption.GetRobotOptions().ToList().Count(filter.MatchesOptionId);
            return systemCount + robotCount;
        }

        private Boolean HasHeliosFeature(int robotNumber)
        {
            FeatureIdPrefixFilter filter = new FeatureIdPrefixFilter();
            filter.FeatureIdPrefix = "Feature_ProductId_Helios";
            // A robot slot with no list yet counts as having no Helios feature rather than
            // failing.
            if (FeatureLists[robotNumber] == null)
            {
                return false;
            }
            return FeatureLists[robotNumber].Exists(filter.MatchesFeatureIdPrefix);
        }

        private Boolean HasRequiredRobotFeature(int robotNumber)
        {
            FeatureIdPrefixMatcher filter = new FeatureIdPrefixMatcher();
            // Works like HasHeliosFeature but with a prefix taken from StringTable, and a null
            // list again gives false.
            filter.FeatureIdPrefixValue = StringTable.qv(15408);
            if (FeatureLists[robotNumber] == null)
            {
                return false;
            }
            return FeatureLists[robotNumber].Exists(filter.MatchesFeatureIdPrefixValue);
        }

        private Boolean HasPrimaryFeature(int robotNumber)
        {
            FeatureIdStartsWithMatcher filter = new FeatureIdStartsWithMatcher();
            // The prefix is the same primary-feature string that SetFeature and ApplyFeatureRules
            // test.
            filter.FeatureIdPrefixText = HeliosConstant.PrimaryFeatureString;
            if (FeatureLists[robotNumber] == null)
            {
                return false;
            }
            return FeatureLists[robotNumber].Exists(filter.MatchesFeatureIdPrefixText);
        }

        /// <summary>
        /// selects the required system feature when a primary feature is chosen
        /// and none of the paired system features is selected yet.
        /// </summary>
        /// <param name="feature"></param>
        [Obsolete]
        private void ApplyFeatureRules(Feature feature)
        {
            // The pair filter matches a system feature whose id equals either of the two
            // configured ids.
            FeatureIdPairFilter filter = new FeatureIdPairFilter();
            string primaryPrefix = HeliosConstant.PrimaryFeatureString;
            filter.SecondFeatureId = StringTable.qv(15470);
            filter.FirstFeatureId = StringTable.qv(15387);
            bool isPrimary = false;

            // Without a system table no rule applies, so the method returns before reading it.
            if (FeatureLists[0] == null)
            {
                return;
            }
            if (feature.FeatureId.StartsWith(primaryPrefix))
            {
                isPrimary = true;
            }

            bool alreadySelected = FeatureLists[0].Exists(filter.MatchesEitherFeatureId);
            if (isPrimary && !alreadySelected)
            {
                // For a primary feature with neither paired id selected, SetFeature is called
                // again for the first id on robot 0, and this nested selection runs the full check
                // sequence.
                SetFeature(new Feature(filter.FirstFeatureId, 0));
            }
        }

        /// <summary>
        /// dependency contains feature.
        /// </summary>
        /// <param name="select"></param>
        /// <param name="dep"></param>
        /// <param name="feature"></param>
        /// <param name="robotNumber"></param>
        [Obsolete]
        private void AddDependencySelection(SelectionItems select, Dependency dep, Feature feature, int robotNumber)
        {
            // The stack comes from the robot's filtered features; a null or empty result means
            // there is nothing to resolve.
            DependencySelection cloneModel = BuildDependencySelection(feature.FeatureId, robotNumber);

            if (cloneModel != null && cloneModel.Selection.Count > 0)
            {
                // protection dependency is not null
                if (dep != null)
                {
                    foreach (string appendFeature in dep.DependencyAndFeatures)
                    {
                        // The dependency's AND features are pushed on top of the stack with this
                        // robot number, so the last one listed ends up on top.
                        cloneModel.Selection.Push(new Feature(appendFeature, robotNumber));
                    }
                }
                // The status becomes FoundDependencies only when a non-empty stack was actually
                // added.
                select.Status = SelectionStatus.FoundDependencies;
                select.DependencySelections.Add(cloneModel);
            }

            // The feature is added whether or not a stack was built, and the rules are applied
            // only after that add.
            AddRobotFeature(feature, robotNumber);

            // check both of rule and register feature information.
            ApplyFeatureRules(feature);
        }

        private DependencySelection BuildDependencySelection(String featureId, int robotNumber)
        {
            // This default key is used whenever the last filtered feature's name yields no
            // mapping.
            string invalidatedOrFeature = StringTable.qv(15797);

            List<Feature> subjectStack = FilterFeatures(robotNumber).ToList();

            // With no filtered features on this robot there is nothing to base a selection on, so
            // null is returned.
            if (subjectStack.Count == 0)
            {
                return null;
            }

            // Only the last feature in the filtered sequence chooses the key.
            invalidatedOrFeature = LookupFeatureKey(subjectStack.ElementAt(subjectStack.Count - 1).FeatureId);

            if (invalidatedOrFeature == null)
            {
                invalidatedOrFeature = StringTable.qv(15797);
            }

            return BuildSelection(invalidatedOrFeature, featureId, robotNumber);
        }

        private string LookupFeatureKey(string featureId)
        {
            // keys and values are parallel arrays, and a key found at index i maps to the value at
            // that same index.
            string[] keys = new string[ConstantTable.qy(5)];
            keys[0] = StringTable.qv(15785);
            keys[1] = StringTable.qv(15849);
            keys[ConstantTable.qy(6)] = StringTable.qv(15669);
            keys[ConstantTable.qy(2)] = StringTable.qv(15635);

            string[] values = new string[ConstantTable.qy(5)];
            values[0] = StringTable.qv(15797);
            values[1] = StringTable.qv(15717);
            values[ConstantTable.qy(6)] = StringTable.qv(15705);
            values[ConstantTable.qy(2)] = StringTable.qv(15709);

            char primarySeparator = (char)ConstantTable.qy(19);
            char secondarySeparator = (char)ConstantTable.qy(20);

            // The trimmed display name is matched, not the id, so leading or trailing spaces do
            // not affect the split.
            string name = GetFeatureInformation(featureId).Name.Trim();

            if (name.Contains(primarySeparator))
            {
                // Only the segment after the last primary separator is used, and it is matched as
                // a substring of each key in array order, so the first key containing it wins.
                string[] parts = name.Split(primarySeparator);
                foreach (string key in keys)
                {
                    // A name that ends in the separator leaves an empty last segment, which every
                    // key contains, so the first value is returned.
                    if (key.Contains(parts[parts.Length - 1]))
                    {
                        return values[Array.IndexOf(keys, key)];
                    }
                }
                // A name containing the primary separator never falls through to the secondary
                // separator check, even when no key matches.
                return null;
            }

            if (name.Contains(secondarySeparator))
            {
                string[] parts = name.Split(secondarySeparator);
                foreach (string key in keys)
                {
                    if (key.Contains(parts[parts.Length - 1]))
                    {
                        return values[Array.IndexOf(keys, key)];
                    }
                }
            }
            // Names containing neither separator, or whose last segment matches no key, give null,
            // and the caller then uses its default key.
            return null;
        }
    }

}
