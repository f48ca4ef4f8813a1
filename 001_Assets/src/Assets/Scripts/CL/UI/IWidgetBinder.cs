/*
 * Extends the entity binder contract with getters for its widget controller and widget view.
 */
namespace Assets.Scripts.CL.UI
{
    public interface IWidgetBinder<T, D> : IEntityBinder<T, D> where T : class where D : UnityEngine.MonoBehaviour, IEntityView<T>
    {
        CanvasWidget GetWidgetController();
        WidgetView GetWidgetView();
    }
}
