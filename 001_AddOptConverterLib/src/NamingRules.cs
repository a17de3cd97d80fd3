/*
 * Turns free text into a lowercase, dot-separated identity. Spaces and the characters '-', ',' and
 * '&' become dots. Existing dots and the characters '/', '[', ']', '(' and ')' are removed, and
 * doubled dots are collapsed once at the end.
 */
using System;
using System.Text;

namespace AddOptConverterLib
{
    public static class NamingRules
    {
        private const string CharacterToBeReplacedInIdentity = " ";
        private const string CharacterToBeReplacedWithIdentity = ".";
        private const string CharactersRemovedInDisplayNameCandidate = @"/[]()-,&";
        private const string CharacterToBeReplacedWhenMultipleDotsAreCreated = "..";                
        private const string ErrorIdentity = "ERROR";

        /// <summary>
        /// Null or empty input gives "ERROR". Input made only of spaces passes that check and comes
        /// back empty after trimming. Example: " Ab (C)/D " trims to "Ab (C)/D", becomes
        /// "Ab.(C)/D", loses the brackets and slash to give "Ab.CD", and ends as "ab.cd".
        /// </summary>
        public static string GenerateIdentity(string str)
        {
            if (String.IsNullOrEmpty(str))
                return ErrorIdentity;

            StringBuilder displayNameCandidateBuilder = new StringBuilder(str.Trim(CharacterToBeReplacedInIdentity[0]));
            // Original dots are removed before spaces turn into dots, so every dot in the result
            // comes from a separator.
            displayNameCandidateBuilder.Replace(CharacterToBeReplacedWithIdentity, "");
            displayNameCandidateBuilder.Replace(CharacterToBeReplacedInIdentity, CharacterToBeReplacedWithIdentity);
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[0].ToString(), "");
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[1].ToString(), "");
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[2].ToString(), "");
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[3].ToString(), "");
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[4].ToString(), "");
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[5].ToString(), CharacterToBeReplacedWithIdentity);
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[6].ToString(), CharacterToBeReplacedWithIdentity);
            displayNameCandidateBuilder.Replace(CharactersRemovedInDisplayNameCandidate[7].ToString(), CharacterToBeReplacedWithIdentity);

            string identity = displayNameCandidateBuilder.ToString();

            // A comma followed by a space yields two dots, so "A, B" is "A..B" at this point, and
            // this replacement turns it into "a.b".
            return identity.ToLower().Replace(CharacterToBeReplacedWhenMultipleDotsAreCreated, CharacterToBeReplacedWithIdentity);
        }
    }
}
