/*
 * Keeps six show-or-hide flags for lesson file sources (own images, program images, own videos,
 * folders, robot speeches, microphone speeches) in one Hashtable that is saved to disk as a JSON
 * object. Each key is a base name plus typeRequestExtension, so several instances can keep
 * separate flags in the same settings file. ParseSavableObject fills the table from the settings
 * file and then sets the toggles from it. Each Change method flips one flag, saves all settings
 * through SettingsController and tells the registered callback whether image or speech sources
 * changed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Newtonsoft.Json.Linq;

public class LessonRequestCustomFilesSettings : OnlyHddSavable
{
    public enum SettingsType
    {
        Images,
        Speeches
    }

    /// <summary>
    /// Suffix added to every key, e.g. "_lesson" turns "myImages" into "myImages_lesson".
    /// </summary>
    [SerializeField] string typeRequestExtension;

    [SerializeField] Toggle showMyImages;
    [SerializeField] Toggle showProgramImages;
    [SerializeField] Toggle showMyVideos;
    [SerializeField] Toggle showFolders;
    [SerializeField] Toggle showRoboSpeeches;
    [SerializeField] Toggle showMicroSpeeches;
    
    const string MY_IMAGES = "myImages";
    const string PROGRAM_IMAGES = "programImages";
    const string MY_VIDEOS = "myVideos";
    const string FOLDERS = "folders";
    const string ROBO_SPEECHES = "roboSpeeches";
    const string MICRO_SPEECHES = "microSpeeches";
    string myImages;
    string programImages;
    string myVideos;
    string folders;
    string roboSpeeches;
    string microSpeeches;
    /// <summary>
    /// Maps each suffixed key to a boxed bool; it is empty until ParseSavableObject runs.
    /// </summary>
    Hashtable ActivationImages = new Hashtable();
    Action<SettingsType> afterChangeActivation;

    /// <summary>
    /// The flags are saved as one JSON object whose keys include the extension.
    /// </summary>
    public override string SavableObject => MiniJSON.JsonEncode(ActivationImages);

    /// <summary>
    /// The unboxing cast needs the key to be present, so the Show properties can be read only after
    /// ParseSavableObject has filled the table.
    /// </summary>
    bool ShowImages(string typeImages)
    {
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

    public bool ShowFolders
    {
        get
        {
            return ShowImages(folders);
        }
    }

    public bool ShowRoboSpeeches
    {
        get
        {
            return ShowImages(roboSpeeches);
        }
    }

    public bool ShowMicroSpeeches
    {
        get
        {
            return ShowImages(microSpeeches);
        }
    }

    protected override void Start()
    {
        // The suffixed key names are built before base.Start, so they exist before the table is
        // parsed or saved.
        CreateKeysNames();
        base.Start();
    }

    void CreateKeysNames()
    {
        myImages = MY_IMAGES + typeRequestExtension;
        programImages = PROGRAM_IMAGES + typeRequestExtension;
        myVideos = MY_VIDEOS + typeRequestExtension;
        folders = FOLDERS + typeRequestExtension;
        roboSpeeches = ROBO_SPEECHES + typeRequestExtension;
        microSpeeches = MICRO_SPEECHES + typeRequestExtension;
    }
    
    public override void ParseSavableObject()
    {
        try
        {
            var objects = SettingsController.Instance.OnlyHddObjectsAfterParse;

            // The stored object is found by substring match on three of its keys; if nothing
            // matches, First throws and the catch below sets every flag to true.
            var settingsJson = objects.First(st => st.Contains(myImages) && st.Contains(programImages) && st.Contains(myVideos));

            var myImagesValue = JObject.Parse(settingsJson)[myImages];
            var programVideosValue = JObject.Parse(settingsJson)[programImages];
            var myVideosValue = JObject.Parse(settingsJson)[myVideos];
            var foldersValue = JObject.Parse(settingsJson)[folders];
            var roboSpeechesValue = JObject.Parse(settingsJson)[roboSpeeches];
            var microSpeechesValue = JObject.Parse(settingsJson)[microSpeeches];

            // A missing key gives a null token, which casts to a null bool? and so defaults to
            // true; only a stored false hides a source.
            ActivationImages[myImages] = (bool?)myImagesValue ?? true;
            ActivationImages[programImages] = (bool?)programVideosValue ?? true;
            ActivationImages[myVideos] = (bool?)myVideosValue ?? true;
            ActivationImages[folders] = (bool?)foldersValue ?? true;
            ActivationImages[roboSpeeches] = (bool?)roboSpeechesValue ?? true;
            ActivationImages[microSpeeches] = (bool?)microSpeechesValue ?? true;
        }
        catch (Exception)
        {
            // Any parse failure resets all sources to shown.
            ActivationImages = new Hashtable() {
                {myImages, true },
                {programImages, true },
                {myVideos, true },
                {folders, true },
                {roboSpeeches, true },
                {microSpeeches, true }
            };
        }
        // Runs after both the success path and the fallback, so the toggles always match the
        // table.
        SetTogglesState();
    }

    void ChangeForcedActivation(string imagesType, SettingsType settingsType)
    {
        // Flips the stored value, e.g. true becomes false; the toggle's state is not read here.
        ActivationImages[imagesType] = !(bool)ActivationImages[imagesType];
        // Saves the whole settings file, not just this object.
        SettingsController.Instance.Save();
        // Runs after the save, so the callback sees the flag already stored.
        afterChangeActivation?.Invoke(settingsType);
    }

    public void ChangeMyImagesActivation(bool withToggleUpdate = false)
    {
        ChangeForcedActivation(myImages, SettingsType.Images);
        // Used when the change does not come from the toggle itself, so the toggle is updated to
        // show the new value.
        if (withToggleUpdate)
        {
            showMyImages.isOn = ShowImages(myImages);
        }
    }

    public void ChangeProgramImagesActivation()
    {
        ChangeForcedActivation(programImages, SettingsType.Images);
    }

    public void ChangeMyVideosActivation(bool withToggleUpdate = false)
    {
        ChangeForcedActivation(myVideos, SettingsType.Images);
        if (withToggleUpdate)
        {
            showMyVideos.isOn = ShowImages(myVideos);
        }
    }

    public void ChangeFoldersActivation()
    {
        ChangeForcedActivation(folders, SettingsType.Images);
    }

    public void ChangeRoboSpeechesActivation()
    {
        ChangeForcedActivation(roboSpeeches, SettingsType.Speeches);
    }

    public void ChangeMicroSpeechesActivation()
    {
        ChangeForcedActivation(microSpeeches, SettingsType.Speeches);
    }

    public void SetAfterChangeAction(Action<SettingsType> action)
    {
        // Replaces any earlier callback; only one listener is kept.
        afterChangeActivation = action;
    }

    void SetTogglesState()
    {
        showMyImages.isOn   = ShowImages(myImages);
        showProgramImages.isOn = ShowImages(programImages);
        showMyVideos.isOn   = ShowImages(myVideos);
        showFolders.isOn = ShowImages(folders);
        showRoboSpeeches.isOn = ShowImages(roboSpeeches);
        showMicroSpeeches.isOn = ShowImages(microSpeeches);
    }
}
