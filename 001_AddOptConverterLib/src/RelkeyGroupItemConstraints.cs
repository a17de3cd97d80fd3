/*
 * Reads flags from a comma-separated constraint string on each access. Field one equal to "1"
 * means default-selected, field two equal to "1" means mutual option, and field three equal to "f"
 * means free option. Missing fields read as false: "1,0" is default-selected only, while "1,1,f"
 * sets all three flags.
 */
namespace AddOptConverterLib
{
    public class RelkeyGroupItemConstraints
    {
        private readonly string constraintString;
        public RelkeyGroupItemConstraints(string constraintString)
        {
            this.constraintString = constraintString;
        }

        public bool IsDefaultSelected
        {
            get
            {
                if (string.IsNullOrEmpty(constraintString))
                    return false;

                string[] constraints = constraintString.Split(',');

                if (constraints.Length < 1)
                    return false;

                return constraints[0] == "1";
            }
        }

        public bool IsMutualOption
        {
            get
            {
                if (string.IsNullOrEmpty(constraintString))
                    return false;

                string[] constraints = constraintString.Split(',');

                if (constraints.Length < 2)
                    return false;

                return constraints[1] == "1";
            }
        }

        /// <summary>
        /// Compared with exactly "f", so "F" or " f" reads as false.
        /// </summary>
        public bool IsFreeOption
        {
            get
            {
                string[] constraints = constraintString.Split(',');

                if (constraints.Length < 3)
                    return false;

                return constraints[2] == "f";
            }
        }
    }
}
