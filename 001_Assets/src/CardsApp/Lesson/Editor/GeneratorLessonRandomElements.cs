/*
 * A lesson generator that, after the base required elements, tops the action queue up to data.Size
 * with elements picked by chance. It first chooses library or custom, then fact or test, limited
 * to the custom kinds the data allows.
 */
using UnityEngine;

namespace CardsApp.Lesson.Editor
{
    public class GeneratorLessonRandomElements : GeneratorLesson
    {
        private const float HALF = 0.5f;

        protected override void FillQueueGenerationElements()
        {
            base.FillQueueGenerationElements();
            FillRandomElements();
        }

        private void FillRandomElements()
        {
            // Required actions count toward Size, so if they already reach it nothing is added.
            while (this.generateElementsQueue.Count < data.Size)
            {
                this.generateElementsQueue.Enqueue(() => GenerateElementFromChance());
            }
        }

        private void GenerateElementFromChance()
        {
            bool anyCustomIncluded = data.FactsCustomIncluded || data.TestsCustomIncluded;
            // This is true only when both custom kinds are allowed; it decides whether the custom
            // chance is halved.
            bool hasCustomIncluded = data.FactsCustomIncluded && data.TestsCustomIncluded;

            if (!anyCustomIncluded)
            {
                GenerateDefaultElement();
                return;
            }

            // A roll from 0 to 100 is compared against 50 when both custom kinds are on (51 of 101
            // rolls), or against 25 when only one is (26 of 101).
            int chance = Random.Range(0, 101);
            float maxChanceForCustom = 50;
            maxChanceForCustom -= !hasCustomIncluded ? maxChanceForCustom * HALF : 0;

            if (chance <= maxChanceForCustom)
            {
                GenerateCustomElement();
                return;
            }
            GenerateDefaultElement();
        }

        private void GenerateDefaultElement()
        {
            // 51 of 101 rolls give a fact and the rest give a test.
            if (Random.Range(0, 101) <= 50)
            {
                AddDefaultFact();
            }
            else
            {
                AddDefaultTest();
            }
        }

        /// <summary>
        /// With both kinds on, the same 51-of-101 roll chooses the fact; otherwise the single
        /// allowed kind is used.
        /// </summary>
        private void GenerateCustomElement()
        {
            if (data.FactsCustomIncluded && data.TestsCustomIncluded)
            {
                if (Random.Range(0, 101) <= 50)
                {
                    AddCustomFact();
                }
                else
                {
                    AddCustomTest();
                }
                return;
            }

            if (data.FactsCustomIncluded)
            {
                AddCustomFact();
                return;
            }
            AddCustomTest();
        }
    }
}
