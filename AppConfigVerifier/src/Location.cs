/*
 * Immutable zero-based line and column pair, with conversions between a location and a character
 * index in a text. Lines are split on Environment.NewLine, and ordering is by line, then column.
 */
using System;
using System.Linq;

namespace AppConfigVerifier
{
    public struct Location
    {
        public static int GetIndex(Location location, string text)
        {
            // Walks Line newlines forward from the start, then adds the column. With NewLine
            // "\r\n", Location(1, 1) in "ab\r\ncd" gives 2 + 2 + 1 = 5.
            int index = 0;
            for (int i = 0; i < location.Line; i++)
            {
                index = text.IndexOf(Environment.NewLine, index);
                index += Environment.NewLine.Length;
            }
            index += location.Column;
            return index;
        }

        public static Location GetLocation(int index, string text)
        {
            // The index must point at a character of the text. The text before it is reversed so
            // that the distance back to the last newline is found from the front.
            if (index >= text.Length || index < 0) throw new IndexOutOfRangeException("index : " + index);
            text = text.Substring(0, index);
            var reversedChars = StringExtensions.Reverse(text);
            var lastNewLineIndex = reversedChars.IndexOf(StringExtensions.Reverse(Environment.NewLine));
            // With no newline before the index, the column is the index itself.
            if (lastNewLineIndex == -1) lastNewLineIndex = reversedChars.Length;
            var line = reversedChars.Split(new[] { StringExtensions.Reverse(Environment.NewLine) }, StringSplitOptions.None).Length - 1;
            return new Location(line, lastNewLineIndex);
        }

        public static string GetTextBetween(Location from, Location to, string text)
        {
            var fromIndex = GetIndex(from, text);
            var toIndex = GetIndex(to, text);
            // Returns the text from the first location up to, but not including, the second.
            return text.Substring(fromIndex, toIndex - fromIndex);
        }
        
        public override string ToString()
        {
            return "Line : " + _Line + " Column : " + _Column;
        }

        private readonly int _Line;
        private readonly int _Column;

        public Location(int line, int column)
        {
            AssertGreaterOrEqualToZero("line", line);
            AssertGreaterOrEqualToZero("column", column);
            _Column = column;
            _Line = line;
        }

        private static void AssertGreaterOrEqualToZero(string paramName, int value)
        {
            if (value < 0) throw new ArgumentException(paramName + " should be greater or equal to 0");
        }

        public static bool operator <(Location a, Location b)
        {
            if (a.Line < b.Line)
            {
                return true;
            }
            else if (a.Line > b.Line) return false;
            else return a.Column < b.Column;
        }

        public static bool operator >(Location a, Location b)
        {
            // Equals is the struct's field-wise equality, so locations with the same line and
            // column count as equal.
            return !(a < b) && !a.Equals(b);
        }

        public int Column
        {
            get
            {
                return _Column;
            }
        }

        public int Line
        {
            get
            {
                return _Line;
            }
        }
    }
}
