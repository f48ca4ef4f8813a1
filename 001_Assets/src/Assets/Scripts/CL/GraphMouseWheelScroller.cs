using Assets.Scripts.CL.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Assets.Scripts.CL
{
	public class GraphMouseWheelScroller : MonoBehaviour
	{
		[FormerlySerializedAs("graphWidgetComponents")]
		[SerializeField] private GraphComponents graphComponents = default;

		/// <summary>
		/// Page scrolling is off while this component is enabled, so the wheel moves the graph and
		/// not the canvas.
		/// </summary>
		public void OnEnable() {
			CanvasScrollRectController.Instance.DisableScrolling();
		}

		private void OnDisable() {
			CanvasScrollRectController.Instance.EnableScrolling();
		}

		private void Update() {
			float scroll = Input.mouseScrollDelta.y;

			// The sign is inverted so the wheel drags the graph in the same direction as other
			// scrollable views; one wheel notch of 1 gives a drag of -30.
			if (scroll != 0f) {
				// прокрутка в соотвествии с поведением других масштабных элементов,
				// в том числе и мобильных устройств
				graphComponents.GetSensorFunctionality().DragGraph(-scroll * 30f);
			}
		}
	}
}
