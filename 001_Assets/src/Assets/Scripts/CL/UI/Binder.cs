/*
 * Spawns a copy of the serialized view prefab under the given parent, hands it the serialized
 * controller through InitAndActivateView, and returns the new view's GameObject.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class Binder<T,D> : MonoBehaviour, IBinderRealisator where T : class where D : MonoBehaviour, IEntityView<T>
    {
        [SerializeField] private T controller;
        [SerializeField] private D view;

        public GameObject ActivateAndGetViewObject(Transform parent)
        {
            var viewComponent = Instantiate(view, parent);
            
            viewComponent.InitAndActivateView(controller);

            return viewComponent.gameObject;
        }
    }
}
