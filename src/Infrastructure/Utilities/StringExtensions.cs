using System;
using System.Linq;


namespace GovernMetadata.BLL.V1.Infrastructure.Utilities
{
    /// <summary>
    /// Provides various extension methods to Strings objects
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts the first character of an input string to upper case
        /// </summary>
        /// <param name="input">String whos first character you want to convert to upper case</param>
        public static string FirstCharToUpper(this string input)
        {
            switch (input)
            {
                case null: throw new ArgumentNullException(nameof(input));
                case "": throw new ArgumentException($"{nameof(input)} cannot be empty", nameof(input));
                default: return input.First().ToString().ToUpper() + input.Substring(1);
            }
        }
    }
}
