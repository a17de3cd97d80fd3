/*
 * Applies a requested option to the current robotics option selection after validation, license,
 * usage-limit and conflict checks. RawSetOption rejects any conflicting option with an exception,
 * caches the option's dependency tokens and adds it. ProcessTokens reads those cached tokens,
 * selects the And-token options automatically and returns Or-token options for the user to pick
 * from. ResolveConflicts and FindConflictResponse instead deselect conflicting options along with
 * their dependencies and report them as a Conflict response. The methods share tokenCache, keyed
 * by OptionID, and the selection read by ContainsOption and changed by AddOption and
 * RemoveTokenOptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LicenseManager;

namespace OptionManager
{
    public partial class RoboticsOption
    {
        /// <summary>
        /// Returns a NoDP response when the option is already selected, and null otherwise, so a
        /// caller can tell that this check did not decide the outcome.
        /// </summary>
        private DPResponse GetAlreadySelectedResponse(Option inputOption)
        {
            DPResponse response = new DPResponse(inputOption);

            if (ContainsOption(inputOption))
            {
                response.DPResponseState = ResponseStatus.NoDP;

                return response;
            }

            return null;
        }

        /// <summary>
        /// Returns null when GetConflicts gives null or no conflict features; otherwise the
        /// response holds the conflict token first, followed by the dependency tokens of each
        /// option in it.
        /// </summary>
        private DPResponse ResolveConflicts(Option inputOption)
        {
            Token conflictToken = default(Token);
            DPResponse response = new DPResponse(inputOption);

            Conflict conflictInformation = GetConflicts(inputOption);

            if (conflictInformation == null)
            {
                return null;
            }

            if (conflictInformation.ConflictFeatures.Count <= 0)
            {
                return null;
            }

            conflictToken = CreateConflictToken(conflictInformation, inputOption);
            response.AddToken(conflictToken);
            response.DPResponseState = ResponseStatus.Conflict;

            // Conflicting options are deselected before their dependency tokens are gathered, and
            // each dependency token is deselected too, so the response lists everything this call
            // removed.
            RemoveTokenOptions(conflictToken);

            foreach (Option o in conflictToken.GetOptions())
            {
                IEnumerable<Token> relatedTokens = GetDependencyTokens(o);

                // A null or empty dependency result leaves that option with no further tokens to
                // remove.
                if (relatedTokens != null && relatedTokens.Count() > 0)
                {
                    foreach (Token t in relatedTokens)
                    {
                        RemoveTokenOptions(t);
                        response.AddToken(t);
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Dependency tokens are computed once per OptionID, and a later call for the same ID keeps
        /// the first entry; a null result is not cached, so ProcessTokens then treats the option as
        /// having no dependencies.
        /// </summary>
        private void CacheTokens(Option inputOption)
        {
            if (tokenCache.Exists(inputOption.OptionID))
            {
                return;
            }

            IEnumerable<Token> tokens = GetDependencyTokens(inputOption);

            if (tokens != null)
            {
                tokenCache.Add(inputOption.OptionID, tokens);
            }
        }

        /// <summary>
        /// With no cached tokens, or when resolution yields null, the option is simply added with
        /// NoDP; otherwise And, mutual Or and independent Or tokens are handled in that order.
        /// </summary>
        private DPResponse ProcessTokens(Option inputOption)
        {
            DPResponse response = new DPResponse(inputOption);

            if (!tokenCache.Exists(inputOption.OptionID))
            {
                AddOption(inputOption);
                response.DPResponseState = ResponseStatus.NoDP;

                return response;
            }

            IEnumerable<Token> tokens = ResolveTokenOptions(tokenCache.Get(inputOption.OptionID), inputOption);

            if (tokens == null)
            {
                AddOption(inputOption);
                response.DPResponseState = ResponseStatus.NoDP;

                return response;
            }

            // Each And token is rebuilt around the input option from the options that pass
            // CheckLicenseAndUsage; options over their usage limit are skipped, other exceptions
            // propagate, and a token left empty is dropped.
            foreach (Token token in tokens.Where(t => t.TokenState == TokenStatus.AndToken))
            {
                Token matchedToken = new Token();
                matchedToken.SetReferenceOption(inputOption);

                foreach (Option o in token.GetOptions())
                {
                    try
                    {
                        CheckLicenseAndUsage(o);
                    }
                    catch (OptionMaxUsageLimitException)
                    {
                        continue;
                    }

                    matchedToken.AddOption(o);
                }

                matchedToken.TokenState = token.TokenState;
                if (matchedToken.GetOptions().Count() > 0)
                {
                    response.AddToken(matchedToken);
                }
            }

            // A mutual Or token is one choice among its options: if any of them is already
            // selected, the whole token is dropped. For example, {A, B} with B selected adds
            // nothing, while with neither selected it offers {A, B}.
            foreach (Token token in tokens.Where(t => t.TokenState == TokenStatus.OrTokenMutual))
            {
                Token selectToken = new Token();
                selectToken.SetReferenceOption(token.GetReferenceOption());
                bool hasSelected = false;

                foreach (Option o in token.GetOptions())
                {
                    if (!ContainsOption(o))
                    {
                        selectToken.AddOption(o);
                    }
                    else
                    {
                        hasSelected = true;
                    }
                }

                if (!hasSelected)
                {
                    selectToken.TokenState = token.TokenState;
                    if (selectToken.GetOptions().Count() > 0)
                    {
                        response.AddToken(selectToken);
                    }
                }
            }

            // Independent Or options are offered one by one regardless of the others: {A, B} with
            // B selected offers {A}.
            foreach (Token token in tokens.Where(t => t.TokenState == TokenStatus.OrTokenIndependent))
            {
                Token proposalToken = new Token();
                proposalToken.SetReferenceOption(token.GetReferenceOption());

                foreach (Option o in token.GetOptions())
                {
                    if (!ContainsOption(o))
                    {
                        proposalToken.AddOption(o);
                    }
                }

                proposalToken.TokenState = token.TokenState;
                if (proposalToken.GetOptions().Count() > 0)
                {
                    response.AddToken(proposalToken);
                }
            }

            // The input option is added only after the Or checks, so those checks see the
            // selection as it stood before this call.
            AddOption(inputOption);

            // Only options in the token returned by GetAndToken are selected automatically; Or
            // options wait for the user.
            if (response.GetAndToken() != null)
            {
                foreach (Option o in response.GetAndToken().GetOptions()) AddOption(o);
            }

            // The state depends only on whether Or tokens are present, so an And-only or empty
            // response reports DPUserChoiceNotRequired.
            if (response.GetTokens().Any(t => t.TokenState == TokenStatus.OrTokenIndependent || t.TokenState == TokenStatus.OrTokenMutual))
            {
                response.DPResponseState = ResponseStatus.DPUserChoiceRequired;
            }
            else
            {
                response.DPResponseState = ResponseStatus.DPUserChoiceNotRequired;
            }

            return response;
        }

        /// <summary>
        /// Looks for the first unselected And-dependency option that would itself conflict and
        /// returns that option's Conflict response. Because ResolveConflicts deselects options, the
        /// search stops at the first conflict it finds.
        /// </summary>
        private DPResponse FindConflictResponse(Option inputOption)
        {
            IEnumerable<Token> tokens = ResolveTokenOptions(tokenCache.Get(inputOption.OptionID), inputOption);

            if (tokens == null)
            {
                return null;
            }

            foreach (Token token in tokens.Where(t => t.TokenState == TokenStatus.AndToken))
            {
                foreach (Option o in token.GetOptions())
                {
                    if (ContainsOption(o))
                    {
                        continue;
                    }

                    bool isAvailable = true;

                    // A robot option is considered only when HasMatchingRobotOption finds its
                    // robot among the selected robot options.
                    if (o.GetType() == typeof(RobotOption))
                    {
                        isAvailable = HasMatchingRobotOption(o);
                    }

                    if (!isAvailable)
                    {
                        continue;
                    }

                    DPResponse response = ResolveConflicts(o);

                    if (response != null)
                    {
                        return response;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Non-robot options always pass; a RobotOption passes only when its RobotOptionID equals
        /// the OptionID of one of selectedOption's robot options.
        /// </summary>
        private bool HasMatchingRobotOption(Option inputOption)
        {
            if (inputOption.GetType() == typeof (RobotOption))
            {
                var robotOption = (RobotOption)inputOption;

                if (selectedOption.GetRobotOptions().Any(o => o.OptionID == robotOption.RobotOptionID))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <exception cref="OptionManagerException"></exception>
        /// <exception cref="OptionMaxUsageLimitException"></exception>
        public void RawSetOption(Option inputOption)
        {
            string matchedFeatureName = string.Empty;

            // The license and usage check runs before the already-selected test, so a call for an
            // already-selected option can still throw.
            CheckLicenseAndUsage(inputOption);

            if (ContainsOption(inputOption))
            {
                return;
            }

            //==============================
            // Conflict　Feature　Integrity
            //==============================
            Conflict conflictInformation = GetConflicts(inputOption);

            // Any conflict aborts the call, and the message names only the conflicting features
            // that IsOptionSelected reports. With X and Y selected, the text reads "X, Y, .".
            if (conflictInformation != null && conflictInformation.ConflictFeatures.Count > 0)
            {
                foreach (string id in conflictInformation.ConflictFeatures)
                {
                    FeatureInformation featureInformation = GetFeatureInformation(id);

                    if (IsOptionSelected(id, inputOption))
                    {
                        matchedFeatureName = matchedFeatureName + featureInformation.Name + ", ";
                    }
                }

                throw new OptionManagerException("Option " + inputOption.OptionDisplayName
                                                 + Environment.NewLine + "Already selected option: " + matchedFeatureName + "."
                                                 + Environment.NewLine + "Check CAMROBOT/Operator Manual, 3.4.2 Conflict Check");
            }

            // Dependencies are only cached here and no And options are added, unlike
            // ProcessTokens, which selects them.
            CacheTokens(inputOption);
            AddOption(inputOption);
        }

        /// <summary>
        /// 選択されたOptionが有効かを確認します。
        /// </summary>
        private void ValidateOption(Option inputOption)
        {
            // A null option and an empty OptionID both raise ArgumentException with the same
            // message.
            if (inputOption == null)
            {
                throw new ArgumentException("The parameter cannot be null");
            }

            if (string.IsNullOrEmpty(inputOption.OptionID))
            {
                throw new ArgumentException("The parameter cannot be null");
            }

            //SystemOption クラスで受け取った Option は、チェックを行わずに許可
            if (inputOption.GetType() != typeof(SystemOption))
            {
                // The exact runtime type is compared, so only SystemOption and RobotOption
                // themselves are accepted, and subclasses of either are rejected.
                if (inputOption.GetType() != typeof(RobotOption))
                {
                    throw new OptionManagerException("Option " + inputOption.OptionID + " is not available in the system.");
                }
            }

            // The feature classification must match the class: Robot features need RobotOption and
            // System features need SystemOption; other classifications are not checked here.
            FeatureInformation featureInformation = GetFeatureInformation(inputOption.OptionID);

            if (featureInformation.Classification == FeatureType.Robot
                && inputOption.GetType() == typeof(SystemOption))
            {
                throw new OptionManagerException("Option " + inputOption.OptionID + " is not available in the system.");
            }

            if (featureInformation.Classification == FeatureType.System
                && inputOption.GetType() == typeof(RobotOption))
            {
                throw new OptionManagerException("Option " + inputOption.OptionID
                                                    + " is not a robot option, use System Option class.");
            }
        }

        /// <summary>
        /// Validation runs first, so each caller of this method also gets the null, type and
        /// classification checks.
        /// </summary>
        private void CheckLicenseAndUsage(Option inputOption)
        {
            ValidateOption(inputOption);

            FeatureInformation featureInformation = GetFeatureInformation(inputOption.OptionID);

            // A licensed feature needs a license, and for Robot features it must also be
            // selectable or already selected before the usage check. An unlicensed Robot feature
            // gets only the usage check.
            if (featureInformation.IsRequiresLicense == true)
            {
                if (!licenseManagerObject.HasLicense(inputOption.OptionID))
                {
                    throw new OptionManagerException("Option " + featureInformation.Name + " required license not verified.");
                }

                if (featureInformation.Classification == FeatureType.Robot)
                {

                    if (!CanSelectOption(inputOption) && !ContainsOption(inputOption))
                    {
                        throw new OptionManagerException("Option " + featureInformation.Name + " is not a system option.");
                    }

                    // The usage error is thrown when CanAddRobot returns true. Robot features must
                    // carry a MaximumUsage value, because reading Value from an empty nullable
                    // throws InvalidOperationException.
                    if (CanAddRobot(inputOption.OptionID, featureInformation.MaximumUsage.Value))
                    {
                        throw new OptionMaxUsageLimitException("Option " + featureInformation.Name + " maximum option usage exceeded (" + featureInformation.MaximumUsage + ").");
                    }
                }
            }
            else if (featureInformation.Classification == FeatureType.Robot
                && CanAddRobot(inputOption.OptionID, featureInformation.MaximumUsage.Value))
            {
                throw new OptionMaxUsageLimitException("Option " + featureInformation.Name + " maximum option usage exceeded (" + featureInformation.MaximumUsage + ").");
            }
        }
    }
}
