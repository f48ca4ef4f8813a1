using CL.Reports;
using UnityEngine;
using CL.UI.Filters;

namespace Assets.Scripts.CL
{
    /// <summary>
    /// Pupil search filter; all behaviour comes from SearchFilter over PupilInClassData.
    /// </summary>
    public class SearchPupilFilter : SearchFilter<PupilInClassData>
    {
    }
}
