using UnityEngine;
using UnityEngine.UI;
using Unity.VectorGraphics;
using Scripts.CL.UI;

/// <summary>
/// Represents the GUI for an S3 image, which can be clicked to perform an action.
/// </summary>
public class S3ImageGUI : ClickableDataHolderGUI<S3ImageGUIData>
{
    /// <summary>
    /// The <see cref="SVGImage"/> component used to display the image.
    /// </summary>
    [SerializeField] private SVGImage image;
    /// <summary>
    /// The <see cref="DeckImage"/> component used to display the image theme.
    /// </summary>
    [SerializeField] private DeckImage theme;
    /// <summary>
    /// The <see cref="Image"/> component for the image background.
    /// </summary>
    [SerializeField] private Image imageBackground;

    /// <summary>
    /// Tool tip for deck theme item
    /// </summary>
    [SerializeField] protected DeckToolTipHolder themeToolTip;
    /// <summary>
    /// Tool tip for deck image
    /// </summary>
    [SerializeField] protected DelegateToolTipHolder imageToolTip;

    /// <summary>
    /// This method sets the data for the image GUI and shows the model.
    /// </summary>
    public override void SetData(S3ImageGUIData newData)
    {
        base.SetData(newData);
        if (newData != null)
        {
            Init();
            ShowModel(true);
        }
        else
        {
            SetSprite(null);
            ShowModel(false);
        }
    }

    private void Init()
    {
        // The background shows only for plain images, not for themes.
        imageBackground.enabled = !data.IsTheme;

        if (!data.IsTheme)
        {
            // The theme image is cleared so a reused view does not show an old theme.
            theme.SetImage(null);

            imageToolTip.LinkToolTip(() => data.ImageToolTipText);

            PictureRepository.Instance.TryGetAndPut(data.ImageID, PictureRepository.GetFactPicturePath(data.ImageID), (cachedPic) =>
            {
                // A missing picture hides the model, but a null sprite is still set.
                if (cachedPic.sprite == null) ShowModel(false);
                SetSprite(cachedPic.sprite);
            }, image);
        }
        else
        {
            themeToolTip.SetDeckNameToToolTip(data.ImageID);
            
            SetSprite(null);
            theme.SetImage(data.ImageID, (sprite, spriteId) => 
            {
                // A failed theme load falls back to the "soundAccent" image.
                if (sprite == null) theme.SetImage("soundAccent");
            });
        }
    }

    /// <summary>
    /// This method simply sets the sprite for the image to a non theme image data
    /// </summary>
    private void SetSprite(Sprite sprite)
    {
        image.sprite = sprite;
    }

    /// <summary>
    /// Invokes the <see cref="S3ImageGUIData.OnClick"/> event of the <see cref="S3ImageGUIData"/> model.
    /// </summary>
    public override void OnClick()
    {
        data.OnClick();
    }
}
