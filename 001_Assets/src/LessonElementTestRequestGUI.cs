/*
 * Shows a test request lesson element as a grid of pictures with a tooltip naming the request, and
 * opens TestRequestManager's editor on click. SetData clears the old sprites and stores the
 * wrapped data. If the data is present, it then hides all images, starts loading each picture,
 * sets the tooltip and scales the grid. Pictures arrive asynchronously, so each callback checks
 * that the element still shows the same request before it sets a sprite.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Unity.VectorGraphics;
using UniRx.Async;
using Debug = UnityEngine.Debug;


public class LessonElementTestRequestGUI : DataBinded
{
    [SerializeField] protected List<SVGImage> images;

    [SerializeField] protected GridLayoutGroup imagesGrid;

    /// <summary>
    /// 0 for a single image; otherwise the image count halved and rounded up. For example, 3 or 4
    /// images give 2 and 5 images give 3.
    /// </summary>
    protected int gridScaleCoeff => (ElementWithPosition.ElementData.images.Count == 1 ? 0 : (ElementWithPosition.ElementData.images.Count % 2) + (ElementWithPosition.ElementData.images.Count / 2));

    [SerializeField] private CardToolTipHolder toolTipMarker;

    public TestRequestGUIData ElementWithPosition { get; protected set; }

    protected const string TEST_REQUEST_FROM = "interface_label_578";

    public override void SetData(object data)
    {
        ElementWithPosition = data as TestRequestGUIData;
        NullifyAllImages();
        base.SetData(data);
        if (ElementWithPosition == null)
        {
            return;
        }

        DisableAllImages();
        SetImages();

        SetMarkerTooltip();

        CardsAppSchoolTestGUI.SetScaleGrid(imagesGrid, gridScaleCoeff);
    }

    protected void DisableAllImages()
    {
        foreach (var image in images)
        {
            image.gameObject.SetActive(false);
        }
    }

    public virtual void SetImages()
    {
        for (int i = 0; i < ElementWithPosition.ElementData.images.Count; i++)
        {
            // order and request are copied on each pass so every async callback uses its own index
            // and the request it was started for.
            var order = i;
            var request = ElementWithPosition;
            PictureRepository.Instance.TryGetAndPut(ElementWithPosition.ElementData.images[i],
                                                    PictureRepository.GetFactPicturePath(ElementWithPosition.ElementData.images[i]),
                                                    async (cachedPicture) =>
            {
                // A cached sprite is used directly. Otherwise the custom picture is tried first,
                // then the lesson picture.
                if(cachedPicture.sprite != null)
                {
                    SetImageAndActive(cachedPicture.sprite);
                }
                else
                {
                    var sprite = (await PictureRepository.Instance.GetCustomPicture(request.ElementData.images[order], images[order])).sprite;
                    if (sprite == null)
                    {
                        sprite = (await PictureRepository.Instance.GetLessonPicture(request.ElementData.images[order], images[order])).sprite;
                    } 
                    SetImageAndActive(sprite);
                }
                void SetImageAndActive(Sprite sprite)
                {
                    // The result is dropped when SetData has since replaced ElementWithPosition,
                    // so a late load cannot overwrite newer content.
                    if (request != ElementWithPosition)
                    {
                        return;
                    }
                    images[order].sprite = sprite;
                    images[order].gameObject.SetActive(true);
                }
            }, images[i]);
        }
    }

    protected void NullifyAllImages()
    {
        images.ForEach(image =>
        {
            image.sprite = null;
        });
    }

    protected void SetMarkerTooltip()
    {
        if (toolTipMarker != null)
        {
            var label = ElementWithPosition.ElementData.label;
            // The label is passed by ref, so the text shown is whatever
            // CheckMicroAndFilterRequestId leaves in it.
            LessonElementRequestManager<SerializablePicturesData<TestRequestData>>.CheckMicroAndFilterRequestId(ref label);
            // Labels of up to 11 characters are shown whole. Longer ones are cut with SubArray(0,
            // 8) and end with "...".
            var title = label.Length <= 11 ? label : new string(label.ToCharArray().SubArray(0, 8)) + "...";
            toolTipMarker.SetCardNameToToolTip(LanguageControl.languagecontrol.GetbyIndex(TEST_REQUEST_FROM) + " «" + title + "»");
        }
    }

    public override void OnClick()
    {
        // The editor gets the sprites currently on the slots in slot order, including null for
        // slots that have no picture.
        TestRequestManager.Instance.SetupAndShowEditorWindow(images.Select(image => image.sprite).ToList(), ElementWithPosition.ElementData, ElementWithPosition.LessonPosition);
    }

    public class TestRequestGUIData
    {
        private SerializablePicturesData<TestRequestData> elementData;

        private int lessonPosition;

        public SerializablePicturesData<TestRequestData> ElementData => elementData;

        public int LessonPosition => lessonPosition;

        public TestRequestGUIData(SerializablePicturesData<TestRequestData> data, int position)
        {
            // Stores a new SerializablePicturesData built from data, not data itself.
            elementData = new SerializablePicturesData<TestRequestData>(data);
            lessonPosition = position;
        }
    }
}
