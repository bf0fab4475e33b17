// Stand-in for the maker's RSG.Base.OS library: the long option description that the programs
// hand to CommandOptions.
using System;

namespace RSG.Base.OS
{
    /// <summary>
    /// One GNU style long option (--name) that a program understands.
    /// </summary>
    public class LongOption
    {
        #region Enumerations
        /// <summary>
        /// Whether the option takes a value.
        /// </summary>
        public enum ArgType
        {
            /// <summary>A flag; it takes no value.</summary>
            None,
            /// <summary>Takes a value, as --name value or --name=value.</summary>
            Required,
            /// <summary>Takes a value only in the --name=value form.</summary>
            Optional,
        }
        #endregion // Enumerations

        #region Properties
        public String Name { get; private set; }
        public ArgType Type { get; private set; }
        #endregion // Properties

        #region Constructor(s)
        public LongOption(String name, ArgType type, String description)
        {
            this.Name = name;
            this.Type = type;
        }
        #endregion // Constructor(s)
    }
} // RSG.Base.OS
