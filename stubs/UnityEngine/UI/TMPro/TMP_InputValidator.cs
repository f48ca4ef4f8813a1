// Stand-in for TextMeshPro: TMP_InputValidator, the asset that checks each typed character.
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
