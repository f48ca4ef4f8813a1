/*
 * Specializes the generic search filter to studies-tab entries without adding members.
 */
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    public class SearchStudiesFilter : SearchFilter<StudiesTabEntryData>
    {
    }
}
