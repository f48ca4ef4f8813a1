using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Images that exist once per language: each is loaded from Resources as path + "/" + language,
/// falling back to the English one.
/// </summary>
public class ImageFromLanguageController : MonoBehaviour
{
    [Serializable]
    private class LanguageImage
    {
        public Image image;
        public string path;
    }

    public static ImageFromLanguageController Instance { get; private set; }

    [SerializeField] private LanguageImage[] images = new LanguageImage[0];

    private void Awake()
    {
        if (Instance == null || PreloaderContent.outOfAccount)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void AllImagesUpdate(Language language)
    {
        foreach (var languageImage in images)
        {
            var sprite = Resources.Load<Sprite>(languageImage.path + "/" + language);
            languageImage.image.sprite = sprite != null ? sprite : Resources.Load<Sprite>(languageImage.path + "/" + Language.English);
        }
    }
}
