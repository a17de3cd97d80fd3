/*
 * Moves features whose ids match the given ids, ignoring case, out of the class's FeatureLists and
 * returns them in a new list. The type argument picks where to look. With 0, system features are
 * searched in list 0 and all other features in every list from index 1 upward. With any other
 * value, system features are searched in list 0 and all others only in the list at that index. Ids
 * with no match are skipped silently.
 */
using System.Security;
using System.Collections.Generic;

namespace OptionManager
{
    #region "RoboticsOption Class"

    /// <summary>
    /// This class provides support for selecting robotics options which includes robotic specific system options
    /// and robot specific robotics options.
    /// </summary>
    public partial class RoboticsOption
    {
        #region "Private methods"


        //This method takes the features with the given ids out of the feature lists and returns them.
        private List<Feature> RemoveFeatures(List<string> ids, int type)
        {
            // Holds the removed features in the order they are removed, which follows the order of
            // ids.
            List<Feature> feats = new List<Feature>();

            foreach (string id in ids)
            {
                // The body runs once per id: i starts at type, and the final break always leaves
                // the loop; the earlier breaks only end the work on the current id early.
                for (int i = type; ; )
                {
                    // i still equals type here, so this branch is the type 0 case.
                    if (i == 0)
                    {
                        if (GetFeatureInformation(id).Classification == FeatureClassification.System)
                        {
                            foreach (Feature f in FeatureLists[0])
                            {
                                if (f.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                                    id.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    Feature sys = f;

                                    // Breaking right after Remove stops the enumeration before the
                                    // changed list is advanced again, which List<T> would reject
                                    // with an exception.
                                    FeatureLists[0].Remove(sys);
                                    feats.Add(sys);
                                    sys = null;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Break leaves only the foreach, so a feature with the same id in
                            // several lists is removed from each, and feats can then hold more
                            // than one entry for that id.
                            for (int j = 1; j < MaximumNumberOfFeatureClassifications; j++)
                            {
                                foreach (Feature f in FeatureLists[j])
                                {
                                    if (f.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                                        id.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                                    {
                                        Feature sys = f;

                                        FeatureLists[j].Remove(sys);
                                        feats.Add(sys);
                                        sys = null;

                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {

                        // Here the match is found first and removed after the loop, outside the
                        // enumeration.
                        bool contains = false;
                        Feature tmp = null;

                        // In this branch, system features are taken from list 0 whatever type is,
                        // never from FeatureLists[type].
                        if (GetFeatureInformation(id).Classification == FeatureClassification.System)
                        {
                            foreach (Feature f in FeatureLists[0])
                            {
                                if (f.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                                    id.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    contains = true;
                                    tmp = f;
                                    break;
                                }
                            }

                            if (!contains)
                            {
                                // No match: leave the for loop and go on with the next id.
                                break;
                            }

                            FeatureLists[0].Remove(tmp);

                            feats.Add(tmp);
                            tmp = null;
                        }
                        else
                        {
                            // Other features are looked for only in the list at index type; for
                            // example, type 2 removes a match from FeatureLists[2] and leaves any
                            // copy in other lists.
                            foreach (Feature f in FeatureLists[type])
                            {
                                if (f.FeatureId.ToLower(System.Globalization.CultureInfo.InvariantCulture) ==
                                    id.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    contains = true;
                                    tmp = f;
                                    break;
                                }
                            }

                            if (!contains)
                            {
                                break;
                            }

                            FeatureLists[type].Remove(tmp);

                            feats.Add(tmp);
                            tmp = null;
                        }
                    }

                    break;
                }
            }

            return feats;
        }

        #endregion
    }
    #endregion
}
