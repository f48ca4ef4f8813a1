/*
 * Fills a lesson preview panel with the localized name and description, the first target's image,
 * and one icon for each available command and operator. Icons from an earlier lesson are destroyed
 * first, so repeated SetLessonData calls do not stack them.
 */
using UnityEngine;
using UnityEngine.UI;

public class LessonViewGUI : MonoBehaviour
{
    [SerializeField]
    private BuildableCaptionTranslate Label = null;
    [SerializeField]
    private BuildableCaptionTranslate Description = null;
    [SerializeField]
    private Image targetImage;
    [SerializeField]
    private GameObject CommandsImagesLine = null;
    [SerializeField]
    private GameObject OperatorsImagesLine = null;
    [SerializeField]
    private GameObject ItemImagePrefab = null;

    private const string SPRITE_PATH = "image/robot/";

    private readonly System.Collections.Generic.List<GameObject> spawnedItems = new System.Collections.Generic.List<GameObject>();

    public void SetLessonData(WindowSelectLessonControl.LessonData lessonData)
    {
        // Both delegates ignore their argument and look up the translation by the lesson's key
        // each time they are called.
        Label.SetUpdateTextMethod(delegate (string s) { return LanguageControl.languagecontrol.GetbyIndex(lessonData.Name); });
        Description.SetUpdateTextMethod(delegate (string s) { return LanguageControl.languagecontrol.GetbyIndex(lessonData.Description); });

        // When there is no usable first target, the previous sprite stays in place.
        if (lessonData.Targets != null && lessonData.Targets.Count > 0 && !string.IsNullOrEmpty(lessonData.Targets[0]))
            targetImage.sprite = GetSprite(lessonData.Targets[0]);

        foreach (var oldItem in spawnedItems)
            Destroy(oldItem);
        spawnedItems.Clear();

        AddAvalibleItems(lessonData.AvalibleCommands, CommandsImagesLine);
        AddAvalibleItems(lessonData.AvalibleOperators, OperatorsImagesLine);
    }

    private void AddAvalibleItems(System.Collections.Generic.List<string> avalibleItems, GameObject line)
    {
        // Lines keep their current active state when there are no items, so an empty list shows no
        // header row.
        if (avalibleItems != null && avalibleItems.Count > 0)
        {
            line.SetActive(true);

            foreach (var imageId in avalibleItems)
            {
                var item = GameObject.Instantiate(ItemImagePrefab);
                // Tracked so that the next SetLessonData can destroy it.
                spawnedItems.Add(item);
                item.GetComponent<Image>().sprite = GetSprite(imageId);
                // Passing false keeps the local layout values instead of preserving the world
                // position.
                item.transform.SetParent(line.transform, false);
            }
        }
    }

    private Sprite GetSprite(string name)
    {
        // For name "abc" this loads "image/robot/abc"; a missing resource yields null.
        return Resources.Load<Sprite>(SPRITE_PATH + name);
    }
}
