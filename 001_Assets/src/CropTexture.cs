/*
 * A square crop selector over a picture. SetImageForCrop decodes the bytes and builds one sprite
 * that both the main image and the dimmed backdrop show. RebuildImagesArea then fits the picture
 * into the start size and resets the square selection. The selection is held by two rects, the
 * visible square and its drag handle, which share one size and one position. Three input fields
 * mirror the center and the side, and their listeners clamp typed values back into the picture.
 * Drags and hold buttons write back into those fields, and CurrentCropTextureData maps the
 * selection to texture pixels and encodes it as PNG.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UniRx.Async;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class CropTexture : MonoBehaviour
{
	/// <summary>
	/// Chooses the cursor texture in CursorTexture: Move is used for the square, and ChangeX or
	/// ChangeY for the side handles.
	/// </summary>
	public enum CursorInCropType
	{
		Move,
		ChangeX,
		ChangeY
	}

	[SerializeField]
	private Image image;

	[SerializeField]
	private Image included;

	[SerializeField]
	private Image notIncluded;

	[SerializeField]
	private List<DragSideObject> sidesDrags;

	[SerializeField]
	private RestrictedDragObject includeDragObject;

	[SerializeField] private InputField centerX;

	[SerializeField] private InputField centerY;

	[SerializeField] private InputField width;

	[SerializeField] private Texture2D emptyTexture;

	[SerializeField] private GameObject rotateButHolder;

	[Header("Cursor")]
	[SerializeField] private Texture2D moveTextureCursor;

	[SerializeField] private Texture2D changeXCursor;

	[SerializeField] private Texture2D changeYCursor;

	[SerializeField] private Texture2D cornerCursorRight;

	[SerializeField] private Texture2D cornerCursorLeft;

	/// <summary>
	/// These rect references are cached by GetRT during Awake and are null until it runs.
	/// </summary>
	private RectTransform includedDragRT;

	private RectTransform includedRT;

	private RectTransform notIncludedRT;

	private RectTransform mainImageRT;

	/// <summary>
	/// A scratch vector that SetIncludedPosition fills, so that both selection rects get the
	/// identical position.
	/// </summary>
	private Vector2 supportingVector = Vector2.zero;

	/// <summary>
	/// Set by RebuildImagesArea and read by ValueChangedSizeSide to pick the larger half; both are
	/// zero until an image has been set.
	/// </summary>
	private double halfMainWidth;
	
	private double halfMainHeight;

	/// <summary>
	/// Captured in Awake before any rebuild; RebuildImagesArea fits every new picture into this
	/// box.
	/// </summary>
	private float mainImageStartWidth;
	private float mainImageStartHeight;

	/// <summary>
	/// A lone minus sign is partial input, so the center handlers return without parsing it.
	/// </summary>
	private const string MINUS = "-";
	/// <summary>
	/// The smallest allowed side, used by EndEditSideSize and ChangeWidthByOne; the hold loops also
	/// use it as their 100 ms step delay.
	/// </summary>
	public const int MIN_SIZE_SIDE = 100;

	/// <summary>
	/// Converts the on-screen selection into texture pixels with scale = texture width / displayed
	/// width. For example, a 2000 px texture shown 500 wide gives a scale of 4, so a 200 side
	/// centered at (250,250) becomes an 800 px square read from (600,600). The anchored position is
	/// treated as the center measured from the lower left, which is where GetPixels starts.
	/// </summary>
	public byte[] CurrentCropTextureData
	{
		get
		{
			Sprite sprite = notIncluded.sprite;
			float ireationScaleTexture = sprite.texture.width / mainImageRT.rect.width;
			int sizeSide = (int)includedDragRT.rect.width;

			// When the side equals the displayed width after truncating both to int, the whole
			// texture is encoded and no pixels are copied.
			if (sizeSide == (int)mainImageRT.rect.width)
				return image.sprite.texture.EncodeToPNG();

			int scaledSizeSide = (int)(sizeSide * ireationScaleTexture);

			Vector2 positionCenter = includedDragRT.anchoredPosition * ireationScaleTexture;
			int halfSide = scaledSizeSide / 2;

			Color[] colors = sprite.texture.GetPixels((int)(positionCenter.x - halfSide),
													  (int)(positionCenter.y - halfSide), 
													  scaledSizeSide,
													  scaledSizeSide);
			// The copied block goes into a new square texture of the scaled size, with no mipmaps,
			// before it is encoded.
			Texture2D croppedTexture = new Texture2D(scaledSizeSide, scaledSizeSide, TextureFormat.ARGB32, false);
			croppedTexture.SetPixels(0, 0, croppedTexture.width, croppedTexture.height, colors);
			croppedTexture.Apply();
			return croppedTexture.EncodeToPNG();
		}
	}

	private void Awake()
	{
		// The listeners are attached first. GetRT must run before the start sizes are read,
		// because it is what assigns mainImageRT.
		AddListenersToAllFields();
		SetDragAction();
		SetDragSidesAction();
		GetRT();
		this.mainImageStartWidth = this.mainImageRT.rect.width;
		this.mainImageStartHeight = this.mainImageRT.rect.height;
		this.includeDragObject.SetTargetCursor(CursorTexture(CursorInCropType.Move));
		foreach (DragSideObject sidesDrag in this.sidesDrags)
		{
			// VerticalUp and HorizontalRight handles get the ChangeX cursor and the others get
			// ChangeY. HorizontalRight and VerticalDown get the right-hand corner cursor.
			sidesDrag.SetTargetCursor(CursorTexture((sidesDrag.Direction == DragDirection.VerticalUp ||
			sidesDrag.Direction == DragDirection.HorizontalRight) ? CursorInCropType.ChangeX : CursorInCropType.ChangeY));
			sidesDrag.SetCornerCursor((sidesDrag.Direction == DragDirection.HorizontalRight ||
			sidesDrag.Direction == DragDirection.VerticalDown) ? this.cornerCursorRight : this.cornerCursorLeft);
		}
	}

	private void OnDisable()
	{
		// A null texture restores the default cursor, so a custom crop cursor does not outlive the
		// panel.
		Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
	}

	private void GetRT()
	{
		includedDragRT = (RectTransform)includeDragObject.transform;
		mainImageRT = (RectTransform)image.transform;
		includedRT = (RectTransform)included.transform;
		notIncludedRT = (RectTransform)notIncluded.transform;
	}

	/// <summary>
	/// Shows or hides the picture, the three fields and the rotate buttons together.
	/// </summary>
	public void ShowCropInstrument(bool show)
	{
		image.gameObject.SetActive(show);
		centerX.gameObject.SetActive(show);
		centerY.gameObject.SetActive(show);
		width.gameObject.SetActive(show);
		rotateButHolder.SetActive(show);
	}
	
	private void SetDragAction()
	{
		// Setting a field's text raises onValueChanged, so each drag step also passes through
		// ValueChangedCenterX and ValueChangedCenterY, which clamp the square into the picture.
		includeDragObject.SetOnDragAction(eventData =>
		{
			SetCenterX((int)this.includedDragRT.anchoredPosition.x);
			SetCenterY((int)this.includedDragRT.anchoredPosition.y);
		});
	}

	private void SetDragSidesAction()
	{
		foreach (DragSideObject side in this.sidesDrags)
		{
			// Listeners are removed for the length of a corner drag, so that the field writes in
			// the drag callback do not move or resize the square a second time. They are attached
			// again on end drag.
			side.SetBeginDragCorner(data => { ClearAllListenersInAllFields(); });

			side.SetEndDragCorner(data => { AddListenersToAllFields(); });
			
			// The handle has already resized the visible square. This callback copies that size to
			// the drag rect and the width field, then writes the center as the position shifted by
			// half the side for the direction. For example, HorizontalRight at (100,100) with side
			// 80 gives a center of (140,140).
			side.SetOnDragCorner(eventData =>
			{
				SetSizesIncluded((int)this.includedRT.rect.width);
				SetSideSize((int)this.includedRT.rect.width);
				ChangeOffsetCollider(side.Direction);
				int halfWidth = (int)(includedRT.rect.width * 0.5f);
				SetCenterX(PositionXByAnchors(side.Direction, halfWidth));
				SetCenterY(PositionYByAnchors(side.Direction, halfWidth));
			});

			side.SetOnDragAction(eventData => { SetSideSize((int)this.includedRT.rect.width); });

			// Side handles are blocked while the square's drag object reports StopDrag.
			side.SetBlockedFunc(() => includeDragObject.StopDrag);
		}
	}

	public void SetImageForCrop(byte[] bytes)
	{
		// The start size is only a placeholder, because LoadImage resizes the texture to the
		// decoded picture.
		Texture2D texture = new Texture2D(this.emptyTexture.width, this.emptyTexture.width, TextureFormat.RGB24, false);
		texture.LoadImage(bytes);
		
		texture = this.emptyTexture.OverlayAndGlueTexture2D(texture);
		
		// A center pivot at 100 pixels per unit with a FullRect mesh. The same sprite is shared
		// with the backdrop, so both show identical pixels.
		this.image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
		this.notIncluded.sprite = this.image.sprite;
		RebuildImagesArea();
	}
	
	/// <summary>
	/// Clears both sprites without rebuilding. CurrentCropTextureData and rotation read
	/// sprite.texture, so they depend on an image being set again.
	/// </summary>
	public void SetNullImageForCrop()
	{
		image.sprite = null;
		notIncluded.sprite = null;
	}

	/// <summary>
	/// A picture that is wider than tall, or square, is scaled so its width equals the start width;
	/// a taller one is scaled so its height equals the start height. For example, a 600x600 start
	/// box with a 1200x800 texture gives a ratio of 0.5, a 600x400 rect and newSize 400. newSize is
	/// therefore the shorter displayed side.
	/// </summary>
	private void RebuildImagesArea()
	{
		Sprite spriteImage = this.image.sprite;
		float newSize = 0;
		float ratio = 0;
		
		//Calculator height and width of main image and area not include image by width or height
		if (Math.Truncate(spriteImage.textureRect.width) >= Math.Truncate(spriteImage.textureRect.height))
		{
			ratio = this.mainImageStartWidth / spriteImage.textureRect.width;
			newSize = spriteImage.textureRect.height * ratio;
			float width = spriteImage.textureRect.width * ratio;
			this.notIncludedRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			this.notIncludedRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
			this.mainImageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
			this.mainImageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
		}
		else 
		{
			ratio = this.mainImageStartHeight / spriteImage.textureRect.height;
			newSize = spriteImage.textureRect.width * ratio;
			float height = spriteImage.textureRect.height * ratio;
			this.notIncludedRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize);
			this.notIncludedRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
			this.mainImageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize);
			this.mainImageRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
		}
		
		this.halfMainWidth = this.mainImageRT.rect.width * 0.5f;
		// Each half is taken from its own side.
		this.halfMainHeight = this.mainImageRT.rect.height * 0.5f;

		// Truncated to int, so newSize 401 gives a default square of side 200 centered at
		// (200,200).
		int halfNewSize = (int) (newSize * 0.5f);
		for (int i = 0; i < this.sidesDrags.Count; i++)
		{
			// Every side handle is limited to the shorter side; only the first also gets
			// SetMaxSizeCurrentRectTR.
			this.sidesDrags[i].SetLimitDirection(newSize);
			if (i == 0)
				this.sidesDrags[i].SetMaxSizeCurrentRectTR();
		}

		// The size is set before the centers, so that the clamping in the center handlers uses the
		// new half side.
		SetSizesIncluded(halfNewSize);
		SetCenterX(halfNewSize);
		SetCenterY(halfNewSize);
		SetSideSize(halfNewSize);
	}

	/// <summary>
	/// Keeps the visible square, the drag rect and the drag collider at one size.
	/// </summary>
	private void SetSizesIncluded(int newSize)
	{
		this.includedRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize);
		this.includedRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
		this.includedDragRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newSize);
		this.includedDragRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newSize);
		includeDragObject.ChangeSizeCollider(newSize);
	}
	
	private void SetIncludedPosition(float x, float y)
	{
		supportingVector.x = x;
		supportingVector.y = y;
		includedRT.anchoredPosition = supportingVector;
		includedDragRT.anchoredPosition = supportingVector;
	}

	/// <summary>
	/// Together with PositionYByAnchors, this gives the offset signs (x,y): HorizontalLeft (+,-),
	/// HorizontalRight (+,+), VerticalUp (-,+), VerticalDown (-,-). Any other direction returns the
	/// position unchanged.
	/// </summary>
	private int PositionXByAnchors(DragDirection direction, int halfWidth)
	{
		int x = (int)includedRT.anchoredPosition.x;
		switch (direction)
		{
			case DragDirection.HorizontalLeft : return x + halfWidth;
			case DragDirection.HorizontalRight: return x + halfWidth;
			case DragDirection.VerticalUp: return x - halfWidth;
			case DragDirection.VerticalDown: return x - halfWidth;
			default : return x;
		}
	}

	private int PositionYByAnchors(DragDirection direction, int halfWidth)
	{
		int y = (int)includedRT.anchoredPosition.y;
		switch (direction)
		{
			case DragDirection.HorizontalLeft : return y - halfWidth;
			case DragDirection.HorizontalRight: return y + halfWidth;
			case DragDirection.VerticalUp : return y + halfWidth;
			case DragDirection.VerticalDown : return y - halfWidth;
			default : return y;
		}
	}

	/// <summary>
	/// Runs on end edit and replaces the typed text with the clamped position actually in use. The
	/// write re-enters the value handlers with that same value.
	/// </summary>
	public void UpdateCenterFields()
	{
		this.centerX.text = this.includedRT.anchoredPosition.x.ToString(CultureInfo.InvariantCulture);
		this.centerY.text = this.includedRT.anchoredPosition.y.ToString(CultureInfo.InvariantCulture);
	}

	public void ChangeOffsetCollider(DragDirection direction)
	{
		includeDragObject.OffsetByHalfWidth(direction);
	}


	/// <summary>
	/// Sets the side to the displayed width and both centers to half of it; the Y handler clamps
	/// the center into the height. A side equal to the width makes CurrentCropTextureData return
	/// the whole texture.
	/// </summary>
	public void SelectAll()
	{
		int widthImage = (int)this.mainImageRT.rect.width;
		int halfWithImage = widthImage / 2;

		SetSizesIncluded(widthImage);
		SetCenterX(halfWithImage);
		SetCenterY(halfWithImage);
		SetSideSize(widthImage);
	}

	public void GoToCenterX()
	{
		// The width is truncated before halving, so a 601 width gives 300.
		int centerImage = ((int)mainImageRT.rect.width / 2);
		SetCenterX(centerImage);
	}

	public void GoToCenterY()
	{
		int centerImage = ((int)mainImageRT.rect.height / 2);
		SetCenterY(centerImage);
	}

	public void RightRotate()
	{
		RotateTexture(false);
	}

	public void LeftRotate()
	{
		RotateTexture(true);
	}

	/// <summary>
	/// The rotated texture gets a new shared sprite, and RebuildImagesArea resets the selection to
	/// its default square, so the earlier selection is dropped.
	/// </summary>
	private void RotateTexture(bool clockwise)
	{
		Texture2D originalTexture = image.sprite.texture;
		Texture2D rotatedTexture = originalTexture.RotateTexture(clockwise);
		image.sprite = Sprite.Create(rotatedTexture, new Rect(0, 0, rotatedTexture.width, rotatedTexture.height),new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);
		notIncluded.sprite = image.sprite;
		RebuildImagesArea();
	}

	#region Field and val

	private void AddListenersFieldWidth()
	{
		width.onValueChanged.AddListener(text => { ValueChangedSizeSide(); });
		width.onEndEdit.AddListener(text => { EndEditSideSize(); });
	}

	private void ClearListenersFieldWidth()
	{
		width.onValueChanged.RemoveAllListeners();
		width.onEndEdit.RemoveAllListeners();
	}

	private void AddListenersFieldX()
	{
		centerX.onValueChanged.AddListener(text => { ValueChangedCenterX(); });
		centerX.onEndEdit.AddListener(text => { UpdateCenterFields(); });
	}

	private void ClearListenersFieldX()
	{
		centerX.onValueChanged.RemoveAllListeners();
		centerX.onEndEdit.RemoveAllListeners();
	}

	private void AddListenersFieldY()
	{
		centerY.onValueChanged.AddListener(text => { ValueChangedCenterY(); });
		centerY.onEndEdit.AddListener(text => { UpdateCenterFields(); });
	}

	private void ClearListenersFieldY()
	{
		centerY.onValueChanged.RemoveAllListeners();
		centerY.onEndEdit.RemoveAllListeners();
	}

	/// <summary>
	/// Called in Awake and at the end of each corner drag. Because clearing removes all runtime
	/// listeners, adding again after a clear does not stack duplicates.
	/// </summary>
	private void AddListenersToAllFields()
	{
		AddListenersFieldWidth();
		AddListenersFieldX();
		AddListenersFieldY();
	}

	/// <summary>
	/// RemoveAllListeners drops only listeners added in code; listeners set in the inspector stay.
	/// </summary>
	private void ClearAllListenersInAllFields()
	{
		ClearListenersFieldWidth();
		ClearListenersFieldX();
		ClearListenersFieldY();
	}

	/// <summary>
	/// Text that is not empty or a lone minus is parsed with the invariant culture, and the center
	/// is clamped between half the side and width minus half the side. For example, width 600 with
	/// side 200 allows 100..500, so 550 becomes 500 and 20 becomes 100.
	/// </summary>
	public void ValueChangedCenterX()
	{
		if (string.IsNullOrEmpty(this.centerX.text) || this.centerX.text == MINUS)
			return;

		float centerValue = Convert.ToSingle(this.centerX.text, CultureInfo.InvariantCulture);
		float halfWidthSideSize = this.includedRT.rect.width * 0.5f;
		float limitRight = this.mainImageRT.rect.width - halfWidthSideSize;
		
		SetIncludedPosition(centerValue > limitRight 
								? limitRight : (centerValue > halfWidthSideSize 
									? centerValue : halfWidthSideSize), 
			this.includedRT.anchoredPosition.y);
		// If the drag object reports AbroadArea after the move, it is sent back through
		// GoToStartPosition.
		if (includeDragObject.AbroadArea)
			includeDragObject.GoToStartPosition();
	}
	
	/// <summary>
	/// Mirrors ValueChangedCenterX on the vertical axis, using the displayed height as the upper
	/// limit.
	/// </summary>
	public void ValueChangedCenterY()
	{
		if (string.IsNullOrEmpty(this.centerY.text) || this.centerY.text == MINUS)
			return;

		float centerValue = Convert.ToSingle(this.centerY.text, CultureInfo.InvariantCulture);
		float halfWidthSideSize = this.includedRT.rect.width * 0.5f;
		float limitUp = this.mainImageRT.rect.height - halfWidthSideSize;
		
		SetIncludedPosition(this.includedRT.anchoredPosition.x, 
			centerValue > limitUp 
								? limitUp : (centerValue > halfWidthSideSize 
									? centerValue : halfWidthSideSize));
		if (includeDragObject.AbroadArea)
			includeDragObject.GoToStartPosition();
	}

	/// <summary>
	/// The limit is twice the distance from the center to the nearest edge, with both axes measured
	/// against the larger displayed side. For example, a 600x600 picture with center (200,350)
	/// gives a distance of 600-400 = 200 and a limit of 400. A minus in the X field empties this
	/// field instead.
	/// </summary>
	public void ValueChangedSizeSide()
	{
		if (string.IsNullOrEmpty(this.width.text))
			return;

		if (this.centerX.text == MINUS)
		{
			this.width.text = string.Empty;
			return;
		}
		
		int widthValue = Convert.ToInt32(this.width.text);

		int limitSizeByImage = 0;
		float mainMaxSize = this.mainImageRT.rect.width >= this.mainImageRT.rect.height 
								? this.mainImageRT.rect.width 
								: this.mainImageRT.rect.height;

		double supportElement = this.halfMainWidth >= this.halfMainHeight
									? this.halfMainWidth
									: this.halfMainHeight;

		if (this.includedRT.anchoredPosition.x >= supportElement)
		{
			if (this.includedRT.anchoredPosition.y >= supportElement)
				limitSizeByImage = (int) ((mainMaxSize - (this.includedRT.anchoredPosition.x > this.includedRT.anchoredPosition.y 
																? this.includedRT.anchoredPosition.x : this.includedRT.anchoredPosition.y)) * 2);
			else
			{
				float supYValueCenterY = mainMaxSize - this.includedRT.anchoredPosition.y;
				limitSizeByImage = (int) ((mainMaxSize - (this.includedRT.anchoredPosition.x > supYValueCenterY 
																? this.includedRT.anchoredPosition.x : supYValueCenterY)) * 2);
			}
		}
		else if(this.includedRT.anchoredPosition.y >= supportElement)
		{
			float supXValueCenterX = mainMaxSize - this.includedRT.anchoredPosition.x;
			limitSizeByImage = (int) ((mainMaxSize - (supXValueCenterX > this.includedRT.anchoredPosition.y 
															? supXValueCenterX : this.includedRT.anchoredPosition.y)) * 2);
		}
		else
		{
			float supXValueCenterX = mainMaxSize - this.includedRT.anchoredPosition.x;
			float supYValueCenterY = mainMaxSize - this.includedRT.anchoredPosition.y;
			limitSizeByImage = (int) ((mainMaxSize - (supXValueCenterX > supYValueCenterY 
															? supXValueCenterX : supYValueCenterY)) * 2);
		}

		// The typed width is capped to the limit and then to the larger side. Writing the capped
		// text re-enters this handler, which keeps the same value.
		int cappedSize = widthValue > limitSizeByImage ? limitSizeByImage : widthValue;

		if (cappedSize > mainMaxSize)
		{
			SetSizesIncluded((int)mainMaxSize);

			this.width.text = mainMaxSize.ToString(CultureInfo.InvariantCulture);
			
		}
		else
		{
			SetSizesIncluded(cappedSize);
			this.width.text = cappedSize.ToString();
		}

		if (includeDragObject.AbroadArea)
			includeDragObject.GoToStartPosition();
	}

	/// <summary>
	/// On end edit the side is raised to at least MIN_SIZE_SIDE, so 60 becomes 100 and 150 stays
	/// 150.
	/// </summary>
	public void EndEditSideSize()
	{
		int valueField = Convert.ToInt32(this.width.text);

		int sideSize = MIN_SIZE_SIDE;

		if (valueField > MIN_SIZE_SIDE)
			sideSize = valueField;

		this.width.text = sideSize.ToString(CultureInfo.InvariantCulture);
		SetSizesIncluded(sideSize);
	}

	/// <summary>
	/// When listeners are attached, these writes raise the matching value-changed handlers.
	/// </summary>
	public void SetCenterX(int x) => this.centerX.text = x.ToString(CultureInfo.InvariantCulture);

	public void SetCenterY(int y) => this.centerY.text = y.ToString(CultureInfo.InvariantCulture);
	
	public void SetSideSize(int inputWidth) => this.width.text = inputWidth.ToString(CultureInfo.InvariantCulture);

	#endregion

	#region ButtonsFieldChanges
	/// <summary>
	/// Keeps a hold loop running; OnDropButton clears it, and so does the center loop when it hits
	/// StopDrag.
	/// </summary>
	private bool clampChangeValueButton = false;
	public void OnDropButton() => clampChangeValueButton = false;

	/// <summary>
	/// Steps the side by one every 100 ms while held. After each wait, a StopDrag state shrinks the
	/// side by one, and a width under MIN_SIZE_SIDE grows it by one. Each write also passes through
	/// ValueChangedSizeSide.
	/// </summary>
	private async void ChangeWidthByOne(bool up)
	{
		int sizeSide = Convert.ToInt32(this.width.text);

		Action changeSize = up ? (Action) (() => sizeSide++) : (() => sizeSide--);

		Action setSize = () =>
		{
			this.width.text = sizeSide.ToString(CultureInfo.InvariantCulture);
			SetSizesIncluded(sizeSide);
		};

		clampChangeValueButton = true;
		while (clampChangeValueButton)
		{
			changeSize();
			setSize();
			await UniTask.Delay(MIN_SIZE_SIDE);
			
			if (includeDragObject.StopDrag)
			{
				sizeSide -= 1;
				setSize();
			}

			if (this.includedRT.rect.width < MIN_SIZE_SIDE)
			{
				sizeSide += 1;
				setSize();
			}
		}
	}

	/// <summary>
	/// The step action is an async lambda used as an Action, so it is not awaited. Its 50 ms
	/// StopDrag check runs inside the loop's 100 ms wait, steps back 2 and ends the loop; for
	/// example, moving up from 410 goes back to 408.
	/// </summary>
	private async void ChangeCenterByOne(bool xChanges, bool up)
	{
		float changesValue = 0;
		float notChangesValue = 0;

		Action setIncludedObjToPos = null;
		
		if (xChanges)
		{
			changesValue = Convert.ToSingle(this.centerX.text);
			notChangesValue = this.includedRT.anchoredPosition.y;
			
			await SetValueCenter(value =>
			{
				SetIncludedPosition(value, notChangesValue);
				SetCenterX((int) value);
			});

			setIncludedObjToPos = async () =>
			{
				SetIncludedPosition(changesValue, notChangesValue);
				SetCenterX((int) changesValue);
				await UniTask.Delay(50);
				if (includeDragObject.StopDrag)
				{
					float value = up ? changesValue - 2f : changesValue + 2f;
					SetIncludedPosition(value, notChangesValue);
					SetCenterX((int) value);
					clampChangeValueButton = false;
				}
			};
		}
		else
		{
			changesValue = Convert.ToSingle(this.centerY.text);
			notChangesValue = this.includedRT.anchoredPosition.x;
			
			await SetValueCenter(value =>
			{
				SetIncludedPosition(notChangesValue, value);
				SetCenterY((int) value);
			});

			setIncludedObjToPos = async () =>
			{
				SetIncludedPosition(notChangesValue, changesValue);
				SetCenterY((int) changesValue);
				await UniTask.Delay(50);
				if (includeDragObject.StopDrag)
				{
					float value = up ? changesValue - 2f : changesValue + 2f;
					SetIncludedPosition(notChangesValue, value);
					SetCenterY((int) value);
					clampChangeValueButton = false;
				}
				
			};
		}
		
		Action changeCenter = up ? (Action) (() => changesValue++) : (() => changesValue--);
		
		clampChangeValueButton = true;
		while (clampChangeValueButton)
		{
			changeCenter();
			setIncludedObjToPos();
			await UniTask.Delay(MIN_SIZE_SIDE);
		}
		
		return;

		// If the square is already stopped, it moves 5 in the step direction. If it is still
		// stopped 100 ms later, it moves 10 back, so moving up from 300 goes to 305 and then 295.
		async UniTask SetValueCenter(Action<float> setValue)
		{
			if (includeDragObject.StopDrag)
			{
				changesValue = up ? changesValue + 5 : changesValue - 5;
				setValue(changesValue);
				await UniTask.Delay(MIN_SIZE_SIDE);

				if (includeDragObject.StopDrag)
				{
					changesValue = up ? changesValue - 10 : changesValue + 10;
					setValue(changesValue);
				}
			}
		}
	}

	/// <summary>
	/// Each hold button plays the click sound and starts a loop that runs until OnDropButton.
	/// </summary>
	public void WidthUp()
	{
		AudioManager.ClickSound();
		ChangeWidthByOne(true);
	}

	public void WidthDown()
	{
		AudioManager.ClickSound();
		ChangeWidthByOne(false);
	}

	public void XCenterUp()
	{
		AudioManager.ClickSound();
		ChangeCenterByOne(true, true);
	}

	public void XCenterDown()
	{
		AudioManager.ClickSound();
		ChangeCenterByOne(true, false);
	}

	public void YCenterUp()
	{
		AudioManager.ClickSound();
		ChangeCenterByOne(false, true);
	}

	public void YCenterDown()
	{
		AudioManager.ClickSound();
		ChangeCenterByOne(false, false);
	}

	#endregion
	
	/// <summary>
	/// Any value outside the three cases returns null.
	/// </summary>
	public Texture2D CursorTexture(CursorInCropType type)
	{
		switch (type)
		{
			case CursorInCropType.Move:
				return moveTextureCursor;
			case CursorInCropType.ChangeX:
				return changeXCursor;
			case CursorInCropType.ChangeY:
				return changeYCursor;
			default:
				return null;
		}
	}
}
