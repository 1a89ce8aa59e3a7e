/*
 * Standalone string extension helpers with no shared state, covering emptiness checks, formatting,
 * case and character mapping, fixed-size chunking and whitespace removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Briraria.Platform.Common.Extensions
{
    public static class StringExtensions
    {
        public static bool HasValue(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// Uses this string as the format for string.Format, so "{0}-{1}".F(1, 2) gives "1-2".
        /// </summary>
        public static string F(this string s, params object[] args)
        {
            return string.Format(s, args);
        }

        public static string ToFirstLetterLowerCase(this string input)
        {
            // Null or empty input comes back unchanged, and only an uppercase first character is
            // lowered, so "ABC" becomes "aBC".
            if (HasValue(input) && char.IsUpper(input[0]))
            {
                return char.ToLower(input[0]) + input.Substring(1);
            }
            return input;
        }

        public static string ToProviderNaming(this string input, Func<char, char> func)
        {
            var builder = new StringBuilder();

            // An opening quote still goes through func, while everything up to and including the
            // closing quote is copied as is; with char.ToUpper, ab"cd"ef becomes AB"cd"EF.
            var outsideQuotes = true;
            foreach (var c in input)
            {
                if (outsideQuotes)
                {
                    if (c == '"')
                    {
                        outsideQuotes = false;
                    }
                    builder.Append(func(c));
                }
                else
                {
                    builder.Append(c);
                    if (c == '"')
                    {
                        outsideQuotes = true;
                    }
                }
            }

            return builder.ToString();
        }

        public static IEnumerable<string> Split(this string value, int length)
        {
            // This is an iterator, so these argument checks run when enumeration starts rather
            // than at the call.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException();
            }
            if (length < 1)
            {
                throw new ArgumentException();
            }
            for (var index = 0; index < value.Length; index += length)
            {
                // The last chunk shrinks to whatever remains, so "abcde" split by 2 yields "ab",
                // "cd" and "e".
                if (length + index > value.Length)
                {
                    length = value.Length - index;
                }
                yield return value.Substring(index, length);
            }
        }

        public static string RemoveWhitespaces(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            return new string(input.ToCharArray()
                .Where(c => !Char.IsWhiteSpace(c))
                .ToArray());
        }
    }
}
