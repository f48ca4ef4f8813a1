/*
 * Wraps the main canvas ScrollRect as a singleton. It switches the scroll axes on or off, and on
 * each scroll-wheel event over it raises OnScrolled with the content height and the content's top
 * offset packed into a Vector2.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Assets.Scripts.CL.UI
{
	public class CanvasScrollRectController : MonoBehaviour, IScrollHandler
	{
		[SerializeField] private ScrollRect mainCanvasScrollRect;

		public static CanvasScrollRectController Instance { get; private set; }

		public event Action<Vector2> OnScrolled = a => { };
		
		
		private void Awake()
		{
			// A second instance destroys itself unless PreloaderContent.outOfAccount is set, in
			// which case the newer one takes over as Instance.
			if (Instance == null)
			{
				Instance = this;
			}
			else
			{
				if (!PreloaderContent.outOfAccount)
				{
					Destroy(gameObject);
				}
				else
				{
					Instance = this;
				}
			}
		}

		public void TurnOnScrolling()
		{
			// TurnOn/TurnOff switch both axes, while EnableScrolling/DisableScrolling below change
			// only the vertical one.
			mainCanvasScrollRect.vertical  = true;
			mainCanvasScrollRect.horizontal = true;
		}

		public void TurnOffScrolling()
		{
			mainCanvasScrollRect.vertical   = false;
			mainCanvasScrollRect.horizontal = false;
		}

		public void OnScroll(PointerEventData eventData)
		{
			OnScrolled.Invoke(ContentHeightAndPosY);
		}

		public float ContentHeight => mainCanvasScrollRect.content.rect.height;
		public float ContentPosY   => mainCanvasScrollRect.content.offsetMax.y;
		
		/// <summary>
		/// x is the content height and y is offsetMax.y. CanvasWidgetDragger reads them in that
		/// order.
		/// </summary>
		public Vector2 ContentHeightAndPosY => new Vector2(mainCanvasScrollRect.content.rect.height, mainCanvasScrollRect.content.offsetMax.y);
		
		public void DisableScrolling()
		{
			mainCanvasScrollRect.vertical = false;
		}
		
		public void EnableScrolling()
		{
			mainCanvasScrollRect.vertical = true;
		}
	}
}
