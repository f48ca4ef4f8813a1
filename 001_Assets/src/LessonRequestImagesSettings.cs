using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Newtonsoft.Json.Linq;

public class LessonRequestImagesSettings : OnlyHddSavable
{
    /// <summary>
    /// Appended to each key so several settings instances can store separate flags in the same
    /// saved data.
    /// </summary>
    [SerializeField] string typeRequestExtension;

    [SerializeField] Toggle showMyImages;
    [SerializeField] Toggle showProgramImages;
    [SerializeField] Toggle showMyVideos;
    
    const string MY_IMAGES = "myImages";
    const string PROGRAM_IMAGES = "programImages";
    const string MY_VIDEOS = "myVideos";
    string myImages;
    string programImages;
    string myVideos;
    Hashtable ActivationImages = new Hashtable();
    Action afterChangeActivation;

    /// <summary>
    /// The three flags are saved as one JSON object whose keys include the extension.
    /// </summary>
    public override string SavableObject => MiniJSON.JsonEncode(ActivationImages);

    bool ShowImages(string typeImages)
    {
        // Throws if the key is absent, so the flags must be filled by ParseSavableObject before
        // any getter is read.
        return (bool)ActivationImages[typeImages];
    }

    public bool ShowMyImages
    {
        get
        {
            return ShowImages(myImages);
        }
    }

    public bool ShowProgramImages
    {
        get
        {
            return ShowImages(programImages);
        }
    }

    public bool ShowMyVideos
    {
        get
        {
            return ShowImages(myVideos);
        }
    }

    /// <summary>
    /// Keys must exist before base.Start, which may trigger parsing that uses them.
    /// </summary>
    protected override void Start()
    {
        CreateKeysNames();
        base.Start();
    }

    void CreateKeysNames()
    {
        myImages = MY_IMAGES + typeRequestExtension;
        programImages = PROGRAM_IMAGES + typeRequestExtension;
        myVideos = MY_VIDEOS + typeRequestExtension;
    }
    
    public override void ParseSavableObject()
    {
        try
        {
            var objects = SettingsController.Instance.OnlyHddObjectsAfterParse;

            // Picks the first saved string that mentions all three keys; if none does, First
            // throws and the catch enables everything.
            var str = objects.First(st => st.Contains(myImages) && st.Contains(programImages) && st.Contains(myVideos));

            var myImagesValue = JObject.Parse(str)[myImages];
            var programVideosValue = JObject.Parse(str)[programImages];
            var myVideosValue = JObject.Parse(str)[myVideos];

            // A missing key gives null, and a null flag defaults to shown.
            ActivationImages[myImages] = (bool?)myImagesValue ?? true;
            ActivationImages[programImages] = (bool?)programVideosValue ?? true;
            ActivationImages[myVideos] = (bool?)myVideosValue ?? true;
        }
        catch (Exception)
        {
            // Any parse failure resets all three sources to shown.
            ActivationImages = new Hashtable() {
                {myImages, true },
                {programImages, true },
                {myVideos, true }
            };
        }
        SetTogglesState();
    }

    void ChangeForcedActivation(string imagesType)
    {
        // Every toggle is persisted at once, then the subscriber is notified.
        ActivationImages[imagesType] = !(bool)ActivationImages[imagesType];
        SettingsController.Instance.Save();
        afterChangeActivation?.Invoke();
    }

    public void ChangeMyImagesActivation(bool withToggleUpdate = false)
    {
        ChangeForcedActivation(myImages);
        if (withToggleUpdate)
        {
            showMyImages.isOn = ShowImages(myImages);
        }
    }

    public void ChangeProgramImagesActivation()
    {
        ChangeForcedActivation(programImages);
    }

    public void ChangeMyVideosActivation(bool withToggleUpdate = false)
    {
        ChangeForcedActivation(myVideos);
        if (withToggleUpdate)
        {
            showMyVideos.isOn = ShowImages(myVideos);
        }
    }

    public void SetAfterChangeAction(Action action)
    {
        afterChangeActivation = action;
    }

    void SetTogglesState()
    {
        showMyImages.isOn   = ShowImages(myImages);
        showProgramImages.isOn = ShowImages(programImages);
        showMyVideos.isOn   = ShowImages(myVideos);
    }
}
