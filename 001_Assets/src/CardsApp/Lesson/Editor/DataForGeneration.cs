/*
 * Bundles lesson generation settings with a MonoBehaviour, a completion callback and a microphone
 * record helper.
 */
using System;
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    public class DataForGeneration
    {
        public DataForGenerateLesson Data;

        public MonoBehaviour Mono;

        public Action<LessonResponseData> OnDone;

        public MicrophoneRecordHelper MicrophoneRecordHelper;
    }
}
