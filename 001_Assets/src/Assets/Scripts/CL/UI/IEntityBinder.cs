/*
 * Pairs an entity controller of type T with its MonoBehaviour view D, which implements
 * IEntityView<T>.
 */
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public interface IEntityBinder<T, D> where T : class where D : MonoBehaviour, IEntityView<T>
    {
        T GetEntityController();
        D GetEntityView();
    }
}
