/*
 * Reverses a string by copying its characters into an array and flipping it.
 */
using System;

namespace AppConfigVerifier
{
    public static class StringExtensions
    {
        public static string Reverse(string text)
        {
            var chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
