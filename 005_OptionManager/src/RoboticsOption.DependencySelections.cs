/*
 * Builds and expands the dependency choices for one robot's option features. BuildSelection asks
 * CountDependencyValue how many option slots apply (at most two), then gathers manifest features
 * named with those slot prefixes and ending in the root search suffix into a stack.
 * ExpandSelectionItems takes such selections and, for each one, queues the chosen features with
 * their AND dependencies. Unless a conflict is already present, it also queues the first OR
 * alternative and that alternative's AND dependencies. It drops any selection whose feature set
 * matches one already kept. Dependency rules come from the first manifest reader that has one, and
 * per-robot features live in FeatureLists indexed by robot number.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace OptionManager
{
    public partial class RoboticsOption
    {
        /// <summary>
        /// Returns null when no robot option feature can be found or the slot count is zero.
        /// Otherwise it returns a selection whose stack holds the matching feature ids, with the
        /// last match on top.
        /// </summary>
        private DependencySelection BuildSelection(string strRootFeatureSearch, string strFeatureID, int nRobotNumber)
        {
            String Option = "Option";
            List<String> NowSelectFeatureLists = new List<String>();
            Stack<Feature> NowSelectStack = new Stack<Feature>();
            int nOptionCount = 0;

            // An id with this prefix is replaced by the first Option feature recorded for this
            // robot before any counting happens.
            if (strFeatureID.StartsWith(StringTable.qv(15502)))
            {
                strFeatureID = FindRobotFeatureId(nRobotNumber);
            }
            if (strFeatureID == null)
                return null;

            // Only Option-prefixed ids get a count; any other id leaves the count at zero and the
            // method returns null.
            if (strFeatureID.StartsWith(Option) || strFeatureID.StartsWith("OptionOR"))
            {
                nOptionCount = CountDependencyValue(strFeatureID, nRobotNumber);
            }

            if (nOptionCount == 0)
                return null;

            List<String> NowSelectOptionLists = new List<String>();
            // With a count of 2 the prefixes are Option1 and Option2; CountDependencyValue never
            // returns more than 2.
            for (int i = 1; i <= nOptionCount; i++)
            {
                NowSelectOptionLists.Add("Option" + i.ToString());
            }

            // A manifest feature qualifies when it starts with one of the prefixes and ends with
            // "/" plus the root search text, e.g. Option1/X for a root of X.
            foreach (Feature data in CollectFeatures(nRobotNumber))
            {
                foreach (string NowSelectItem in NowSelectOptionLists)
                {
                    if (data.FeatureId.StartsWith(NowSelectItem) && data.FeatureId.EndsWith("/" + strRootFeatureSearch))
                        NowSelectFeatureLists.Add(data.FeatureId);
                }
            }

            // Pushing reverses the order, so the feature matched last ends up on top of the stack.
            foreach (string NowSelectItem in NowSelectFeatureLists)
            {
                Feature NowFeature = new Feature(NowSelectItem, nRobotNumber);
                NowSelectStack.Push(NowFeature);
            }
            return new DependencySelection(NowSelectStack);
        }

        /// <summary>
        /// Scans the robot's feature list in order and returns the first Option-prefixed id whose
        /// feature also carries this robot number, or null when none does.
        /// </summary>
        private String FindRobotFeatureId(int nRobotNumber)
        {
            String Option = "Option";
            foreach (Feature item in FeatureLists[nRobotNumber])
            {
                if (item.FeatureId.StartsWith(Option))
                {
                    if (item.RobotNumber != nRobotNumber)
                        continue;
                    return item.FeatureId;
                }
            }
            return null;
        }

        /// <summary>
        /// Yields 0, 1 or 2. For an OptionOR id with no robot option feature the result is 1
        /// outright. Otherwise the OR rules may supply a digit, the OptionOR prefix or a primary
        /// feature adds one, and a required robot feature adds one, with the sum capped at 2.
        /// </summary>
        private int CountDependencyValue(String strOption, int nRobotNumber)
        {
            int nCount = 0;
            String FindOptions = null;
            String OptionOR = "OptionOR";
            String strSelection = FindRobotFeatureId(nRobotNumber);
            Dependency dependency;

            if (strOption.StartsWith(OptionOR) && strSelection == null)
                return 1;

            // For OptionOR ids the rule is looked up under the robot's current option feature
            // rather than under the OptionOR id itself.
            if (strOption.StartsWith(OptionOR) && strSelection != null)
                dependency = FindDependency(strSelection, nRobotNumber);
            else
                dependency = FindDependency(strOption, nRobotNumber);

            List<string> m_Options = new List<string>();

            // A feature without a dependency rule has no OR features to count.
            foreach (String FindItem in (dependency ?? new Dependency()).DependencyORFeatures)
            {
                // Each OR entry may list several alternatives joined by '|'; only tokens starting
                // with lowercase option are kept.
                String[] Option = FindItem.Split('|');

                foreach (String Item in Option)
                {
                    if (Item.StartsWith("option"))
                    {
                        m_Options.Add(Item);
                    }
                }
            }

            // The digit is used only when all kept tokens are identical: option1|option1 gives 1,
            // while option1|option2 or no tokens gives nothing. Only the single character after
            // option is read, and Convert.ToInt32 throws if it is not a digit.
            if (m_Options.Distinct().Count() == 1)
            {
                if (m_Options[0].StartsWith("option"))
                {
                    FindOptions = m_Options[0].Substring("option".Length, 1);
                }
            }

            if (FindOptions != null)
                nCount += Convert.ToInt32(FindOptions);

            if (strOption.StartsWith(OptionOR) || HasPrimaryFeature(nRobotNumber))
                nCount += 1;

            if (HasRequiredRobotFeature(nRobotNumber))
                nCount += 1;

            // Example: a token digit of 1, plus 1 for a primary feature, plus 1 for a required
            // robot feature gives 3, which is returned as 2.
            return (nCount >= 2) ? 2 : nCount;
        }

        /// <summary>
        /// Removes every Option-prefixed feature owned by this robot from its list; a null list is
        /// left untouched.
        /// </summary>
        private void RemoveRobotFeatures(int nRobotNumber)
        {
            String Option = "Option";
            if (FeatureLists[nRobotNumber] == null)
                return;

            List<Feature> DelectFeatureList = new List<Feature>();
            foreach (Feature item in FeatureLists[nRobotNumber])
            {
                if (item.FeatureId.StartsWith(Option))
                {
                    if (item.RobotNumber == nRobotNumber)
                    {
                        DelectFeatureList.Add(item);
                    }
                }
            }
            // Removal runs only after the scan finishes, so the list being enumerated is not
            // changed during the foreach.
            foreach (Feature iData in DelectFeatureList)
            {
                RemoveFeature(iData.FeatureId, nRobotNumber);
            }
        }

        /// <summary>
        /// Every Option-prefixed feature in every manifest becomes a new Feature tagged with the
        /// given robot. An id present in several manifests appears once per manifest.
        /// </summary>
        private IEnumerable<Feature> CollectFeatures(int nRobotNumber)
        {
            String Option = "Option";
            List<Feature> dList = new List<Feature>();
            foreach (ProductManifestReader manifestInformation in ManifestReaders)
            {
                foreach (FeatureInformation featureInfo in manifestInformation.FeaturesInfo)
                {
                    if (featureInfo.Id.StartsWith(Option))
                        dList.Add(new Feature(featureInfo.Id, nRobotNumber));
                }
            }
            return dList;
        }

        /// <summary>
        /// Returns the robot's features whose ids start with ROBOT, in list order.
        /// </summary>
        private IEnumerable<Feature> FilterFeatures(int robotNumber)
        {
            List<Feature> features = new List<Feature>();

            foreach (Feature feature in FeatureLists[robotNumber])
            {
                if (feature.FeatureId.StartsWith("ROBOT"))
                    features.Add(feature);
            }

            return features;
        }

        /// <summary>
        /// Uses an exact, case-sensitive id comparison against the robot's feature list.
        /// </summary>
        private bool ContainsFeatureId(string feature, int robotNumber)
        {
            return FeatureLists[robotNumber].Exists(item => item.FeatureId == feature);
        }

        /// <summary>
        /// Returns the rule from the first manifest reader that has one for the feature, or null if
        /// none does. A null or empty id throws ArgumentException.
        /// </summary>
        private Dependency FindDependency(string feature, int robotNumber)
        {
            if (String.IsNullOrEmpty(feature))
            {
                throw new ArgumentException("Feature cannot be null or empty!");
            }

            FeatureType featureType = GetFeatureInformation(feature).Classification;

            if (featureType != FeatureType.Robot)
                robotNumber = 0;

            Dependency dependency = null;

            foreach (ProductManifestReader manifestInformation in ManifestReaders)
            {
                Dependency temp = manifestInformation.RulesInfo.GetDependency(feature);

                if (temp != null)
                {
                    dependency = temp;
                    break;
                }
            }
            return dependency;
        }

        /// <summary>
        /// Keeps the input status and rebuilds each selection as the set of features it pulls in.
        /// hasPickupSolution holds the pipe-joined id string of every selection already kept, for
        /// duplicate detection.
        /// </summary>
        private SelectionItems ExpandSelectionItems(SelectionItems data, int robotNumber)
        {
            SelectionItems result = new SelectionItems();
            result.Status = data.Status;
            List<String> hasPickupSolution = new List<String>();

            foreach (DependencySelection selection in data.DependencySelections)
            {
                // Copy of the original selection, used only for membership checks against
                // conflicting features.
                Stack<Feature> nowSelection= new Stack<Feature>(selection.Selection);

                // Collects features in discovery order: each selected item, then its AND
                // dependencies, then possibly one OR alternative. Contains checks keep an equal
                // feature from being queued twice.
                Queue<Feature> nowSelectFQueue = new Queue<Feature>();
                foreach (Feature item in selection.Selection)
                {
                    Dependency dependency = FindDependency(item.FeatureId, robotNumber);

                    if (!nowSelectFQueue.Contains(item))
                        nowSelectFQueue.Enqueue(item);

                    if (dependency != null && dependency.DependencyAndFeatures != null && dependency.DependencyAndFeatures.Count() > 0)
                    {
                        foreach (String andItem in dependency.DependencyAndFeatures)
                        {
                            Feature andFeature = SelectionResolver.ResolveFeature(this, andItem, robotNumber);
                            if (!nowSelectFQueue.Contains(andFeature))
                                nowSelectFQueue.Enqueue(andFeature);
                        }
                    }
                    if (dependency != null && dependency.DependencyORFeatures != null && dependency.DependencyORFeatures.Count() > 0)
                    {
                        // Only the first OR alternative is considered; later ones are ignored.
                        String orItemF = dependency.DependencyORFeatures.First();
                        ICollection<String> conflictFeatures = GetAllConflictFeatures(orItemF);
                        bool bIsSearchAllItem = false;

                        // If any feature conflicting with that alternative is already queued or in
                        // the original selection, the alternative is skipped entirely.
                        if (conflictFeatures.Count > 0)
                        {
                            foreach (string conflictItem in conflictFeatures)
                            {
                                Feature conflictFeature = SelectionResolver.ResolveFeature(this, conflictItem, robotNumber);
                                if (nowSelectFQueue.Contains(conflictFeature) == false &&
                                    nowSelection.Contains(conflictFeature) == false)
                                    continue;
                                bIsSearchAllItem = true;
                                break;
                            }
                        }

                        if (bIsSearchAllItem == false)
                        {
                            Feature orFeature = SelectionResolver.ResolveFeature(this, orItemF, robotNumber);
                            if (!nowSelectFQueue.Contains(orFeature))
                                nowSelectFQueue.Enqueue(orFeature);
                            // The alternative brings its own AND dependencies along, but not its
                            // OR rules.
                            Dependency dependencyOr = FindDependency(orItemF, robotNumber);
                            if (dependencyOr != null && dependencyOr.DependencyAndFeatures != null && dependencyOr.DependencyAndFeatures.Count() > 0)
                            {
                                foreach (String andItem2 in dependencyOr.DependencyAndFeatures)
                                {
                                    Feature andFeature2 = SelectionResolver.ResolveFeature(this, andItem2, robotNumber);
                                    if (!nowSelectFQueue.Contains(andFeature2))
                                        nowSelectFQueue.Enqueue(andFeature2);
                                }
                            }
                        }
                    }
                }
                // Builds an id string like A|B| from every queued item, including repeats, so its
                // pipe count equals the queue length. The stack receives each id only once, with
                // the first occurrence winning, in reversed order.
                Stack<Feature> notRepeatQueueFeatureIDStack = new Stack<Feature>();
                String notRepeatQueueFeatureID = String.Empty;
                foreach (Feature item in nowSelectFQueue)
                {
                    if (!("|" + notRepeatQueueFeatureID).Contains("|" + item.FeatureId + "|"))
                        notRepeatQueueFeatureIDStack.Push(item);
                    notRepeatQueueFeatureID = notRepeatQueueFeatureID + item.FeatureId + "|";
                }
                
                // A selection whose features match one already kept is dropped; otherwise it is
                // added and its id string is recorded.
                if (!ContainsAllSelections(hasPickupSolution, nowSelectFQueue))
                {
                    result.DependencySelections.Add(new DependencySelection(notRepeatQueueFeatureIDStack));
                    hasPickupSolution.Add(notRepeatQueueFeatureID);
                }
            }
            return result;
        }

        /// <summary>
        /// True when some recorded id string has as many pipes as the queue has items and contains
        /// every queued id between pipes. Example: a recorded A|B| matches a queue of B, A. An
        /// empty record list, or a queue of one or no items, returns false, so single-feature
        /// selections are never dropped.
        /// </summary>
        private bool ContainsAllSelections(List<string> hasPickupSolution, Queue<Feature> nowQueue)
        {
            int nDataCount = 0;
            int nQueueCount = nowQueue.Count;
            int nSolutionCount = hasPickupSolution.Count;
            int nFeatureGroupCount;
            bool bHasSame;

            if (nSolutionCount <= 0 || nQueueCount <= 1)
                return false;

            for (int j = 0; j < nSolutionCount; j++)
            {
                nFeatureGroupCount = hasPickupSolution[j].Count(x => x == '|');
                bHasSame = true;
                // A recorded string with a different item count cannot describe the same set, so
                // it is skipped.
                if (nQueueCount != nFeatureGroupCount)
                    continue;

                foreach (Feature iF in nowQueue)
                {
                    // The surrounding pipes keep an id A from matching inside a longer id such as
                    // AB.
                    if (("|" + hasPickupSolution[j]).Contains("|" + iF.FeatureId + "|") == false)
                    {
                        bHasSame = false;
                    }
                }
                nDataCount = bHasSame ? nDataCount + 1 : nDataCount;
            }
            return nDataCount > 0;
        }
    }
}
