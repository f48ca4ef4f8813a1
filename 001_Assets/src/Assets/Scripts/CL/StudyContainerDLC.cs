/*
 * A separate StudyContainer type with no members of its own.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Assets.Scripts.UI;
using UnityEngine;

namespace Assets.Scripts.CL
{
    public class StudyContainerDLC : StudyContainer
    {
    }
}
