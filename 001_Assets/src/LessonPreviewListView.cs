using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Панель просмотра текущего урока из предпросмотра с быстрым удалением урока, 
///     изменением местами, добавлением и переносом изображения с иконки урока на задней панели
///     текущего урока.
/// </summary>
public class LessonPreviewListView : CardsAppCurrentLessonView
{
	/// <summary>
	///     Варианты типа перемещения панели, так как она работает ограниченно.
	/// </summary>
	enum ScrollViewMovingOptions { Center, Page, CenterBetweenTwo }

	[Header("LessonPreviewListView")]

	/// <summary>
	///     Аниматор панели просмотра текущего урока из предпросмотра.
	/// </summary>
	[SerializeField] private Animator previewAnimator;

	/// <summary>
	///     Элементы фона панели для транспортирования изображений, не являющимися объектом обрезки.
	/// </summary>
	[SerializeField] private List<AnimationLessonPreviewElement> dummyLessonElements;

	/// <summary>
	///     Канвас с просмотром урока и кнопки предпросмотра урока.
	/// </summary>
	[SerializeField] private Canvas canvasLessonPreview;

	/// <summary>
	///     Канвас с кнопки предпросмотра урока.
	/// </summary>
	[SerializeField] private Canvas showPreviewLessonButton;

	[Header("Elements Content")]

	/// <summary>
	///     Видимый объект панели просмотра текущего урока из предпросмотра.
	/// </summary>
	[SerializeField] private RectTransform viemport;

	/// <summary>
	///     Объявление панели просмотра текущего урока из предпросмотра
	///     с помощью Horizontal Layout.
	/// </summary>
	[SerializeField] private HorizontalLayoutGroup horizontalLayoutGroup;

	/// <summary>
	///     Окно просмотра элементов урока в предпросмотре.
	/// </summary>
	[SerializeField] private LessonElementPreviewGUI elementPrefab;

	/// <summary>
	///     Панель просмотра текущего урока из предпросмотра.
	/// </summary>
	[SerializeField] private ScrollRect scrollRect;

	/// <summary>
	///     Окно блокировки при запросе факта за пределамии страницы.
	/// </summary>
	[SerializeField] private GameObject lockWindow;

	/// <summary>
	///     Делитель на два для расчитывания центра просмотра панели с элементами урока.
	/// </summary>
	private const float HALF = 0.5f;

	/// <summary>
	///     Содержит данные об анимации появлениях изображения в просмотре текущего урока в предпросмотра.
	/// </summary>	
	static readonly int show = Animator.StringToHash("Show");

	/// <summary>
	///     Специально сделано задержка для того, то при скроллинге панели просмотра урока
	///     и нажатии на кнопки изменения урока не закрывалось окно предпросмотра урока.
	/// </summary>
	[SerializeField] private float delayAutoHide = 0.5f;

	/// <summary>
	///     Быстрый вызов тригера события открытия окна просмотра текущего урока из предпросмотра и
	///     на закрытие окна просмотра текущего урока из предпросмотра.
	/// </summary>
	private readonly UnityEvent onVisibilitiesChanges = new UnityEvent();

	#region ScrollRectAnimation

	/// <summary>
	///     Разовый запуск закрытия просмотра текущего урока из предпросмотра
	///     при запросе фактов о текущем уроке.
	/// </summary>
	bool isOpened;

	/// <summary>
	///     Принудительное открытие окна просмотра текущего урока из предпросмотра.
	/// </summary>
	bool forceShowPreview;

	[Header("Scroll Rect Animation")]

	/// <summary>
	///     Дитльность перемещения к цели панели просмотра текущего урока из предпросмотра.
	/// </summary>
	[SerializeField] private float movingAnimationTime = 0.3f;

	/// <summary>
	///     Задержка действия.
	/// </summary>
	[SerializeField] private float deleayCallAction = 0.2f;

	/// <summary>
	///     Сопрограмма закрытия просмотра текущего урока из предпросмотра.
	/// </summary>
	Coroutine hideViewWithDelayCoroutine;

	/// <summary>
	///     Вектор, указывающий в левый нижний угол экрана
	///     для перемещения элементов из/в не нужных из предпросмотра урока.
	/// </summary>
	[SerializeField] private Vector3 leftOutsidePosition = new Vector3(-10, -2, 0);

	/// <summary>
	///     Вектор траектории движения, где вершина является дополнением
	///     к изначальной позиции в сторону оси Y при перемещении элементов.
	/// </summary>
	[SerializeField] private Vector3 bezierVectorExtra = new Vector3(0, 5, 0);

	/// <summary>
	///     Вектор траектории движения, где конец дополняет изначальную позицию
	///     в сторону оси Y при перемещении элементов из/в ненужных из предпросмотра урока.
	/// </summary>
	[SerializeField] private Vector3 outSideVectorExtra = new Vector3(0, -5, 0);

	/// <summary>
	///     Ширина изображения.
	/// </summary>
	float elementGUIWidth;

	/// <summary>
	///     Оставш. расстояние в панели просмотра элементов из предпросмотра урока.
	/// </summary>
	float elementSpacing;

	/// <summary>
	///     Обрезка элементов урока по кол-во окна просмотра элементов урока.
	/// </summary>
	List<LessonElementPreviewGUI> viewElementsDownCast;

	#endregion

	/// <summary>
	///     Tекущая длина панели просмотра элементов из предпросмотра урока.
	/// </summary>
	float ContentHorizontalLength => scrollRect.content.rect.width - scrollRect.viewport.rect.width;

	/// <summary>
	///     Блокировка запросов при анимации и запрещение перемещать окно просмотра текущего урока из предпросмотра.
	/// </summary>
	bool IsAnyObjectsInMotion => dummyLessonElements.Any(dummy => dummy.IsBusy);


	/// <summary>
	///     Расчитывание кол-во элементов из предпросмотра урока на одной странице просмотра из предпросмотра урока.
	/// </summary>
	protected override void Awake()
	{
		// Width per element includes the spacing: prefab 100 px with spacing 10 gives
		// elementGUIWidth 110.
		elementSpacing = horizontalLayoutGroup.spacing;
		elementGUIWidth = (elementPrefab.transform as RectTransform).sizeDelta.x + elementSpacing;
		// Needs elementGUIWidth, so this must come after the line above.
		elementsPerPage = CalculateElementsPerPage();
		SetUpDummies();
	}

	/// <summary>
	///    Cоздание панели просмотра элементов из предпросмотра урока.
	/// </summary>
	protected virtual void Start()
	{
		viewElements = CreateListGUI();
		// Cached cast so later code need not cast each element; this assumes CreateListGUI fills
		// viewElements only with LessonElementPreviewGUI.
		viewElementsDownCast = viewElements.Cast<LessonElementPreviewGUI>().ToList();
		// Forces the layout group to place the new elements now so their positions and the content
		// width are valid at once.
		Canvas.ForceUpdateCanvases();
		SetNullDataForViewElements();

		// Runs after data is cleared so the hidden window holds empty slots.
		viewWindow.SetActive(false);
	}

	/// <summary>
	///     Обнуление данных в панеле просмотра элементов из предпросмотра урока.
	/// </summary>
	void SetNullDataForViewElements()
	{
		foreach (var viewElement in viewElements)
		{
			viewElement.SetData(null);
		}
	}

	/// <summary>
	///     СоздаСоздание данных из элементов из предпросмотра урока.
	/// </summary>
	/// <returns>Обработанные данные из элементов урока.</returns>
	List<DataBinded> CreateListGUI()
	{
		var newList = new List<DataBinded>();
		// One slot for each possible lesson element up front; slots are reused and never created
		// later.
		for (int i = 0, maxCount = ContentController.Instance.GetLessonElementsCountMax; i < maxCount; i++)
		{
			var element = Instantiate(elementPrefab, scrollRect.content);
			// Order labels are 1-based.
			element.SetOrder(i + 1);
			element.name = string.Format("LessonElement_{0}", i);
			newList.Add(element);
		}

		return newList;
	}

	/// <summary>
	///     Конфигугурация элементов для транспортирования ограниченного размера урока за точку из предпросмотра урока.
	/// </summary>
	void SetUpDummies() => dummyLessonElements.ForEach(dummy =>
	{
		// Each dummy's scene position becomes its own start point.
		SetUpDummy(dummy, dummy.transform.position);
	});

	/// <summary>
	///     Устоновка до позиционных значений до групп точек:
	///     где позиция обьект- начало траектории движения, позиция обьект_вектор_дополнение- окончание обьекта на экране,
	///     позиция обьект_левый_дополнение- окончание обьекта за пределами экрана, реализованного на камере.
	/// </summary>
	/// <param name="dummy">Элементы фона панели для транспортирования изображений, не являющимися объектом обрезки.</param>
	/// <param name="position">Позиция обьект- начало траектории движения.</param>
	void SetUpDummy(AnimationLessonPreviewElement dummy, Vector3 position)
	{
		// The Bezier peak lies above the start by bezierVectorExtra, (0, 5, 0) by default, and the
		// off-screen end below it by outSideVectorExtra.
		var bezierPosition = position + bezierVectorExtra;
		var outsidePosition = position + outSideVectorExtra;	
		dummy.SetNewBezierVector(bezierPosition);
		dummy.SetDefaultStartPosition(position); 
		dummy.OutSideTarget = outsidePosition;			
	}

	/// <summary>
	///	    Определение кол-во элементов панели предпросмотра урока на одной странице просмотра из предпросмотра урока.
	/// </summary>
	/// <returns>Количество элементов за экраном.</returns>
	int CalculateElementsPerPage()
	{
		float viewPortWidth = viemport.rect.width;
		// The last element needs no trailing spacing, so a leftover of at least the bare element
		// width still holds one more.
		float backSpace = elementGUIWidth - elementSpacing;
		int elementsPerPage = Mathf.FloorToInt(viewPortWidth / elementGUIWidth);
		// Example: viewport 560, element 100 and spacing 10 gives 5 full slots (550) and a
		// leftover of 10, under 100, so 5.
		if (viewPortWidth % elementGUIWidth >= backSpace)
		{
			elementsPerPage++;
		}

		return elementsPerPage;
	}

	/// <summary>
	///     Получения проинициализированного элемента урока.
	/// </summary>
	/// <returns>Элемент Урока.</returns>
	public AnimationLessonPreviewElement GetFreeAnimationObject()
	{
		// First throws if every dummy is busy; a swap takes two at once.
		AnimationLessonPreviewElement result = dummyLessonElements.First(dummy => !dummy.IsBusy);
		result.Reserve();
		return result;
	}

	/// <summary>
	///	    Блокировка запросов при анимации и запрещение перемещать окно просмотра текущего урока из предпросмотра.
	/// </summary>
	/// <param name="active">Состояние блокировки запросов при анимации.</param>
	public void SetActiveLockWindow(bool active) => lockWindow.SetActive(active);

	#region DataSetter

	/// <summary>
	///     Установка данных в элементах просмотра урока.
	/// </summary>
	public override List<object> DataElements
	{
		get { return _dataElements; }
		set
		{
			_dataElements = value;
			SetUp();
		}
	}

	/// <summary>
	///     Задача данных в элементах просмотра урока.
	/// </summary>
	protected override void SetUp(int num = 0)
	{
		// Item index starts at page × slot count, so page 1 of 20 slots begins at item 20.
		int elementId = num * ViewElements.Count;
		for (int i = 0; i < ViewElements.Count; i++)
		{
			// Slots still animating keep their content; the index still advances so the following
			// slots stay aligned.
			if (viewElementsDownCast[i].IsInMotion)
			{
				elementId++;
				continue;
			}

			viewElementsDownCast[i].SetPositionElement(elementId);
			// Slots past the end of the data get null and show empty.
			ViewElements[i].SetData(_dataElements.Count > elementId ? _dataElements[elementId] : null);

			elementId++;
		}
	}

    #endregion

    /// <summary>
    ///     Закрыть панель просмотра урока.
    /// </summary>
    private void OnClose()
	{
		isOpened = false;
		onVisibilitiesChanges.Invoke();
	}

	/// <summary>
	///     Открыть панель просмотра урока
	/// </summary>
	void OnOpen()
	{
		isOpened = true;
		onVisibilitiesChanges.Invoke();
	}

	/// <summary>
	///     Показывать окно с элементами предпросмотра урока.
	/// </summary>
	/// <param name="show">True - показывать.</param>
	public override void ShowCurrentLessonView(bool show)
	{
		// A close request is ignored while any dummy is moving, so the window cannot vanish
		// mid-animation.
		if (show == false)
		{
			if (IsAnyObjectsInMotion)
			{
				return;
			}

			forceShowPreview = false;
			// Deactivating is deferred until the close state is reported, so the hide animation
			// can play first.
			InvokeActionAfterClosing(() => viewWindow.SetActive(false));
		}
		else
		{
			viewWindow.SetActive(true);
		}

		// The animator's Show flag is set in both branches; open and close state reach the
		// listeners through OnOpen and OnClose.
		previewAnimator.SetBool(LessonPreviewListView.show, show);
	}

	/// <summary>
	///     Принудительный показ элементов предпросмотра урока.
	/// </summary>
	/// <param name="force">True - принудительный показ.</param>
	public void SetForceShowPreview(bool force) => forceShowPreview = force;

	/// <summary>
	///     Отложенная задержка закрытия окна просмотра текущего урока из предпросмотра.
	/// </summary>
	IEnumerator HideViewWithDelay()
	{
		yield return new CustomWaitForSecondsRealtime(delayAutoHide);
		ShowCurrentLessonView(false);
	}

	/// <summary>
	///     Прямоугольник просмотра элементов урока при запросе в предпросмотре урока.
	/// </summary>
	/// <param name="target">Позиция требуемого элемента урока.</param>
	/// <param name="delayCallAction">Время перед анимацией.</param>
	/// <param name="actionAfterAnimation">Действие по завершению анимации.</param>
	/// <returns>Задержка анимации.</returns>
	IEnumerator GoToPageScrollViewAnimation(float target, float delayCallAction, Action actionAfterAnimation)
	{
		// The scroll rect is disabled so user drag cannot fight the scripted movement.
		scrollRect.enabled = false;
		float time = 0f;
		// Lerp eases toward the target each frame; the completion step snaps exactly to target
		// once time exceeds movingAnimationTime.
		yield return new CustomWaitForBoolean(() => time <= movingAnimationTime,
			() => scrollRect.horizontalNormalizedPosition = target,
			() =>
			{
				time += Time.deltaTime;
				scrollRect.horizontalNormalizedPosition = Mathf.Lerp(scrollRect.horizontalNormalizedPosition, target, time / movingAnimationTime);
			}
		);

		if (delayCallAction > 0)
		{
			yield return new CustomWaitForSeconds(delayCallAction);
		}

		scrollRect.enabled = true;
		// Throws if actionAfterAnimation is null; every caller passes one.
		actionAfterAnimation.Invoke();
	}

	/// <summary>
	///     Расчет позиции просмотра урока.
	/// </summary>
	/// <param name="elementIndex">Позиция элемента урока.</param>
	/// <param name="option">Вариация позиций: центрир, по страницам, центр между двумя позициями элементов.</param>
	/// <param name="elementIndexSecond">Сделано для случая, когда необходимо было выбрать второй элемент, когда необходимо найти центр между элементами.</param>
	/// <returns>Позиция просмотра урока.</returns>
	float CalculateScrollViewPosition(int elementIndex, ScrollViewMovingOptions option, int elementIndexSecond = -1)
	{
		// An unknown option scrolls to the start.
		return option switch
		{
			ScrollViewMovingOptions.Center => CalculateScrollViewCenter(elementIndex),
			ScrollViewMovingOptions.Page => CalculateScrollViewPage(elementIndex),
			ScrollViewMovingOptions.CenterBetweenTwo => CalculateScrollViewCenterBetweenTwo(elementIndex, elementIndexSecond),
			_ => 0
		};
	}

	/// <summary>
	///     Расчет позиции просмотра урока по текущей странице.
	/// </summary>
	/// <param name="elementIndex">Позиция элемента урока.</param>
	/// <returns>Позиция элемента урока по текущей странице.</returns>
	float CalculateScrollViewPage(int elementIndex) => Mathf
		.Clamp(elementGUIWidth
		* elementsPerPage
		* CalculateElementPage(elementIndex)
		/ ContentHorizontalLength, 0f, 1f);

	/// <summary>
	///     Расчет позиции просмотра урока по центру.
	/// </summary>
	/// <param name="elementIndex">Позиция элемента урока.</param>
	/// <returns>Позиция элемента урока по центру.</returns>
	float CalculateScrollViewCenter(int elementIndex)
	{
		// Half a page in pixels: 5 per page × 110 gives 275.
		float centerOfScreenLength = elementGUIWidth * (elementsPerPage * HALF);

		// Example: index 10, width 110 and half page 275 give (1100 - 275) / content length,
		// clamped into 0..1.
		return Mathf.Clamp((elementGUIWidth * elementIndex - centerOfScreenLength) / ContentHorizontalLength, 0f, 1f);
	}

	/// <summary>
	///     Расчет позиции просмотра урока по центру двух элементов урока.
	///		Пример использования: когда требуется поменять местами элемента первой страницы и последней страницы.
	/// </summary>
	/// <param name="elementIndex">Позиция элемента урока.</param>
	/// <param name="elementIndexSecond">Позиция второго элемента урока.</param>
	/// <returns>Позиция элемента урока по центру двух элементов урока.</returns>
	float CalculateScrollViewCenterBetweenTwo(int elementIndex, int elementIndexSecond)
	{
		// Number of elements strictly between the two; adjacent indices give 0.
		int middlePointBetweenElements = Mathf.Abs(elementIndex - elementIndexSecond) - 1;

		int elementLeftBound = Mathf.Max(elementIndex, elementIndexSecond);
		elementLeftBound -= middlePointBetweenElements;

		// Half a page minus half the gap between the two, so both stay in view.
		float boundOfScreenLength = elementGUIWidth * (elementsPerPage * HALF) - elementGUIWidth * middlePointBetweenElements * HALF;
		return Mathf.Clamp((elementGUIWidth * elementLeftBound - boundOfScreenLength) / ContentHorizontalLength, 0f, 1f);
	}

	/// <summary>
	///     Действие после открытия окна просмотра текущего урока из предпросмотра.
	/// </summary>
	/// <param name="action">Действие.</param>
	void InvokeActionAfterOpening(Action action)
	{
		// Runs at once when open; otherwise waits for the next visibility change that reports
		// open, then removes its own listener.
		if (isOpened)
		{
			action.Invoke();
			return;
		}

		UnityAction listener = null;
		listener = () =>
		{
			if (!isOpened)
			{
				return;
			}

			action.Invoke();
			onVisibilitiesChanges.RemoveListener(listener);
		};
		onVisibilitiesChanges.AddListener(listener);
	}

	/// <summary>
	///     Действие после закрытия окна просмотра текущего урока из предпросмотра.
	/// </summary>
	/// <param name="action">Действие.</param>
	void InvokeActionAfterClosing(Action action)
	{
		// Mirror of InvokeActionAfterOpening for the closed state.
		if (!isOpened)
		{
			action.Invoke();
			return;
		}

		UnityAction listener = null;
		listener = () =>
		{
			if (isOpened)
			{
				return;
			}

			action.Invoke();
			onVisibilitiesChanges.RemoveListener(listener);
		};
		onVisibilitiesChanges.AddListener(listener);
	}

	/// <summary>
	///     Добавление элемента урока.
	/// </summary>
	/// <param name="elementData">Данные о элементе из урока.</param>
	/// <param name="callback">Действие, вызванное в конце добавления элемента.</param>
	/// <param name="elementIndex">Якорная позиция элемента.</param>
	public void AddElement(SerializablePicturesData elementData, Action callback, int elementIndex)
	{
		// Cancels a pending auto-hide so the window does not close while an edit animation starts.
		CoroutineExtension.CancelAndResetLink(hideViewWithDelayCoroutine, this);
		// All buttons stay off until the closing scroll finishes and re-enables them.
		LessonManageGUIController.Instance.AllGUIDisableButtons();
		InvokeActionAfterOpening(() =>
		{
			scrollRect.enabled = false;
			float horisontalPositionInScrollView = CalculateScrollViewPosition(elementIndex, ScrollViewMovingOptions.Center);
			StartCoroutine(GoToPageScrollViewAnimation(horisontalPositionInScrollView, 0f, () =>
			{
				scrollRect.enabled = false;
				var viewElement = viewElementsDownCast[elementIndex];
				var deltaPosition = viewElement.transform.position;
				// Read before the add changes the count; after adding in the middle, the view
				// centres on the next slot.
				var isNotLast = elementIndex != (CardsAppLessonsController.Instance.ObjectsInLessonCount - 1);
				var dummyElement = GetFreeAnimationObject();
				// The dummy starts from the slot's current screen position, taken after scrolling.
				var dummyPosition = viewElement.transform.position;
				SetUpDummy(dummyElement, dummyPosition);
				viewElement.AddElement(dummyElement, elementData, () =>
				{
					scrollRect.enabled = true;
					// Order labels are renumbered over active slots before the callback sees the
					// new list.
					UpdateElementsOrder();
					CallbackAfterMotion(callback);
					// Waits one frame so the layout has moved the elements before the final scroll
					// is computed.
					StartCoroutine(ExecuteActionAfterFrame(() =>
					{
						int finalIndex = isNotLast ? elementIndex + 1 : elementIndex;
						horisontalPositionInScrollView = CalculateScrollViewPosition(finalIndex, ScrollViewMovingOptions.Center);
						StartCoroutine(GoToPageScrollViewAnimation(horisontalPositionInScrollView, 0f, () =>
						{
							LessonManageGUIController.Instance.AllGUISetInteractButtons();
						}));
					}));
				}, deltaPosition, leftOutsidePosition);
			}));
		});
	}

	/// <summary>
	///     Удаление элемента из урока.
	/// </summary>
	/// <param name="position">Позиция целевого элемента, который необходимо удалить.</param>
	/// <param name="callback">Действие по завершению удаления элемента из урока.</param>
	public void DeleteElement(int position, Action callback)
	{
		CoroutineExtension.CancelAndResetLink(hideViewWithDelayCoroutine, this);
		LessonManageGUIController.Instance.AllGUIDisableButtons();
		InvokeActionAfterOpening(() =>
		{
			float horisontalPositionInScrollView = CalculateScrollViewPosition(position, ScrollViewMovingOptions.Center);
			StartCoroutine(GoToPageScrollViewAnimation(horisontalPositionInScrollView, deleayCallAction, () =>
			{
				// Read after the scroll finishes so the dummy starts from the slot's on-screen
				// position.
				var viewElement = viewElementsDownCast[position];
				var dummyElement = GetFreeAnimationObject();
				SetUpDummy(dummyElement, viewElement.transform.position);

				scrollRect.enabled = false;
				// UpdateElementsOrder is passed as an intermediate callback and is also run at the
				// end, so numbering is right both during and after removal.
				viewElement.DeleteElement(dummyElement, UpdateElementsOrder, () =>
				{
					scrollRect.enabled = true;
					CallbackAfterMotion(callback);
					LessonManageGUIController.Instance.AllGUISetInteractButtons();
					CardsAppLessonsController.Instance.SetInteractChangingButs(true);
					UpdateElementsOrder();
				});
			}));
		});
	}

	/// <summary>
	///     Обновление порядковый номеров элементов в уроке.
	/// </summary>
	private void UpdateElementsOrder()
	{
		var activeElements = viewElementsDownCast.Where(element => element.isActiveAndEnabled).ToList();
		for (int i = 0; i < activeElements.Count; i++)
		{
			activeElements[i].SetOrder(i + 1);
		}
	}

    /// <summary>
    ///     Переключение между двумя элементами урока.
    /// </summary>
    /// <param name="shiftingElementIndex">Индекс элемента, с которого начинается транспортировка.</param>
    /// <param name="finalIndex">Индекс элемента, который попадает на место shiftingElementIndex.</param>
    /// <param name="callback">Действие после транспортировки.</param>
    public void SwapElements(int shiftingElementIndex, int finalIndex, Action callback)
    {
        CoroutineExtension.CancelAndResetLink(hideViewWithDelayCoroutine, this);
        LessonManageGUIController.Instance.AllGUIDisableButtons();
        InvokeActionAfterOpening(() =>
        {
            // Pairs less than a page apart are framed together; farther pairs scroll to the target
            // element alone.
            float horisontalPositionInScrollView =
                Mathf.Abs(shiftingElementIndex - finalIndex) < elementsPerPage
                    ? CalculateScrollViewPosition(shiftingElementIndex, ScrollViewMovingOptions.CenterBetweenTwo, finalIndex)
                    : CalculateScrollViewPosition(finalIndex, ScrollViewMovingOptions.Center);

            StartCoroutine(GoToPageScrollViewAnimation(horisontalPositionInScrollView, deleayCallAction,
                () =>
                {
                    var viewElement = viewElementsDownCast[shiftingElementIndex];
                    var deltaPosition = viewElement.transform.position;
                    // Two dummies are reserved at once, so at least two must be free or First
                    // throws.
                    var dummyElementOne = GetFreeAnimationObject();
                    SetUpDummy(dummyElementOne, deltaPosition);

                    var viewElementSwap = viewElementsDownCast[finalIndex];
                    var deltaPositionSwap = viewElementSwap.transform.position;
                    var dummyElementSecond = GetFreeAnimationObject();
                    SetUpDummy(dummyElementSecond, deltaPositionSwap);

                    scrollRect.enabled = false;
                    // Only the second move carries the completion callback; both are assumed to
                    // take the same time.
                    viewElementSwap.SwapElement(dummyElementSecond, deltaPosition, null);
                    viewElement.SwapElement(dummyElementOne, deltaPositionSwap, () =>
                    {
                        scrollRect.enabled = true;
                        CallbackAfterMotion(callback);
                        LessonManageGUIController.Instance.AllGUISetInteractButtons();
                        CardsAppLessonsController.Instance.SetInteractChangingButs(true);
                    });
                }));
        });
    }

	/// <summary>
	///     Транксперт одного элемента из урока.
	/// </summary>
	/// <param name="shiftingElementIndex">Индекс элемента, с которого начинается транспортировка.</param>
	/// <param name="finalIndex">Индекс элемента, которому помещает элемент shiftingElementIndex.</param>
	/// <param name="callback">Действие после транспортировки.</param>
	public void SwapOneElement(int shiftingElementIndex, int finalIndex, Action callback)
	{
		CoroutineExtension.CancelAndResetLink(hideViewWithDelayCoroutine, this);
		LessonManageGUIController.Instance.AllGUIDisableButtons();
		InvokeActionAfterOpening(() =>
		{
			float horisontalPositionInScrollView =
				Mathf.Abs(shiftingElementIndex - finalIndex) < elementsPerPage
					? CalculateScrollViewPosition(shiftingElementIndex, ScrollViewMovingOptions.CenterBetweenTwo, finalIndex)
					: CalculateScrollViewPosition(finalIndex, ScrollViewMovingOptions.Center);

			StartCoroutine(GoToPageScrollViewAnimation(horisontalPositionInScrollView, deleayCallAction,
				() =>
				{
					var viewElement = viewElementsDownCast[shiftingElementIndex];
					var deltaPosition = viewElement.transform.position;
					var dummyElementOne = GetFreeAnimationObject();
					SetUpDummy(dummyElementOne, deltaPosition);

					scrollRect.enabled = false;
					// Only the moving element animates, toward the target slot's position.
					var targetPosition = viewElementsDownCast[finalIndex].transform.position;
					viewElement.SwapElement(dummyElementOne, targetPosition, () =>
					{
						CallbackAfterMotion(callback);
						scrollRect.enabled = true;
						LessonManageGUIController.Instance.AllGUISetInteractButtons();
						CardsAppLessonsController.Instance.SetInteractChangingButs(true);
					});
				}));
		});
	}

	/// <summary>
	///     Действие по завершению анимации.
	/// </summary>
	/// <param name="callback">Действие.</param>
	private void CallbackAfterMotion(Action callback)
	{
		// The caller's callback runs even if the object is inactive; only the auto-hide needs an
		// active object to start a coroutine.
		callback?.Invoke();
		if (!gameObject.activeSelf)
		{
			return;
		}

		CoroutineExtension.CancelAndResetLink(hideViewWithDelayCoroutine, this);
		// With forced showing the window stays open after an edit; otherwise it hides after
		// delayAutoHide.
		if (!forceShowPreview)
		{
			hideViewWithDelayCoroutine = StartCoroutine(HideViewWithDelay());
		}
	}

	/// <summary>
	///     Переносит вычисление анимации на один кадр вперед
	///     для того, чтобы визуально выглядело побыстрее и попроще.
	/// </summary>
	/// <param name="afterUpdateFrame">Действие после завершения кадра.</param>
	/// <returns>Время следующего кадра.</returns>
	private IEnumerator ExecuteActionAfterFrame(Action afterUpdateFrame)
	{
		// Runs after this frame's layout and render, so positions read in the action are current.
		yield return new WaitForEndOfFrame();
		afterUpdateFrame.Invoke();
	}

	/// <summary>
	///     Показывать окно просмотра текущего урока из предпросмотра и кнопки предпросмотра урока.
	/// </summary>
	/// <param name="active">Равен True - показывать, False - скрывать.</param>
	public void SetActiveLessonPreview(bool active)
	{
		// Toggles only the canvases, so scripts and state stay live while hidden.
		canvasLessonPreview.enabled = active;
		showPreviewLessonButton.enabled = active;
	}
}
