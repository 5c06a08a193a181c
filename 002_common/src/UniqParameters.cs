/*
 * Holds the settings for uniq. CommandLineParser fills these properties through reflection, and
 * the main loop reads them. Defaults mean an option was not given: false for flags, null for
 * numbers and names.
 */
namespace common
{
    class UniqParameters
    {
        private bool uniqueOnly = false;
        private bool noUnique = false;
        private bool count = false;
        private bool ignoreCase = false;
        /// <summary>
        /// Null means the option was absent. The main loop tests HasValue to decide whether to
        /// apply field skipping, character skipping or the compare width.
        /// </summary>
        private uint? ignoreFields = null;
        private uint? skipCharacters = null;
        private uint? compareCharacters = null;
        /// <summary>
        /// A null or blank name makes Tools return null, which Context takes as leaving the input
        /// encoding, culture or output encoding unchanged.
        /// </summary>
        private string inEnc = null;
        private string ci = null;
        private string outEnc = null;

        /// <summary>
        /// The parser only ever writes true to these flags, when their switch appears.
        /// </summary>
        internal bool UniqueOnly
        {
            get
            {
                return uniqueOnly;
            }
            set
            {
                uniqueOnly = value;
            }
        }

        internal bool NoUnique
        {
            get
            {
                return noUnique;
            }
            set
            {
                noUnique = value;
            }
        }

        /// <summary>
        /// Count takes precedence over UniqueOnly and NoUnique when the main loop chooses which
        /// runs to print.
        /// </summary>
        internal bool Count
        {
            get
            {
                return count;
            }
            set
            {
                count = value;
            }
        }

        internal bool IgnoreCase
        {
            get
            {
                return ignoreCase;
            }
            set
            {
                ignoreCase = value;
            }
        }

        internal uint? IgnoreFields
        {
            get
            {
                return ignoreFields;
            }
            set
            {
                ignoreFields = value;
            }
        }

        internal uint? SkipCharacters
        {
            get
            {
                return skipCharacters;
            }
            set
            {
                skipCharacters = value;
            }
        }

        internal uint? CompareCharacters
        {
            get
            {
                return compareCharacters;
            }
            set
            {
                compareCharacters = value;
            }
        }

        /// <summary>
        /// The parser checks this text against the installed encodings before it is resolved, so a
        /// bad name is rejected during parsing.
        /// </summary>
        internal string InEnc
        {
            get
            {
                return inEnc;
            }
            set
            {
                inEnc = value;
            }
        }

        internal string CI
        {
            get
            {
                return ci;
            }
            set
            {
                ci = value;
            }
        }

        internal string OutEnc
        {
            get
            {
                return outEnc;
            }
            set
            {
                outEnc = value;
            }
        }
    }
}
