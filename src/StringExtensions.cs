/*
 * Splits a string lazily into consecutive pieces of at most a given length.
 */
using System.Collections.Generic;

namespace EvvaTia
{
    static class StringExtensions
    {
        /// <summary>
        /// Example: "abcdefg" with length 3 yields "abc", "def", "g"; an empty string yields
        /// nothing.
        /// </summary>
        public static IEnumerable<string> SplitOnLength(this string input, int length)
        {
            var counter = 0;
            while (counter < input.Length)
            {
                if ((counter + length) < input.Length)
                    yield return input.Substring(counter, length);
                else
                    yield return input.Substring(counter);
                counter += length;
            }

        }
    }
}
