/*
 * Activates a view object under the given parent transform and returns it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.CL.UI
{
    public interface IBinderRealisator
    {
        GameObject ActivateAndGetViewObject(Transform parent);
    }
}
