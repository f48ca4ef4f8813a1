/*
 * Empty MonoBehaviour whose only member is a body-less parameterless constructor.
 */
using UnityEngine;

namespace Vosk
{
    public class VoskSpeechToText : MonoBehaviour
    {

        public VoskSpeechToText()
        {
        }
    }

}
