/*
 * Base card view that requests the fact card's image from the picture repository and assigns the
 * sprite it returns to an SVGImage.
 */
using Unity.VectorGraphics;
using UnityEngine;

public class BaseCardGUI : DataBinded
{
    [SerializeField] protected SVGImage fact;

    public FactCard _factCard { get; protected set; }

    public virtual void SetImage()
    {
        PictureRepository.Instance.TryGetAndPut(
            _factCard.image,
            PictureRepository.GetFactPicturePath(_factCard.image),
            cachedPic =>
            {
                // The callback receives a cached picture, and its sprite replaces the image's
                // current one.
                SetFactSprite(cachedPic.sprite);
            },
            fact);
    }

    protected void SetFactSprite(Sprite sprite)
    {
        fact.sprite = sprite;
    }
}
