/*
 * Creates a lesson from the given generation data.
 */
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    public interface IGeneratorLesson
    {
        void Create(DataForGeneration data);
    }
}
