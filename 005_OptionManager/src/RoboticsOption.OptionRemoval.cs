/*
 * Removes an option from the active set and works out which other options depend on it.
 * EvaluateOption drives this. It looks up the option's cached tokens and takes the first AND
 * token. For licensed robot features it widens that token through ResolveToken. It then removes
 * the option and passes the token to MergeTokenOptions, which drops options that other active
 * options also require and adds matching implementing features. The outcome goes into a DPResponse
 * with a status, while RawUnSetOption removes an option with no evaluation.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;
namespace OptionManager
{
    public partial class RoboticsOption
    {
        /// <summary>
        /// Non-robot features become a SystemOption. Robot features become a RobotOption with robot
        /// index 1 and an empty path. When input is exactly a RobotOption (the type check excludes
        /// subclasses), its RobotIndex is copied. This lets cache keys rebuilt in MergeTokenOptions
        /// be checked against the same robot as the option being evaluated.
        /// </summary>
        private Option CreateOption(String OptionName, Option input = null)
        {
            if (!IsRobotFeature(OptionName))
            {
                return new SystemOption { OptionID = OptionName, OptionDisplayName = GetFeatureName(OptionName) };
            }

            RobotOption robotOption = new RobotOption();
            robotOption.RobotIndex = 1;
            robotOption.OptionID = OptionName;
            robotOption.OptionDisplayName = GetFeatureName(OptionName);
            robotOption.Path = String.Empty;
            if (input != null)
            {
                RobotOption inputObject = null;

                if (input.GetType() == typeof(RobotOption))
                {
                    inputObject = (RobotOption)input;
                    robotOption.RobotIndex = inputObject.RobotIndex;
                }
            }
            return robotOption;
        }

        private DPResponse EvaluateOption(Option inputOption)
        {
            IEnumerable<Token> ListToken = null;
            DPResponse response = new DPResponse (inputOption);
            // Retrive information about the options available
            // fetch the list of options
            ListToken = new List<Token>();
            // The empty list is replaced at once, and a null result from ResolveTokenOptions makes
            // the method return null instead of a response.
            ListToken = ResolveTokenOptions(tokenCache.Get(inputOption.OptionID), inputOption);

            if (ListToken == null)
            {
                return null;
            }
            Token selectedToken = null;
            // Only the first AND token counts; any further tokens for this option are ignored.
            selectedToken = (ListToken.Where(x => x.TokenState == TokenStatus.AndToken)).FirstOrDefault();

            if (inputOption.GetType() == typeof(RobotOption))
            {
                if (GetFeatureInformation(inputOption.OptionID).IsRequiresLicense)
                {
                    Token requiredTokenObject = null;
                    requiredTokenObject = (ListToken.Where(x => x.TokenState == TokenStatus.AndToken)).FirstOrDefault();
                    // ResolveToken yields an AND token holding the first set robot option from
                    // this token plus that robot's own AND options, or an empty token if none is
                    // set. Those options are appended to selectedToken, which is created first if
                    // the option had no AND token.
                    requiredTokenObject = ResolveToken(requiredTokenObject, inputOption);

                    if (selectedToken == null)
                    {
                        selectedToken = new Token();
                    }

                    foreach (var technologyOption in requiredTokenObject.GetOptions())
                    {
                        selectedToken.AddOption(technologyOption);
                    }
                }
            }

            // With no dependent options the option is simply removed and reported as NoDP,
            // skipping the merge.
            if (selectedToken == null || selectedToken.GetOptions().Count() == 0)
            {
                RemoveOption(inputOption);
                response.DPResponseState = ResponseStatus.NoDP;
                return response;
            }

            Token selectedTokenWithReturnedOptions = null;
            // The merge runs before RemoveOption, so ContainsOption inside MergeTokenOptions still
            // sees this option as set; its equality check skips it.
            selectedTokenWithReturnedOptions = MergeTokenOptions(selectedToken, inputOption);
            RemoveOption(inputOption);

            if (selectedTokenWithReturnedOptions != null && selectedTokenWithReturnedOptions.GetOptions().Count() > 0)
            {
                RemoveTokenOptions(selectedTokenWithReturnedOptions);
                response.AddToken(selectedTokenWithReturnedOptions);
                // ToList takes a snapshot so the token can be emptied while its options are
                // enumerated.
                foreach (var option in selectedTokenWithReturnedOptions.GetOptions().ToList())
                {
                    selectedTokenWithReturnedOptions.RemoveOption(option);
                }
            }

            // A null merge result from MergeTokenOptions' early exits falls through to NoDP.
            if (selectedTokenWithReturnedOptions != null)
            {
                if (selectedTokenWithReturnedOptions.GetOptions().Count() == 0)
                {
                    response.DPResponseState = ResponseStatus.NoDP;
                }
                else
                {
                    response.DPResponseState = ResponseStatus.LicenseNotInstalled;
                }
                return response;
            }
            response.DPResponseState = ResponseStatus.NoDP;
            return response;
        }

        private Token MergeTokenOptions(Token input, Option inputOption)
        {
            if (input == null)
            {
                return null;
            }

            // Returns null for an AND token of only system options when the option's name is
            // counted more than ConstantTable.qy(6) times.
            if (CountOptionsNamed(inputOption.OptionID) > ConstantTable.qy(6) && input.TokenState == TokenStatus.AndToken && input.GetOptions().All(x => x is SystemOption))
            {
                return null;
            }

            // Returned unchanged when input ends up empty, so that case yields an empty Token, not
            // null.
            Token returnInputOptionObject = new Token();
            IEnumerable<RobotOption> robotsSet = new List<RobotOption>();
            // Collects the options of input that also appear in the AND token of another currently
            // set option.
            Token isHelpTopic = new Token();
            isHelpTopic.TokenState = TokenStatus.AndToken;

            IEnumerator<String> enumerator = tokenCache.Keys().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    String value = enumerator.Current;
                    Option optionName = CreateOption(value, inputOption);
                    if (ContainsOption(optionName))
                    {
                        if (optionName.Equals(inputOption) != true)
                        {
                            IEnumerable<Token> licenceVal = new List<Token>();
                            licenceVal = tokenCache.Get(value);
                            if (licenceVal == null)
                            {
                                // A key with no cached tokens aborts the whole merge with null;
                                // the finally block still disposes the enumerator.
                                return null;
                            }
                            Token tokenExclusions = (licenceVal.Where(x => x.TokenState == TokenStatus.AndToken)).FirstOrDefault<Token>();
                            if (tokenExclusions != null)
                            {
                                if (tokenExclusions.GetOptions().Count<Option>() != 0)
                                {
                                    // Example: input holds {A, B} and another set option's AND
                                    // token holds {B, C}, so B is collected.
                                    IEnumerable<SystemOption> systemModule = input.GetSystemOptions().Intersect(tokenExclusions.GetSystemOptions());
                                    robotsSet = input.GetRobotsOptions().Intersect(tokenExclusions.GetRobotsOptions());
                                    foreach (var module in systemModule)
                                    {
                                        isHelpTopic.AddOption(module);
                                    }
                                    foreach (var module in robotsSet)
                                    {
                                        isHelpTopic.AddOption(module);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (enumerator != null) { enumerator.Dispose(); }
            }
            // Shared options are removed, so input keeps only what this option alone required, {A}
            // in the example.
            foreach (var modules in isHelpTopic.GetOptions())
            {
                input.RemoveOption(modules);
            }
            enumerator = tokenCache.Keys().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    String optionValue = enumerator.Current;
                    Token tokenWriteValue = new Token();
                    tokenWriteValue = (tokenCache.Get(optionValue).Where(x => x.TokenState == TokenStatus.AndToken)).FirstOrDefault<Token>();

                    if (tokenWriteValue != null)
                    {
                        if (tokenWriteValue.GetOptions().Count<Option>() != 0)
                        {
                            // A candidate AND token smaller than the shared set cannot cover it,
                            // so it is skipped before MatchesTokens is called.
                            if (tokenWriteValue.GetOptions().Count<Option>() < isHelpTopic.GetOptions().Count<Option>())
                            {
                                continue;
                            }
                            if (!MatchesTokens(isHelpTopic, tokenCache.Get(optionValue)))
                            {
                                continue;
                            }
                            // Only FeatureImplements features whose name is counted exactly once
                            // qualify.
                            if (GetFeatureInformation(optionValue).Classification != FeatureType.FeatureImplements || CountOptionsNamed(optionValue) != 1)
                            {
                                continue;
                            }
                            // The candidate and the whole shared set go back into input. In the
                            // example, a qualifying key Y turns {A} into {A, Y, B}.
                            Option outputOption = CreateOption(optionValue, inputOption);
                            input.AddOption(outputOption);
                            foreach (var moduleDetails in isHelpTopic.GetOptions())
                            {
                                input.AddOption(moduleDetails);
                            }
                        }
                    }
                }
            }
            finally
            {
                if (enumerator != null) { enumerator.Dispose(); }
            }
            if (input.GetOptions().Count<Option>() > 0)
            {
                // The token is tagged with the option being removed and marked as an AND token.
                input.SetReferenceOption(inputOption);
                returnInputOptionObject = input;
                returnInputOptionObject.TokenState = TokenStatus.AndToken;
            }
            return returnInputOptionObject;
        }
        /// <summary>
        ///  Raw method for Desigin partner to unset the options
        /// </summary>
        /// <param name="inputOption"></param>
        public void RawUnSetOption(Option inputOption)
        {
            // Validation runs before the membership check; an option that is not set is left
            // alone.
            ValidateOption(inputOption);
            if (false == ContainsOption(inputOption))
            {
                return;
            }
            RemoveOption(inputOption);
        }

        private Token ResolveToken(Token input, Option inputOption)
        {
            RobotOption selectedRobotOption = null;
            Token returnInputOptionObject = new Token();
            returnInputOptionObject.TokenState = TokenStatus.AndToken;
            selectedRobotOption = null;

            if (input != null && input.GetRobotsOptions().Count() > 0)
            {
                // The first robot option that is currently set wins, and its tokens are cached
                // before tokenCache is read for it.
                foreach (var robotOption in input.GetRobotsOptions())
                {
                    if (ContainsOption(robotOption))
                    {
                        CacheTokens(robotOption);
                        selectedRobotOption = robotOption;
                        break;
                    }
                }
            }

            if (selectedRobotOption == null)
            {
                // No listed robot is set, so the empty AND token adds nothing in EvaluateOption.
                return returnInputOptionObject;
            }

            IEnumerable<Token> robotTokens = new List<Token>();
            robotTokens = ResolveTokenOptions(tokenCache.Get(selectedRobotOption.OptionID), inputOption);
            if (robotTokens != null)
            {
                // If the robot has an AND token, that token itself receives the robot option;
                // otherwise the fresh token does.
                returnInputOptionObject = (robotTokens.Where(x => x.TokenState == TokenStatus.AndToken)).FirstOrDefault() ?? returnInputOptionObject;
            }
            returnInputOptionObject.AddOption(selectedRobotOption);
            return returnInputOptionObject;
        }
    }
}
