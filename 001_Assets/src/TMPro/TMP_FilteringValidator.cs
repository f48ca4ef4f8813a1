/*
 * TextMeshPro input validator that drops any typed '<' and inserts every other character itself.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Input validator that rejects the '&lt;' character.
    /// </summary>
    [CreateAssetMenu(fileName = "Filtering Validator", menuName = "TextMeshPro/Input Validators/Filtering", order = 100)]
    [System.Serializable]
    public class TMP_FilteringValidator : TMP_InputValidator
    {
        private static readonly char[] disallowedChars = new char[]
        {
            '<'
        };

        /// <summary>
        /// Returning '\0' leaves text and pos unchanged. An accepted character is inserted here and
        /// the caret moves one place: typing 'b' at pos 1 in "ac" gives "abc" with pos 2.
        /// </summary>
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (disallowedChars.Contains(ch))
            {
                return '\0';
            }

            text = text.Insert(pos, ch.ToString());
            pos++;
            return ch;
        }
    }
}
