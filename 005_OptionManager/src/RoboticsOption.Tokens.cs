/*
 * Works out which other options a requested option needs, records them as tokens, and decides what
 * happens when an option is unset. GetDependencyTokens looks up the option's dependency rule and
 * follows AND dependencies transitively into one AND token. It then checks the OR list against the
 * conflict rules of every manifest to get mutual or independent OR tokens. ResolveTokenOptions
 * rebuilds such tokens for a requested option and drops duplicates. UnSetOption uses the AND
 * tokens held in tokenCache to find set options that still need the one being removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OptionManager
{
    public partial class RoboticsOption
    {
        #region Underlying Methods - To Find The UsageTokenCount

        /// <summary>
        /// Returns null when no dependency rule exists for the option. Otherwise it returns at most
        /// one AND token plus either one mutual OR token or the tokens built by GetConflictTokens;
        /// the list is empty if the rule has no features.
        /// </summary>
        private IEnumerable<Token> GetDependencyTokens(Option requested)
        {
            List<Token> UsageList = new List<Token>();

            // Stays 0 for anything whose runtime type is not exactly RobotOption, so the lookup
            // and expansion use the plain option code.
            int optionRobotIndex = 0;

            if (requested.GetType() == typeof(RobotOption))
            {
                optionRobotIndex = ((RobotOption)requested).RobotIndex;
            }

            Dependency requestedOptionDependency = GetDependencyList(ProposeOptionCodeCombinedWithRobotID(
                requested.OptionID, optionRobotIndex));
            if (requestedOptionDependency == null)
            {
                return null;
            }

            IEnumerable<string> TokenFeatureList = new List<string>();

            if (requestedOptionDependency.DependencyAndFeatures != null && requestedOptionDependency.DependencyAndFeatures.Count > 0)
            {

                // The returned sequence is the shared featureBuffer itself, not a copy.
                TokenFeatureList = ExpandDependencies(requestedOptionDependency.DependencyAndFeatures, requestedOptionDependency.DependencyAndFeatures.Count, optionRobotIndex);
            }
            if (TokenFeatureList.Count() > 0)
            {
                // ToList copies the buffer here; the copy is needed because featureBuffer is
                // cleared before returning.
                UsageList.Add(CreateToken(TokenFeatureList.ToList(), requested));
            }

            //Look for OR Constraints
            if (HasDependencyFeatures(requestedOptionDependency))
            {
                Token orToken = BuildDependencyToken(requestedOptionDependency, requested);
                // BuildDependencyToken marks the token mutual when one conflict rule covers every
                // OR feature; otherwise the OR features are split against the conflict rules.
                if (orToken.TokenState == TokenStatus.OrTokenIndependent)
                {
                    UsageList.AddRange(GetConflictTokens(requestedOptionDependency.DependencyORFeatures, requested, true));
                }
                if (orToken.TokenState == TokenStatus.OrTokenMutual)
                {
                    UsageList.Add(orToken);
                }
            }
            // Empties the shared buffer so the next expansion does not inherit this option's
            // features; the early null return happens before the buffer is filled.
            featureBuffer.Clear();
            return UsageList;

        }

        /// <summary>
        /// For each conflict rule sharing some but not all of the input IDs, adds a token of only
        /// the shared IDs. Example: inputs {A,B,C} and rule {A,B,X} give token {A,B}. If no rule
        /// qualifies, one independent token of all inputs is returned, so the result is never
        /// empty.
        /// </summary>
        private IEnumerable<Token> GetConflictTokens(ICollection<string> inputOptionIDList, Option reqOption, bool traverseAgain)
        {
            List<Token> dep = new List<Token>();
            List<Conflict> conflictRules = new List<Conflict>();

            foreach (ProductManifestReader manifest in ManifestReaders)
            {
                conflictRules.AddRange(manifest.RulesInfo.conflictsDB);
            }


            foreach (var conrule in conflictRules)
            {
                List<string> consfeatures = new List<string>(ExpandConflictFeatures(conrule));
                if (HasUnmatchedFeatures(consfeatures, inputOptionIDList))
                {
                    dep.Add(CreateTokenWithState(consfeatures.ToList().Intersect(inputOptionIDList).ToList(),
                        reqOption, traverseAgain));
                }
            }

            if (dep.Count() == 0)
            {
                dep.Add(CreateTokenWithState(inputOptionIDList, reqOption, false));
            }

            return dep;

        }

        /// <summary>
        /// True only for partial overlap. A rule that contains every option ID, or none of them,
        /// gives false. The intersection is distinct, so duplicate IDs in the option set lower the
        /// chance of a full match.
        /// </summary>
        bool HasUnmatchedFeatures(IEnumerable<string> ruleFeatureSet, ICollection<string> optionfeatureset)
        {
            int count = ruleFeatureSet.Intersect(optionfeatureset).Count();
            if (count > 0)
            {
                return count < optionfeatureset.Count();
            }
            return false;
        }



        /// <param name="robotNumber">Robot number can contain value only if 
        /// derived from a robot option else equal to zero</param>
        private IEnumerable<string> ExpandDependencies(ICollection<string> inputOptionIDList, int numberOfFeatures, int robotNumber)
        {

            // Starts from the inputs so each pass keeps what it already had and adds one more
            // level of AND dependencies.
            List<string> retList = new List<string>(inputOptionIDList);

            foreach (string featureId in inputOptionIDList)
            {
                Dependency dependency = GetDependencyList(ProposeOptionCodeCombinedWithRobotID(featureId, robotNumber));

                if (dependency != null)
                {
                    if (dependency.DependencyAndFeatures != null)
                    {
                        retList.AddRange(dependency.DependencyAndFeatures);
                    }
                }
            }
            //At end of recursion, return the final feature list
            if (retList.Distinct().Union(inputOptionIDList.Distinct()).Count() == inputOptionIDList.Distinct().Count())
            {
                // Appends to featureBuffer rather than replacing it; callers must clear it between
                // expansions.
                featureBuffer.AddRange(inputOptionIDList.Distinct());
                return featureBuffer;
            }
            //I dont need to know the number of features
            return ExpandDependencies(retList, retList.Count(), robotNumber);

        }

        private bool HasDependencyFeatures(Dependency requestedOptionDependency)
        {
            if (requestedOptionDependency == null)
            {
                return false;
            }
            if (requestedOptionDependency.DependencyORFeatures != null && requestedOptionDependency.DependencyORFeatures.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A conflict rule that covers every OR feature makes the token mutual; otherwise it is
        /// independent.
        /// </summary>
        private Token BuildDependencyToken(Dependency requestedOptionDependency, Option requested)
        {
            if (HasConflictWith(requestedOptionDependency.DependencyORFeatures))
            { return CreateTokenWithState(requestedOptionDependency.DependencyORFeatures, requested, true); }
            return CreateTokenWithState(requestedOptionDependency.DependencyORFeatures, requested, false);

        }

        /// <summary>
        /// isMutual true maps to OrTokenMutual and false to OrTokenIndependent. Callers pass
        /// traverseAgain or the conflict test result through this flag.
        /// </summary>
        private Token CreateTokenWithState(ICollection<string> newCollection, Option requested, bool isMutual)
        {
            Token retTok = BuildToken(newCollection, requested);

            retTok.TokenState = isMutual ? TokenStatus.OrTokenMutual : TokenStatus.OrTokenIndependent;
            return retTok;
        }

        private Token CreateToken(ICollection<string> newCollection, Option requested)
        {
            Token retTok = BuildToken(newCollection, requested);

            retTok.TokenState = TokenStatus.AndToken;
            return retTok;
        }

        private Token CreateConflictToken(Conflict conflict, Option requested)
        {
            Token retTok = BuildToken(conflict.ConflictFeatures, requested);

            retTok.TokenState = TokenStatus.ConflictToken;
            return retTok;
        }


        /// <summary>
        /// Each feature ID is turned into an option through CreateOption with the requested option,
        /// and the requested option becomes the token's reference.
        /// </summary>
        private Token BuildToken(ICollection<string> newCollection, Option requested)
        {
            Token retTok = new Token();
            foreach (var featureId in newCollection)
            {
                retTok.AddOption(CreateOption(featureId, requested));
            }
            retTok.SetReferenceOption(requested);
            return retTok;
        }

        /// <summary>
        /// Non-robot features always get 0. Robot features get the given robot number, or 1 when
        /// the number is 0 or negative. Example: with robotNumber 3, a robot feature maps to 3 and
        /// a system feature to 0.
        /// </summary>
        private Feature GetFeature(string featureId, int robotNumber)
        {
            int featureRobotNumber;

            if (robotNumber > 0)
            {
                featureRobotNumber = GetFeatureInformation(featureId).Classification == FeatureType.Robot ? robotNumber : 0;
            }
            else
            {
                featureRobotNumber = GetFeatureInformation(featureId).Classification == FeatureType.Robot ? 1 : 0;
            }

            return new Feature(featureId, featureRobotNumber);
        }

        private bool IsRobotFeature(string feature)
        {
            return GetFeatureInformation(feature).Classification == FeatureType.Robot;
        }

        private string GetFeatureName(string featureID)
        {
            return GetFeatureInformation(featureID).Name;
        }


        #endregion

        #region Sub Methods That Test Names and Codes

        /// <summary>
        /// Gathers conflict rules from every manifest and returns true at the first rule whose
        /// expanded features include every name in the list.
        /// </summary>
        bool HasConflictWith(ICollection<string> namesList)
        {
            List<Conflict> conflictRules = new List<Conflict>();
            foreach (ProductManifestReader manifest in ManifestReaders)
            {
                conflictRules.AddRange(manifest.RulesInfo.conflictsDB);
                
            }
            foreach (var conrule in conflictRules)
            {
                if (ContainsAllFeatures(ExpandConflictFeatures(conrule), namesList))
                {
                    return true;
                }
            }
            return false;
        }


        bool ContainsAllFeatures(IEnumerable<string> ruleFeatures, ICollection<string> optionFeatures)
        {
            // Compares a distinct intersection with the full count, so duplicate names make this
            // false. An empty option list counts as fully contained.
            return optionFeatures.Intersect(ruleFeatures).Count() == optionFeatures.Count();
        }

        #endregion

        #region Recalulcation Helper Methods

        /// <summary>
        /// Returns null for null input. Tokens with no options are dropped. Each kept token gets
        /// fresh options built for the requested option, but it keeps its original reference option
        /// and state.
        /// </summary>
        private IEnumerable<Token> ResolveTokenOptions(IEnumerable<Token> deltaListOfFeatures, Option requested)
        {
            if (deltaListOfFeatures == null)
            {
                return null;
            }

            List<Token> UsageList = new List<Token>();
            Token resolvedToken = null;
            foreach (Token structureToken in deltaListOfFeatures)
            {
                // Skips a token equal in state and option sets to one already resolved, so
                // duplicates collapse to the first one.
                if (!MatchesTokens(structureToken, UsageList))
                {
                    resolvedToken = new Token();
                    if (structureToken.GetOptions().Count() > 0)
                    {
                        foreach (var feature in structureToken.GetOptions())
                        {
                            resolvedToken.AddOption(CreateOption(feature.OptionID, requested));
                        }
                        resolvedToken.SetReferenceOption(structureToken.GetReferenceOption());
                        UsageList.Add(resolvedToken);
                        resolvedToken.TokenState = structureToken.TokenState;
                    }
                }
            }

            return UsageList;
        }

        /// <summary>
        /// Two tokens match when they have the same state and their system and robot option sets
        /// are equal as sets, using the options' own equality. Count checks run before intersection
        /// checks, so a subset alone does not match.
        /// </summary>
        private bool MatchesTokens(Token structureToken, IEnumerable<Token> UsageList)
        {
            IEnumerable<Option> systemOptions = structureToken.GetSystemOptions();
            IEnumerable<Option> robotOptions = structureToken.GetRobotsOptions();

            foreach (Token item in UsageList) 
            {
                if (item.TokenState != structureToken.TokenState)
                {
                    continue;
                }

                List<Option> sos = new List<Option>(item.GetSystemOptions());
                List<Option> ros = new List<Option>(item.GetRobotsOptions());

                if (sos.Distinct().Count() != systemOptions.Distinct().Count())
                {
                    continue;
                }

                if (sos.Intersect(systemOptions).Count() != systemOptions.Count())
                {
                    continue;
                }

                if (ros.Distinct().Count() != robotOptions.Distinct().Count())
                {
                    continue;
                }

                if (ros.Intersect(robotOptions).Count() == robotOptions.Count())
                {
                    return true;
                }
            }

            return false;
        }


        #endregion

        #region Set Option Methods

        /// <summary>
        /// Returns NoDP when the option is not set. If set options still depend on it through
        /// cached AND tokens, it returns Recalculate with those options. If no such dependant
        /// exists and the option has no cache entry, or its entry is empty, the option is removed.
        /// Otherwise the decision goes to EvaluateOption.
        /// </summary>
        public DPResponse UnSetOption(Option inputOption)
        {
            ValidateOption(inputOption);
            DPResponse response = new DPResponse(inputOption);

            if (!ContainsOption(inputOption))
            {
                response.DPResponseState = ResponseStatus.NoDP;
                return response;
            }
            // Collects the set options whose cached AND token includes this option. It is built
            // before any branch because every path that calls ApplyOptionToToken uses it.
            Token redundancyToken = FindMatchingToken(inputOption);

            // Checking Exists first keeps Get from being called for an option that has no cache
            // entry.
            if (!tokenCache.Exists(inputOption.OptionID)) 
            {
                return ApplyOptionToToken(inputOption, redundancyToken);
            }
            if (redundancyToken.GetOptions().Count() > 0)
            {
                return ApplyOptionToToken(inputOption, redundancyToken);
                
            }
            // A cache entry that holds no tokens is treated like no entry: the option is removed.
            if (tokenCache.Get(inputOption.OptionID).Count() > 0)
            {
                return EvaluateOption(inputOption);
            }
            return ApplyOptionToToken(inputOption, redundancyToken);
        }


        /// <summary>
        /// Only the first AND token of each cache entry is checked. Requests whose runtime type is
        /// neither RobotOption nor SystemOption match nothing, so the returned token is empty.
        /// </summary>
        private Token FindMatchingToken(Option requested)
        {
            Token redundancyToken = new Token();
           

            foreach (var optionId in tokenCache.Keys())
            {
                Token tempToken = tokenCache.Get(optionId).FirstOrDefault(x => x.TokenState == TokenStatus.AndToken);

                if (tempToken == null)
                {
                    continue;
                }
                if (tempToken.GetOptions().Count() == 0 )
                {
                    continue;
                }
                if (requested.GetType() == typeof(RobotOption))
                {
                    foreach (RobotOption item in tempToken.GetRobotsOptions())
                    {
                        if (requested.Equals(item))
                        {
                        // The dependant option is created for the requested option and added only
                        // if it is currently set.
                        Option tempOption = CreateOption(optionId, requested);
                        if (ContainsOption(tempOption))
                        {
                            redundancyToken.AddOption(tempOption);
                        }
                        }
                    }
                    // Skips the system-option check, which cannot apply to a robot request.
                    continue;
                }
                if (requested.GetType() == typeof(SystemOption))
                {
                    foreach (SystemOption item in tempToken.GetSystemOptions())
                    {
                        if (requested.Equals(item))
                        {
                            Option tempOption = CreateOption(optionId, requested);
                            if (ContainsOption(tempOption))
                            {
                                redundancyToken.AddOption(tempOption);
                            }
                        }
                    }
                }
                

            }

            return redundancyToken;
        }

        /// <summary>
        /// If dependants remain, the token is re-labelled as an AND token that refers to the option
        /// being unset and returned with Recalculate, and nothing is removed. Otherwise the option
        /// is removed and NoDP is returned.
        /// </summary>
        private DPResponse ApplyOptionToToken(Option requested, Token redundancyToken)
        {
            DPResponse returnResponse = new DPResponse(requested);
            int count = redundancyToken.GetOptions().Count();

            if (count > 0)
            {
                redundancyToken.SetReferenceOption(requested);
                redundancyToken.TokenState = TokenStatus.AndToken;
                returnResponse.DPResponseState = ResponseStatus.Recalculate;
                returnResponse.AddToken(redundancyToken);
                return returnResponse;
            }

            RemoveOption(requested);
            returnResponse.DPResponseState = ResponseStatus.NoDP;
            return returnResponse;
        }

        #endregion

    }
}
