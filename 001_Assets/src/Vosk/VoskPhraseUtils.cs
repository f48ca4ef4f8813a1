/*
 * Serializable shapes for recognizer results: alternatives that each carry a confidence and a
 * text, or a single partial string.
 */
using System;

namespace Vosk
{
    [Serializable]
    public class VoskPhrase
    {
        public float confidence;
        public string text;
    };

    [Serializable]
    public class VoskPhraseObject
    {
        public VoskPhrase[] alternatives;
    };

    [Serializable]
    public class PartialVoskPhrase
    {
        public string partial;
    };

}
