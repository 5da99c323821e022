/*
 * Turns filter strings of the form name, operator, value into FilterObject instances with
 * SQL-style operators. Each string is split by position. The name and the value may be wrapped in
 * double or single quotes so they can contain spaces, and the operator is the token between them.
 * Word aliases such as eq or neq are mapped to symbols. Values are then adjusted for like
 * wildcards and null comparisons.
 */
using System.Collections.Generic;
using System.Linq;

namespace GovernMetadata.BLL.V1.Domain.Features.Items
{
    public static class GetAllFilterParser
    {
        public static IEnumerable<FilterObject> Parse(IEnumerable<string> filterStrings)
        {
            // Select is deferred, so parsing, including any unsupported-operator exception,
            // happens when the caller enumerates the result.
            return filterStrings.Select(x => SplitFilter(x));
        }

        private static FilterObject SplitFilter(string filter)
        {
            filter = filter.Trim();

            // Each Start/Stop pair marks a half-open range for Substring; e.g. for Title eq 'abc'
            // the name is 0..5, the operator 6..8 and the value 10..13.
            int nameStart = 0;
            int nameStop = 0;
            int opStart = 0;
            int opStop = 0;
            int valueStart = 0;
            int valueStop = 0;

            // A quoted name ends at its closing quote; an unquoted name ends at the first space.
            if (filter.StartsWith("\""))
            {
                nameStart = 1;
                nameStop = filter.IndexOf("\"", nameStart);
            }
            else if (filter.StartsWith("'"))
            {
                nameStart = 1;
                nameStop = filter.IndexOf("'", nameStart);
            }
            else
            {
                nameStart = 0;
                nameStop = filter.IndexOf(" ");
            }

            // The operator starts after the first space that follows the name and runs to the next
            // space, or to the end when no value follows.
            opStart = filter.IndexOf(" ", nameStop) + 1;
            opStop = filter.IndexOf(" ", opStart);

            if (opStop < 0)
            {
                opStop = filter.Length;
            }

            // When the operator reaches the end, no value is read and both value indices stay 0,
            // which gives an empty Value.
            if (opStop < filter.Length)
            {
                // The character after the operator's trailing space decides whether the value is
                // quoted; an unquoted value takes the rest of the string, spaces included.
                if (filter.Substring(opStop + 1).StartsWith("\""))
                {
                    valueStart = filter.IndexOf("\"", opStop) + 1;
                    valueStop = filter.IndexOf("\"", valueStart);
                }
                else if (filter.Substring(opStop + 1).StartsWith("'"))
                {
                    valueStart = filter.IndexOf("'", opStop) + 1;
                    valueStop = filter.IndexOf("'", valueStart);
                }
                else
                {
                    valueStart = filter.IndexOf(" ", opStop) + 1;
                    valueStop = filter.Length;
                }
            }

            var result = new FilterObject
            {
                Name = filter.Substring(nameStart, nameStop - nameStart),
                Operator = ParseOperator(filter.Substring(opStart, opStop - opStart)),
                Value = filter.Substring(valueStart, valueStop - valueStart)
            };

            // For like filters, * is the wildcard and is converted to %, e.g. Title like ab*
            // becomes ab%.
            if (result.Operator == "like")
            {
                result.Value = result.Value.Replace("*", "%");
            }

            // Any casing of null is normalized, and = and <> become is and is not so the null
            // comparison reads as in SQL; other operators are kept.
            if (result.Value.ToLower() == "null")
            {
                result.Value = "null";
                if (result.Operator == "=")
                {
                    result.Operator = "is";
                }
                if (result.Operator == "<>")
                {
                    result.Operator = "is not";
                }
            }

            return result;
        }

        /// <summary>
        /// Accepts symbols and case-insensitive word aliases; anything else throws.
        /// </summary>
        private static string ParseOperator(string name)
        {
            switch (name.ToLower())
            {
                case "lt":
                case "<":
                    return "<";
                case "gt":
                case ">":
                    return ">";
                case "eq":
                case "=":
                    return "=";
                case "neq":
                case "<>":
                case "!=":
                    return "<>";
                case "like":
                    return "like";
            }

            throw new System.Exception("Operator '" + name + "' not supported");
        }
    }
}
