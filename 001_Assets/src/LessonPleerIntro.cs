using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Пояснения перед уроком, которые выводит на экран ирина и описывает текущий урок.
/// </summary>
public class LessonPleerIntro : OnlyHddSavable
{
    /// <summary>
    ///     Tекущий плеер урока, который тестирует юзер.
    ///     Для обнаружения необходимого диалога по текущему типу диалога,
    ///     сохранения активации диалога для текущего типа диалога,
    ///     отображения описания и заголовка типа урока в окне урока.
    /// </summary>
    string currentPlayerType;

    /// <summary>
    ///     Диалоговое окно.
    /// </summary>
    [UnityEngine.SerializeField] GameObject introWindow;

    /// <summary>
    ///     Метка, где будет написано описание.
    /// </summary>
    [UnityEngine.SerializeField] Text lessonTypeDescription;

    /// <summary>
    ///     Метка, где будет написано название типа урока.
    /// </summary>
    [UnityEngine.SerializeField] Text lessonTypeLabel;

    /// <summary>
    ///     Чекбокс в диалоговом окне: при true - показывать в перед данным типом урока.
    /// </summary>
    [UnityEngine.SerializeField] Toggle showIntroAgain;

    /// <summary>
    ///     Таблица активации показа диалога перед уроком в зависимости от типа урока.
    /// </summary>
    Hashtable ActivationIntro = new Hashtable();

    /// <summary>
    ///     Константная строка заголовка типа урока для default.
    /// </summary>
    const string DEFAULT_TYPE_MAIN_LABEL = "interface_label_391";

    /// <summary>
    ///     Константная строка заголовка типа урока для strict.
    /// </summary>
    const string STRICT_TYPE_MAIN_LABEL = "interface_label_390";

    /// <summary>
    ///     Константная строка заголовка типа урока для quest.
    /// </summary>
    const string QUEST_TYPE_MAIN_LABEL = "interface_label_735";

    /// <summary>
    ///     Константная строка заголовка типа урока для practice.
    /// </summary>
    const string PRACTICE_TYPE_MAIN_LABEL = "interface_label_736";

    /// <summary>
    ///     Константная строка заголовка типа урока для pupil slide.
    /// </summary>
    const string PUPIL_SLIDE_MAIN_LABEL = "interface_label_903";

    /// <summary>
    ///     Константная строка описания типа урока для default.
    /// </summary>
    const string DEFAULT_TYPE_DESCRIPTION = "interface_label_388";

    /// <summary>
    ///     Константная строка описания типа урока для strict.
    /// </summary>
    const string STRICT_TYPE_DESCRIPTION = "interface_label_389";

    /// <summary>
    ///     Константная строка описания типа урока для quest.
    /// </summary>
    const string QUEST_TYPE_DESCRIPTION = "cardsapp_speech_567";

    /// <summary>
    ///     Константная строка описания типа урока для practice.
    /// </summary>
    const string PRACTICE_TYPE_DESCRIPTION = "cardsapp_speech_568";

    /// <summary>
    ///     Константная строка описания типа урока для pupil slide.
    /// </summary>
    const string PUPIL_SLIDE_DESCRIPTION = "interface_label_904";

    /// <summary>
    ///     Константная строка для действительного диалога преподавателя для default.
    /// </summary>
    const string NORLALIN_SPEECH_DEFAULT_TYPE = "cardsapp_speech_510";

    /// <summary>
    ///     Константная строка для действительного диалога преподавателя для strict.
    /// </summary>
    const string NORLALIN_SPEECH_STRICT_TYPE = "cardsapp_speech_509";

    /// <summary>
    ///     Константная строка для действительного диалога преподавателя для quest.
    /// </summary>
    const string IRA_SPEECH_QUEST_TYPE = "cardsapp_speech_567";

    /// <summary>
    ///     Константная строка для действительного диалога преподавателя для practice.
    /// </summary>
    const string IRA_SPEECH_PRACTICE_TYPE = "cardsapp_speech_568";

    /// <summary>
    ///     Константная строка для действительного диалога преподавателя для pupil slide.
    /// </summary>
    const string IRA_SPEECH_PUPIL_SLIDE = "cardsapp_speech_728";

    /// <summary>
    ///     Время жизни диалогового окна и диалога. 
    /// </summary>
    const float HIDE_LESSON_INTRO_DELAY = 1f;

    /// <summary>
    ///     Активация показа диалога перед уроком с учетом от типа урока. 
    /// </summary>
    /// <param name="type">Тип урока.</param>
    /// <returns>true - вывести, false - нет.</returns>
    public bool ActivateIntroByType(string type) => (bool)ActivationIntro[type];

    /// <summary>
    ///     Задача описания диалогового окна в зависимости от типа урока. 
    /// </summary>
    /// <param name="type">Тип урока.</param>
    /// <returns>Задача описания диалогового окна в зависимости от типа урока.</returns>
    string DescriptionTextByLessonType(string type)
    {
        // Lesson types outside the five known names fall back to the default-type description.
        switch (type)
        {
            case "DefaultPlayer":
                return DEFAULT_TYPE_DESCRIPTION;
            case "StrictPlayer":
                return STRICT_TYPE_DESCRIPTION;
            case "QuestPlayer":
                return QUEST_TYPE_DESCRIPTION;
            case "PracticePlayer":
                return PRACTICE_TYPE_DESCRIPTION;
            case "PupilSlide":
                return PUPIL_SLIDE_DESCRIPTION;
            default:
                return DEFAULT_TYPE_DESCRIPTION;
        }
    }

    /// <summary>
    ///     Задача заголовка диалогового окна в зависимости от типа урока. 
    /// </summary>
    /// <param name="type">Тип урока.</param>
    /// <returns>Задача заголовка диалогового окна в зависимости от типа урока.</returns>
    string LabelTextByLessonType(string type)
    {
        // Lesson types outside the five known names fall back to the default-type title.
        switch (type)
        {
            case "DefaultPlayer":
                return DEFAULT_TYPE_MAIN_LABEL;
            case "StrictPlayer":
                return STRICT_TYPE_MAIN_LABEL;
            case "QuestPlayer":
                return QUEST_TYPE_MAIN_LABEL;
            case "PracticePlayer":
                return PRACTICE_TYPE_MAIN_LABEL;
            case "PupilSlide":
                return PUPIL_SLIDE_MAIN_LABEL;
            default:
                return DEFAULT_TYPE_MAIN_LABEL;
        }
    }

    /// <summary>
    ///     Задача действительного диалога преподавателя в зависимости от типа урока. 
    /// </summary>
    /// <param name="type">Тип урока.</param>
    /// <returns>Задача действительного диалога преподавателя в зависимости от типа урока.</returns>
    string NpcSpeechByLessonType(string type)
    {
        // Quest and practice reuse the description keys as the spoken text, which hold the same
        // values as the IRA speech keys; an unknown type gets the default-type speech.
        switch (type)
        {
            case "DefaultPlayer":
                return NORLALIN_SPEECH_DEFAULT_TYPE;
            case "StrictPlayer":
                return NORLALIN_SPEECH_STRICT_TYPE;
            case "QuestPlayer":
                return QUEST_TYPE_DESCRIPTION;
            case "PracticePlayer":
                return PRACTICE_TYPE_DESCRIPTION;
            case "PupilSlide":
                return IRA_SPEECH_PUPIL_SLIDE;
            default:
                return NORLALIN_SPEECH_DEFAULT_TYPE;
        }
    }

    #region ISaveble

    /// <summary>
    /// Saved as a JSON object keyed by lesson type; ParseSavableObject finds it again by the
    /// presence of the StrictPlayer and DefaultPlayer keys.
    /// </summary>
    public override string SavableObject => MiniJSON.JsonEncode(ActivationIntro);

    public override void ParseSavableObject()
    {
        try
        {
            // First throws when no saved entry holds both keys, so a first run lands in the catch
            // and every type starts at true.
            var table = JsonConvert.DeserializeObject<Hashtable>(SettingsController.Instance.OnlyHddObjectsAfterParse.First(str => str.Contains("StrictPlayer") && str.Contains("DefaultPlayer")));
            // A key missing from an older save reads as null and becomes true below, so intros
            // added later still show once.
            bool? defaultType = (bool?)table["DefaultPlayer"]; //there may be changes of data format after update
            bool? strictType = (bool?)table["StrictPlayer"];
            bool? questType = (bool?)table["QuestPlayer"];
            bool? practiceType = (bool?)table["PracticePlayer"];
            bool? pupilSlideType = (bool?)table["PupilSlide"];
            ActivationIntro["DefaultPlayer"] = defaultType ?? true;
            ActivationIntro["StrictPlayer"] = strictType ?? true;
            ActivationIntro["QuestPlayer"] = questType ?? true;
            ActivationIntro["PracticePlayer"] = practiceType ?? true;
            ActivationIntro["PupilSlide"] = pupilSlideType ?? true;
        }
        catch (Exception)
        {
            // Any failure, missing entry or bad JSON, resets every type to show the intro.
            ActivationIntro = new Hashtable
            {
                {"DefaultPlayer", true},   //file doesn't exist
                {"StrictPlayer", true},
                {"QuestPlayer", true},
                {"PracticePlayer", true},
                {"PupilSlide", true}
            };
        }
    }

    #endregion

    /// <summary>
    ///     Устнановить значение положения чекбокса в диалоговом окне.
    /// </summary>
    /// <param name="type">Тип урока.</param>
    void SetToggleState(string type) => showIntroAgain.isOn = !ActivateIntroByType(type);

    /// <summary>
    ///     Установить значение текста в заголовке и описании диалогового окна.
    /// </summary>
    /// <param name="type">Тип урока.</param>
    void SetIntroWindowTexts(string type)
    {
        // The constants are localisation keys, not display text; GetbyIndex turns them into the
        // current language.
        lessonTypeLabel.text = LanguageControl.languagecontrol.GetbyIndex(LabelTextByLessonType(type));
        lessonTypeDescription.text = LanguageControl.languagecontrol.GetbyIndex(DescriptionTextByLessonType(type));
    }

    /// <summary>
    ///     Действие при нажатии на чекбокс в диалоговом окне и вовремь деактивации чекбокса (после OK).
    /// </summary>
    public void ChangeForcedActivation()
    {
        // Flips the stored flag rather than reading the toggle, so it must run exactly once per
        // toggle change or the saved value drifts from the checkbox.
        ActivationIntro[currentPlayerType] = !(bool)ActivationIntro[currentPlayerType]; //invert checkbox if it changed
        // Saves right away so the choice survives even if the lesson is never finished.
        SettingsController.Instance.Save();
    }

    /// <summary>
    ///     Вывод дилогового окна на экран.
    /// </summary>
    /// <param name="type">Тип урока.</param>
    /// <param name="afterIntro">Действие, завершиющееся вместе с диалогом. Обычно начало урока.</param>
    public void ShowLessonInfo([NotNull] string type, [CanBeNull] Action afterIntro = null)
    {
        // The window is activated before the texts and toggle are set so they are filled on an
        // active object.
        introWindow.SetActive(true);
        // Stored for ChangeForcedActivation and BaseHideInfo, which get no type argument.
        currentPlayerType = type;
        SetIntroWindowTexts(type);
        // Sets isOn to the inverse of the stored flag; if this fires the toggle's change event,
        // ChangeForcedActivation will flip the flag again.
        SetToggleState(type);
        NpcSayDescription(type, afterIntro);
    }

    /// <summary>
    ///     Скрытие диалогового окна при срабатывании таймера после завершения диалога.
    /// </summary>
    void BaseHideInfo()
    {
        introWindow.SetActive(false);
        // A pupil slide is not a lesson, so closing its intro never starts one; nor does closing
        // start a lesson while another is already playing.
        if (LessonPlayerController.PlayingLesson == null && currentPlayerType != "PupilSlide")
        {
            LessonPlayerController.Instance.StartCurrentLesson();
        }
    }

    /// <summary>
    ///     Принудительное скрытие диалогового окна с остановкой ожидания диалога.
    /// </summary>
    public void HideLessonInfo()
    {
        // Stops the speech first so its completion callback cannot later schedule the delayed
        // hide.
        QuestController.ShutUpEveryoneNPC();
        BaseHideInfo();
        // Stopping by name only works because HideIndoWithDelay is started by name too; the
        // afterIntro coroutine is started by reference and is not stopped here.
        StopCoroutine(nameof(HideIndoWithDelay));
    }

    /// <summary>
    ///     Автоматическое скрытие диалогового окна после завершения диалога и ожидания времени после него.
    /// </summary>
    IEnumerator HideIndoWithDelay()
    {
        yield return new CustomWaitForSecondsRealtime(HIDE_LESSON_INTRO_DELAY);
        // Skips the hide if the user already closed the window, so StartCurrentLesson is not
        // called twice.
        if (introWindow.activeSelf)
            BaseHideInfo();
    }

    /// <summary>
    ///     Прогонка диалога после вывода диалогового окна.
    /// </summary>
    /// <param name="type">Тип урока.</param>
    /// <param name="afterIntro">Действие, завершиющееся вместе с диалогом. Обычно начало урока.</param>
    void NpcSayDescription(string type, Action afterIntro)
    {
        // Stops any cached speech and other NPCs so two voices never overlap.
        SpeechCashe.speechCashe.Stop();
        QuestController.ShutUpEveryoneNPC();
        QuestController.GetNPC("IRA_TEST_SPEAKER").Say(NpcSpeechByLessonType(type),
            _ =>
            {
                // Both coroutines wait the same HIDE_LESSON_INTRO_DELAY (1 s) after the speech
                // ends, so the window closes and afterIntro runs together.
                StartCoroutine(nameof(HideIndoWithDelay));
                StartCoroutine(InvokeActionAfterDelay());

                IEnumerator InvokeActionAfterDelay()
                {
                    yield return new CustomWaitForSecondsRealtime(HIDE_LESSON_INTRO_DELAY);
                    afterIntro?.Invoke();
                }
            }, null, null);
    }
}
