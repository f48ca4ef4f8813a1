/*
 * Binds the generic tab click holder to StudentsTabButtonsType without adding any behavior.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public class StudentsTabButtonsClickHolder : TabButtonsClickHolder<StudentsTabButtonsType>
    {
       
    }
}
