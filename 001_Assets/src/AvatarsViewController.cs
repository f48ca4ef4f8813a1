/*
 * Lets the player step through a serialized list of avatar objects, wrapping around at both ends,
 * and saves the choice to the game data. The current choice is whichever avatar GameObject is
 * active. Awake builds a lookup from each avatar key to its data and then activates the first
 * entry. Next, Previous and Save each find the active entry by scanning the list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class AvatarsViewController : MonoBehaviour
{
    [SerializeField]
    private List<AvatarData> avatarDataList;

    public readonly Dictionary<Avatar, AvatarData> availableAvatars = new Dictionary<Avatar, AvatarData>();
    private void Awake()
    {
        InitAvatarsDictionary();
        ShowFirstAvatar();
    }

    private void InitAvatarsDictionary()
    {
        foreach (var avatar in avatarDataList)
        {
            // Dictionary.Add throws if two list entries carry the same avatar value.
            availableAvatars.Add(avatar.avatar, avatar);
        }
    }
    
    private void ShowFirstAvatar()
    {
        avatarDataList.First().gameObject.SetActive(true);
    }
    
    public void NextAvatar()
    {
        AudioManager.ClickSound();
        var activeIndex = avatarDataList.FindIndex(avatar => avatar.gameObject.activeSelf);
        // Moves forward and wraps to the start. With 3 avatars and index 2 active, 3 is greater
        // than 2, so the next index is 0.
        var newActiveIndex = activeIndex + 1 <= avatarDataList.Count - 1 ? activeIndex + 1 : 0;
        avatarDataList[activeIndex].gameObject.SetActive(false);
        avatarDataList[newActiveIndex].gameObject.SetActive(true);
    }

    public void PreviousAvatar()
    {
        AudioManager.ClickSound();
        var activeIndex = avatarDataList.FindIndex(avatar => avatar.gameObject.activeSelf);
        // Moves back and wraps to the end. With 3 avatars and index 0 active, the new index is 2.
        var newActiveIndex = activeIndex - 1 >= 0 ? activeIndex - 1 : avatarDataList.Count - 1;
        avatarDataList[activeIndex].gameObject.SetActive(false);
        avatarDataList[newActiveIndex].gameObject.SetActive(true);
    }
    
    public void SaveAvatar()
    {
        AudioManager.ClickSound();
        // The avatar that is active when Save is pressed is written to the game data before
        // CardsMainControl.SetAvatar is called.
        SaveController.Instance.GameDataContainer.SetAvatar(avatarDataList.Find(avatar=>avatar.gameObject.activeSelf).avatar);
        CardsMainControl.instance.SetAvatar();
    }
}
