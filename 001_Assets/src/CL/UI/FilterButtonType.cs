/*
 * Lists filter button kinds with explicit integer values from zero to three.
 */
using Unity.VectorGraphics;
using UnityEngine;
using UnityEngine.UI;

namespace CL.UI
{
    public enum FilterButtonType
    {
        SubjectFilter=0,
        ClassFilter=1,
        ModuleFilter=2,
        ThemeFilter=3,
    }
}
