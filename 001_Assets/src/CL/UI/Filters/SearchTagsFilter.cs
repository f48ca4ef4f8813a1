/*
 * Search field specialised for study tag data.
 */
using Assets.Scripts.CL;
using UnityEngine;

namespace CL.UI.Filters
{
    public class SearchTagsFilter : SearchFilter<StudyTagData>
    {
    }
}
