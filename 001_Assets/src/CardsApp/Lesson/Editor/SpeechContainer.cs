/*
 * Serializable pair that holds RoboSpeech and MicroSpeech strings.
 */
using System;
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    [Serializable]
    public struct SpeechContainer
    {
        public string RoboSpeech;
        public string MicroSpeech;
    }
}
