/*
 * Shows and edits one object's favourite flag and supplies its hashtag, both looked up in
 * CustomMarkup by the objId set through SetData.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomMarkupGUI : MonoBehaviour
{
    [SerializeField] protected Toggle favourites;

    protected string objId;

    public void SetData(string objId)
    {
        this.objId = objId;
        
        SetMarkupObjects();
    }

    protected virtual void SetMarkupObjects()
    {
        var (isExists, markupData) = CustomMarkup.Instance.TryGetData(objId);
        // Off when no markup exists for the id.
        favourites.isOn = isExists && markupData.GetFavourites();
    }

    public (bool, string) GetHashTag()
    {
        var (isExists, markupData) = CustomMarkup.Instance.TryGetData(objId);
        // Tags are cut to 16 characters with an ellipsis; with no markup the result is (false,
        // "").
        return (isExists, isExists ? markupData.GetTag().CutOffFromEndAndReplaceEllipsis(16) : "");
    }
    
    public void SetFavourites()
    {
        AudioManager.ClickSound();

        CustomMarkup.Instance.SetFavourites(objId, favourites.isOn);
    }
}
