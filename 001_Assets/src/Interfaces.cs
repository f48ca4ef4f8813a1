using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public interface IAnimated
{
    void Play(string animName);
    void Stop();
}

public interface IBreakable
{
    void Break();
}

public interface IBrowseLessonElement
{
    GameObject BrowsingLessonElements { get; }
    Button NextElement { get; }
    Button PrevElement { get; }
    int ElementPositionInLesson { get; }
    bool HideCurrentElement(bool goToNext = true);
    void NextLessonOnClick();
    void PrevLessonOnClick();
}

public interface ICacheObject<T>
{
    string Id { get; }
    List<T> UsingObjects { get; }
    bool IsUsedNow { get; }
    void AddUsingObject(T usingObject);
}

public interface IComparerGameData
{
    void CompareSaves(GameDataContainer oldDataContainer, GameDataContainer dataContainer);
}

public interface IConfigurable
{
    void Configure(string config);
    void Reset();
}

public interface IContentLoader
{
    Dictionary<UpdateResourceKey, MongoDbData> WaitingForUpdate { get; }
    void FillWaitingForUpdate();
}

public interface ICreateInstanceDelegate<T> where T : class
{
    [JsonIgnore]
    Func<T, T> CreateInstance { get; }
}

public interface IDownloadable
{
    string Url { get; }
    void DownLoad();
    void ResetVersion();
}

public interface IDownloadedSprite
{
    void SetSpriteAfterLoad(Sprite sprite);
}

public interface IElementsLibraryPicturesManager
{
    void Show();
    void Hide();
    IElementsLibraryPicturesManager Interface { get; }
    FolderSnapshot GetFolderSnapshot();
    void SetFolderLogo(string fileName);
    void ShowFolderDeleteWaringWindow(FolderEntity folder);
    void ShowFileDeleteWaringWindow(string id, string folderID, UnityAction deletePicture);
}

public interface IExtractFirstFrame
{
    bool ProcessExtractFirstFrame { get; }
    UniTask WaitUnBlockedPlayer();
}

public interface IFactPleer
{
    void PlayFact(Fact fact);
    void StopFact();
}

public interface IFileWithAdditionalAsyncInit
{
    void AdditionalAsyncInit();
}

/// <summary>
/// Returns a success flag with the time; the time is meaningful only when the flag is true.
/// </summary>
public interface IGetTime
{
    (bool getSuccess, DateTime dateTime) GetTime();
}

public interface IGraphUILinker
{
    void ShowCurrentMeasurementOnTable();
    void OnChosenSensorColorChose(Color color);
    void StartMeasurement();
    void RestartMeasurement();
    void StopMeasurement();
    void StopMeasurementAndClearAllGraphs();
    void SwitchChosenGraph();
    void UpdateFullscreenModeState();
    void SwitchOscilloscopeSettings();
    void IgnoreCurrentSensorValues();
    void StopIgnoringCurrentSensorValues();
    void PauseMeasurement();
    void ContinueMeasurement();
    void SwitchSlopeType();
}

public interface IHiddenElement
{
    void Hide();
    void Show();
}

public interface IHidderElementAfterSpeech
{
    void Hide(bool fullListen);
}

public interface IHideWindow
{
    Action HideActiveWindow { get; }
}

public interface ILessonPlayer
{
    bool CompleteLesson { get; }
    void StartLesson(CardsAppLessonData cardsAppLessonData, List<LessonPlayerController.PassedElementData> progress);
    void FinishLessonElement(LessonPlayerController.CompleteElementData complete);
    void StopLesson();
    void Report();
}

public interface ILevelSource
{
    LevelData CurrentLevel { get; }
    LevelData NextLevel { get; }
    void CompleteCurrentLevel();
    string Scene { get; }
    bool IsCurrentLevelLast { get; }
}

public interface IMainControl
{
    void VolumeOn();
    void VolumeOff();
    void MusicOn();
    void MusicOff();
    void SubtitlesOn();
    void SubtitlesOff();
}

public interface IManagerDownloadRepositories
{
    void AddUploadedContentRepository(IUploadedContentRepository managedContent);
}

public interface IMasterSettingsLocationBehaviour
{
    void OnSettingsSaved();
}

public interface IMeasureAnimation
{
    void Init();
    void Play(double sensorValue, BoyAnimations boyAnimations);
}

public interface IMission
{
    void PauseGame();
    void UnPauseGame();
    void Home();
    void SettingsCloseWithSave();
    void SettingsCloseWithoutSave();
    void SettingsShow();
    void HelpShow();
    void HelpClose();
    void Restart();
    void RunNextTask();
    void RunPrevTask();
    void SpeedUp();
    void FreeModeOn();
    void FreeModeOff();
}

public interface IMovable
{
    void AfterMove();
}

public interface IParallelSensorState : ISensorsState
{
    void SwitchHardwarePort(string nativeSensorID, SensorType sensorType);
}

public interface IPausable
{
    bool IsExecuting { get; }
    bool IsPaused { get; }
    void Pause();
    void Resume();
}

public interface IPrefabHolder
{
    GameObject Prefab { get; }
}

public interface IQuest
{
    QuestData data { get; set; }
    void Start();
    void Check();
    void Complete();
}

public interface IQuestMessageDataHolder
{
    object QuestMessageData { get; }
}

public interface IQuestObject
{
    string Id { get; }
}

public interface IQuickAddToLesson
{
    void AddToLesson();
    void NotAddToLesson();
}

public interface IRunTimer
{
    float Value { get; }
}

public interface ISavable
{
    string Path { get; }
    TextAsset TextAsset { get; }
    string Json { get; }
    void Parse(string json);
    void SetJson();
    MongoDbData PersistentData { get; }
}

public interface ISaveRecordingFile
{
    Action<string, byte[]> SaveRecordingFile { get; set; }
}

public interface IScrollElementDataView
{
    void SetUp<D, M>(List<D> dataElements, List<M> viewElements) where D : class where M : DataHolderGUI<D>;
    void GoToBeginning();
    void GoToEnd();
}

/// <summary>
/// A connected sensor; channel arguments select one channel of a multi-channel sensor.
/// </summary>
public interface ISensor
{
    SensorData SensorData { get; set; }
    SensorType Type { get; }
    float CurrentValue { get; }
    void SetNewValues(List<float> values, int channel);
    void InitializeSensor<T>(string sensorName, List<SensorType> sensorTypes, T specificSensorData);
    int ActiveHardwarePort { get; }
    string ID { get; }
    bool IsMulti { get; }
    int ChannelsCount { get; }
    string GetSensorName();
    Vector2 GetValueRange(int channel);
    string GetUnits(int channel);
    string GetCaption(int channel);
    string GetCaptionAndUnitsLabel(int channel);
    int GetFrequency();
    bool TryGetPacketSize(out int size);
    bool IsInPacketMode();
    bool TryGetSoundSensorMode(out bool oscilloscopeModeEnabled);
    bool TryGetOscilloscopeSignalMode(int channel, out bool ac);
    bool TryGetOscilloscopeSyncMode(out GarvoTro.SDKParams.OscilloscopeSyncMode mode);
    GarvoTro.SDKParams.ChannelInfo[] GetVirtualChannels();
}

public interface ISensorAssignment
{
    string[] IDRespondParse(string answer);
    void AndroidCreateReader(AndroidJavaObject javaObject, AndroidJavaObject context);
}

public interface ISensorsController
{
    event Action<SensorOutputData> OnSensorValueUpdated;
    event Action<ISensor, bool> OnSensorStateChanged;
    event Action<ISensor, int, bool> OnSensorPortSwitched;
    IEnumerable<KeyValuePair<string, ISensor>> GetSensors();
    bool HasSensor(string sensorID);
    bool AnySensorConnected();
    ISensor GetSensor(string sensorID);
    bool TryGetSensor(string sensorID, out ISensor sensor);
    bool TryGetSensorByCode(string code, out ISensor sensor);
    SensorType GetSensorType(string sensorID);
    string GetSensorName(string sensorID);
    int GetSensorHWPort(string sensorID);
    (bool, ISensor) TryGetSensorOfType(SensorType type);
    bool IsSensorConnectedAtStart(string sensorID);
}
