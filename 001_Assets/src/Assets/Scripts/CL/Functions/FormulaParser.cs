/*
 * Finds the operand beside an operator position in a formula string, searching either forward or
 * backward. It returns the operand's text with its start and length, so callers can splice a
 * rewritten call in its place. Both public entry points go through FindToken. FindToken steps off
 * the start character, skips whitespace, then reads either a whole bracket group or a run of
 * non-whitespace characters. NotFound, with position -1, comes back for empty input, an
 * out-of-range start, or nothing but whitespace in the search direction.
 */
using System;

namespace Assets.Scripts.CL.Functions
{
    /// <summary>
    /// Statically-parses formula as a string till the symbol meets.
    /// Example (^): 5.3^6 -> 5.3, 5.3^6 -> 6, (5.3+6)^7 -> (5.3+6)
    /// Example (√): √6.27 -> 6.27, √(6.27+5) -> (6.27+5)
    /// </summary>
    public static class FormulaParser
    {
        public static TokenResult FindNextToken(string input, int startPosition)
        {
            return FindToken(input, startPosition, SearchDirection.Forward);
        }

        public static TokenResult FindPreviousToken(string input, int startPosition)
        {
            return FindToken(input, startPosition, SearchDirection.Backward);
        }

        private static TokenResult FindToken(string input, int startPosition, SearchDirection direction)
        {
            // Empty input, or a start outside 0..Length-1, yields NotFound before any indexing
            // happens.
            if (string.IsNullOrEmpty(input) || startPosition < 0 || startPosition >= input.Length)
            {
                return TokenResult.NotFound;
            }

            int currentPos = startPosition;
            
            // The character at startPosition is never part of the token, because SkipWhitespace
            // always moves at least one step before it looks.
            currentPos = SkipWhitespace(input, currentPos, direction);

            if (currentPos < 0 || currentPos >= input.Length)
            {
                return TokenResult.NotFound;
            }

            char currentChar = input[currentPos];
            
            // A bracket starts a group only when it opens in the search direction: '(' going
            // forward or ')' going backward. A ')' met going forward is read as an ordinary token
            // character.
            if (direction == SearchDirection.Forward && IsOpeningBracket(currentChar))
            {
                return ExtractBracketContent(input, currentPos, direction);
            }
            else if (direction == SearchDirection.Backward && IsClosingBracket(currentChar))
            {
                return ExtractBracketContent(input, currentPos, direction);
            }
            else
            {
                // Without a bracket the token runs to the next whitespace or the string end, so
                // operators written without spaces become part of it. Backward from '^' in
                // "1+5.3^6", the token is "1+5.3".
                return ExtractTokenUntilSpace(input, currentPos, direction);
            }
        }

        /// <summary>
        /// Returns the first non-whitespace index at least one step from startPos. The result may
        /// be -1 or input.Length when nothing remains.
        /// </summary>
        private static int SkipWhitespace(string input, int startPos, SearchDirection direction)
        {
            int pos = startPos;
            
            if (direction == SearchDirection.Forward)
            {
                pos++;
                while (pos < input.Length && char.IsWhiteSpace(input[pos]))
                {
                    pos++;
                }
            }
            else
            {
                pos--;
                while (pos >= 0 && char.IsWhiteSpace(input[pos]))
                {
                    pos--;
                }
            }

            return pos;
        }
        
        private static TokenResult ExtractTokenUntilSpace(string input, int startPos, SearchDirection direction)
        {
            int startPosition;
            int endPosition;

            if (direction == SearchDirection.Forward)
            {
                startPosition = startPos;
                endPosition = startPos;
                
                while (endPosition < input.Length && !char.IsWhiteSpace(input[endPosition]))
                {
                    endPosition++;
                }
            }
            else
            {
                // Going backward, startPos is the token's last character, so the exclusive end is
                // one past it. The loop overshoots by one onto whitespace or -1, and the increment
                // below undoes that.
                endPosition = startPos + 1;
                startPosition = startPos;
                
                while (startPosition >= 0 && !char.IsWhiteSpace(input[startPosition]))
                {
                    startPosition--;
                }
                
                startPosition++;
            }

            string value = input.Substring(startPosition, endPosition - startPosition);
            return new TokenResult(value, startPosition, endPosition - startPosition);
        }

        private static TokenResult ExtractBracketContent(string input, int startPos, SearchDirection direction)
        {
            if (direction == SearchDirection.Forward)
            {
                return ExtractBracketContentForward(input, startPos);
            }
            else
            {
                return ExtractBracketContentBackward(input, startPos);
            }
        }

        /// <summary>
        /// Returns the group including both brackets. Only the opener's own kind changes depth, so
        /// "(a[b)" closes at ')'. Example: "√(6.27+5)" from index 1 stops with pos 9, giving
        /// "(6.27+5)" at index 1 with length 8.
        /// </summary>
        private static TokenResult ExtractBracketContentForward(string input, int startPos)
        {
            char openBracket = input[startPos];
            char closeBracket = GetClosingBracket(openBracket);
            
            int bracketDepth = 1;
            int pos = startPos + 1;
            
            while (pos < input.Length && bracketDepth > 0)
            {
                char ch = input[pos];
                if (ch == openBracket)
                {
                    bracketDepth++;
                }
                else if (ch == closeBracket)
                {
                    bracketDepth--;
                }
                pos++;
            }

            // An unbalanced group takes everything up to the end of the input.
            int endPosition = bracketDepth == 0 ? pos : input.Length;
            string value = input.Substring(startPos, endPosition - startPos);
            
            return new TokenResult(value, startPos, endPosition - startPos);
        }
        
        /// <summary>
        /// Mirror of the forward scan, walking left from the closing bracket. Example: "(5.3+6)^7"
        /// from index 6 reaches '(' at 0 and leaves pos at -1, so the token is "(5.3+6)" at 0 with
        /// length 7.
        /// </summary>
        private static TokenResult ExtractBracketContentBackward(string input, int startPos)
        {
            char closeBracket = input[startPos];
            char openBracket = GetOpeningBracket(closeBracket);

            int bracketDepth = 1;
            int pos = startPos - 1;
            
            while (pos >= 0 && bracketDepth > 0)
            {
                char ch = input[pos];
                if (ch == closeBracket)
                {
                    bracketDepth++;
                }
                else if (ch == openBracket)
                {
                    bracketDepth--;
                }
                pos--;
            }
            
            // If no matching opener is found, the group starts at index 0.
            int startPosition = bracketDepth == 0 ? pos + 1 : 0;
            string value = input.Substring(startPosition, startPos - startPosition + 1);

            return new TokenResult(value, startPosition, startPos - startPosition + 1);
        }

        private static bool IsOpeningBracket(char c)
        {
            return c is '(' or '[' or '{';
        }

        private static bool IsClosingBracket(char c)
        {
            return c is ')' or ']' or '}';
        }

        /// <summary>
        /// Only characters that passed IsOpeningBracket are passed in, so this class never reaches
        /// the '\0' arm; GetOpeningBracket works the same way.
        /// </summary>
        private static char GetClosingBracket(char openBracket)
        {
            return openBracket switch
            {
                '(' => ')',
                '[' => ']',
                '{' => '}',
                _ => '\0'
            };
        }

        private static char GetOpeningBracket(char closeBracket)
        {
            return closeBracket switch
            {
                ')' => '(',
                ']' => '[',
                '}' => '{',
                _ => '\0'
            };
        }
        
        /// <summary>
        /// Position and Length give the span that callers remove from the searched string. IsFound
        /// depends on Value alone and is true only for a non-empty value.
        /// </summary>
        public struct TokenResult
        {
            public string Value { get; }
            public int Position { get; }
            public int Length { get; }
            public bool IsFound { get; }

            public TokenResult(string value, int position, int length)
            {
                Value = value;
                Position = position;
                Length = length;
                IsFound = !string.IsNullOrEmpty(value);
            }

            /// <summary>
            /// A new instance is built on each access. Callers test its Position of -1 as the
            /// not-found marker.
            /// </summary>
            public static TokenResult NotFound => new(string.Empty, -1, 0);
        }

        public enum SearchDirection
        {
            Forward,
            Backward
        }
    }
}
