/*
 * View contract for an entity of reference type T: initialize it, activate or deactivate it, or
 * initialize and activate it in one call.
 */
using UnityEngine;
using Assets.Scripts.CL.UI;

namespace Assets.Scripts.CL
{
    public interface IEntityView<T> where T : class
    {
        void Init(T entity);
        void InitAndActivateView(T entity);
        void ActivateView();
        void DeactivateView();
    }
}
