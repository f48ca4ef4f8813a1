/*
 * Empty SearchFilter specialisation for StudyTagData; all its behaviour comes from the base.
 */
using Assets.Scripts.CL;


namespace CL.UI.Filters
{
    public class SearchFilterField : SearchFilter<StudyTagData>
    {
    }
}
