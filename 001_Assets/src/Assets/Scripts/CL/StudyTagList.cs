/*
 * Resizable list view that holds the free study tag elements.
 */
using UnityEngine.UI;

namespace Assets.Scripts.CL
{
    public class StudyTagList : FlexibleSizeDataView<StudyTagData, StudyTagGUI>
    {

    }
}
