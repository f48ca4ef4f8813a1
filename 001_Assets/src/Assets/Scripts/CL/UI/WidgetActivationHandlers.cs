/*
 * When SelectBlockOnToolbar is called, each handler sends its serialized binders to
 * ToolsTabController.Instance.SelectBlock as a single array. The array order is fixed per handler.
 * The graph and sensor card handlers put the sensor configuration binder before the widget binder,
 * and the sensor table puts its configuration binder before its table block binder. The media
 * widget sends only its own binder.
 */
using CL.UI.BlockBinders;
using UnityEngine;

namespace Assets.Scripts.CL.UI
{
    public class GraphActivationHandler : ToolbarActivationHandler
    {
        [SerializeField] private WidgetWithShowModeEditingBinder widgetBinder;
        [SerializeField] private GraphSensorConfigurationBinder graphSensorConfigurationBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { graphSensorConfigurationBinder, widgetBinder });
        }
    }

    public class MediaWidgetToolbarActivation : ToolbarActivationHandler
    {
        [SerializeField] private MediaWidgetBinder mediaWidgetBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { mediaWidgetBinder });
        }
    }

    public class SensorCardActivationHandler : ToolbarActivationHandler
    {
        [SerializeField] private WidgetWithShowModeEditingBinder widgetBinder;
        [SerializeField] private SensorCardSensorConfigurationBinder sensorConfigurationBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { sensorConfigurationBinder, widgetBinder });
        }
    }

    public class SensorTableActivationHandler : ToolbarActivationHandler
    {
        [SerializeField] private SensorTableSensorConfigurationBinder sensorConfigurationBinder;
        [SerializeField] private SensorTableBlockBinder sensorTableBlockBinder;

        protected override void SelectBlockOnToolbar()
        {
            ToolsTabController.Instance.SelectBlock(new IBinderRealisator[] { sensorConfigurationBinder, sensorTableBlockBinder });
        }
    }
}
