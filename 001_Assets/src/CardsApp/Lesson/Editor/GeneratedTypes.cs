/*
 * Two ways of generating lesson elements: random or fine-tuned.
 */
namespace CardsApp.Lesson.Editor
{
    public enum GeneratedTypes
    {
        ElementsRandom,
        FineTuningElements
    }
}
