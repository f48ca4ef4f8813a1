/*
 * Extension methods that force Unity UI layout groups to recalculate at once instead of waiting
 * for the next layout pass.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI.Extensions
{
    public static class LayoutGroupExtensions
    {
        public static LayoutGroup[] FindAndRebuildLayoutGroupsImmediate(this LayoutGroup rootLayoutGroup)
        {
            // The result includes the root's own LayoutGroup, because GetComponentsInChildren also
            // searches the GameObject itself. Inactive children are skipped.
            var layoutGroups = rootLayoutGroup.GetComponentsInChildren<LayoutGroup>();

            layoutGroups.RebuildLayoutGroupsImmediate();

            return layoutGroups;
        }

        public static void RebuildLayoutGroupsImmediate(this LayoutGroup[] layoutGroups)
        {
            foreach (var layoutGroup in layoutGroups)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(layoutGroup.transform as RectTransform);
            }
        }
    }
}
