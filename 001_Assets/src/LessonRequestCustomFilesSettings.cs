using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Which own files the element editor lists: own pictures, program pictures, own videos, folders,
/// synthesised and recorded speeches. Each switch is kept in the local settings under its key plus
/// the editor's extension; a missing or broken entry shows everything.
/// </summary>
public class LessonRequestCustomFilesSettings : OnlyHddSavable
{
    public enum SettingsType
    {
        Images,
        Speeches
    }

    [SerializeField] private string typeRequestExtension;

    [SerializeField] private Toggle showMyImages;
    [SerializeField] private Toggle showProgramImages;
    [SerializeField] private Toggle showMyVideos;
    [SerializeField] private Toggle showFolders;
    [SerializeField] private Toggle showRoboSpeeches;
    [SerializeField] private Toggle showMicroSpeeches;

    private const string MY_IMAGES = "myImages";
    private const string PROGRAM_IMAGES = "programImages";
    private const string MY_VIDEOS = "myVideos";
    private const string FOLDERS = "folders";
    private const string ROBO_SPEECHES = "roboSpeeches";
    private const string MICRO_SPEECHES = "microSpeeches";

    private static readonly string[] Keys = { MY_IMAGES, PROGRAM_IMAGES, MY_VIDEOS, FOLDERS, ROBO_SPEECHES, MICRO_SPEECHES };

    private Hashtable activation = new Hashtable();
    private Action<SettingsType> afterChangeActivation;

    public override string SavableObject => MiniJSON.JsonEncode(activation);

    private string Key(string name) => name + typeRequestExtension;

    private bool Show(string name) => activation[Key(name)] as bool? ?? true;

    public bool ShowMyImages => Show(MY_IMAGES);
    public bool ShowProgramImages => Show(PROGRAM_IMAGES);
    public bool ShowMyVideos => Show(MY_VIDEOS);
    public bool ShowFolders => Show(FOLDERS);
    public bool ShowRoboSpeeches => Show(ROBO_SPEECHES);
    public bool ShowMicroSpeeches => Show(MICRO_SPEECHES);

    public override void ParseSavableObject()
    {
        activation = new Hashtable();
        try
        {
            // The first saved string naming every key of this editor is its entry.
            var saved = SettingsController.Instance.OnlyHddObjectsAfterParse
                .First(str => Keys.All(name => str.Contains(Key(name))));
            var values = JObject.Parse(saved);
            foreach (var name in Keys)
                activation[Key(name)] = (bool?)values[Key(name)] ?? true;
        }
        catch (Exception)
        {
            foreach (var name in Keys)
                activation[Key(name)] = true;
        }
        SetTogglesState();
    }

    public void SetAfterChangeAction(Action<SettingsType> action)
    {
        afterChangeActivation = action;
    }

    public void ChangeMyImagesActivation(bool withToggleUpdate = false) => Change(MY_IMAGES, SettingsType.Images, withToggleUpdate ? showMyImages : null);
    public void ChangeProgramImagesActivation() => Change(PROGRAM_IMAGES, SettingsType.Images, null);
    public void ChangeMyVideosActivation(bool withToggleUpdate = false) => Change(MY_VIDEOS, SettingsType.Images, withToggleUpdate ? showMyVideos : null);
    public void ChangeFoldersActivation() => Change(FOLDERS, SettingsType.Images, null);
    public void ChangeRoboSpeechesActivation() => Change(ROBO_SPEECHES, SettingsType.Speeches, null);
    public void ChangeMicroSpeechesActivation() => Change(MICRO_SPEECHES, SettingsType.Speeches, null);

    /// <summary>
    /// Flips the switch, saves the settings, shows it on the toggle when one is given (without
    /// firing the toggle again) and tells the editor which list to rebuild.
    /// </summary>
    private void Change(string name, SettingsType type, Toggle toggle)
    {
        activation[Key(name)] = !Show(name);
        SettingsController.Instance.Save();
        if (toggle != null)
            toggle.SetIsOnWithoutNotify(Show(name));
        afterChangeActivation?.Invoke(type);
    }

    private void SetTogglesState()
    {
        SetToggle(showMyImages, MY_IMAGES);
        SetToggle(showProgramImages, PROGRAM_IMAGES);
        SetToggle(showMyVideos, MY_VIDEOS);
        SetToggle(showFolders, FOLDERS);
        SetToggle(showRoboSpeeches, ROBO_SPEECHES);
        SetToggle(showMicroSpeeches, MICRO_SPEECHES);
    }

    private void SetToggle(Toggle toggle, string name)
    {
        if (toggle != null)
            toggle.SetIsOnWithoutNotify(Show(name));
    }
}
