namespace UserEventType
{
    /// <summary>
    /// Members have implicit ordinal values. Inserting one in the middle changes the number of
    /// every later kind, so new kinds belong at the end wherever these values are stored or sent
    /// numerically.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Вошел
        /// </summary>
        In,

        /// <summary>
        /// Вышел
        /// </summary>
        Out,

        /// <summary>
        /// Пользовался / использовал
        /// </summary>
        Used,

        /// <summary>
        /// Первый запуск игры
        /// </summary>
        FirstGameRun,

        /// <summary>
        /// Нажал на кнопку перехода в магазин приложений (из приложения) :)
        /// </summary>
        StoreLinkPressed,

        /// <summary>
        /// Видел баннер при заходе (для диспетчера)
        /// </summary>
        BillboardSeen,

        /// <summary>
        /// Видел
        /// </summary>
        Seen,

        /// <summary>
        /// Пользовался настройками
        /// </summary>
        SettingsUsed,

        /// <summary>
        /// Пришел на страницу логина
        /// </summary>
        Login,

        /// <summary>
        /// Выполнил
        /// </summary>
        Done,

        /// <summary>
        /// Проваливался
        /// </summary>
        Fail,

        /// <summary>
        /// Успешно выполнил
        /// </summary>
        Succeeded,

        /// <summary>
        /// Показание датчик
        /// </summary>
        Sensor,

        /// <summary>
        /// Обновил
        /// </summary>
        Update,

        /// <summary>
        /// Настройки отправлены
        /// </summary>
        SettingsSent,

        /// <summary>
        /// Создал задачу
        /// </summary>
        CreateTask,

        /// <summary>
        /// Отредактировал задачу
        /// </summary>
        EditTask,

        /// <summary>
        /// Удалил задачу
        /// </summary>
        DeleteTask,

        /// <summary>
        /// Создал озвучку
        /// </summary>
        CreateVoiceOver,

        /// <summary>
        /// Удалил озвучку
        /// </summary>
        DeleteVoiceOver,

        /// <summary>
        /// Изменил язык
        /// </summary>
        LanguageChanged,

        /// <summary>
        /// Начал покупку объекта, но не завершил
        /// </summary>
        PurchaseProduct,

        /// <summary>
        /// Успешная покупка объекта
        /// </summary>
        SuccessfulPurchase,

        /// <summary>
        /// Отмена покупки
        /// </summary>
        UnSuccessfulPurchase,

        /// <summary>
        /// Получил энергию
        /// </summary>
        ReceiveEnergy,

        /// <summary>
        /// Потратил энергию
        /// </summary>
        ConsumeEnergy,

        /// <summary>
        /// Факт открыт
        /// </summary>
        OpenFact,

        /// <summary>
        /// Факт увидел
        /// </summary>
        SeenFact,

        /// <summary>
        /// Факт прослушал полностью
        /// </summary>
        ListenedFullFact,

        /// <summary>
        /// Факт прослушал до последнего шага если был забыт
        /// </summary>
        ListenedForgottenFact, // однократно

        /// <summary>
        /// Увидел кастомный факт
        /// </summary>
        SeenCustomFact,

        /// <summary>
        /// Показали слайд учащегося
        /// </summary>
        SeenPupilSlide,

        /// <summary>
        /// Показали тест
        /// </summary>
        ShowTest,

        /// <summary>
        /// Тест раскрыт но заблокирован
        /// </summary>
        ShowBlockedTest,

        /// <summary>
        /// Выполнил тест
        /// </summary>
        CompleteTest,

        /// <summary>
        /// Провалил тест
        /// </summary>
        FailTest,

        /// <summary>
        /// Сдался в тесте
        /// </summary>
        GiveUpTest,

        /// <summary>
        /// Карта мира
        /// </summary>
        ThemeMapBrowsing,

        /// <summary>
        /// The members from here on carry no descriptions. Their meaning rests on their names and
        /// on the code that raises them.
        /// </summary>
        LevelComplete,

        LevelFail,

        LevelExit,

        QuestCreated,

        QuestCompleted,
        
        QuestAbandoned,
        
        QuestStageChanged,

        Log,

        RobotConnected,

        RobotDisconnected,

        RobotCodeSaved,

        RobotCodeLoaded,

        FailToUnlock,

        AudioHelpOn,

        AudioHelpOff,

        TextHelpOn,

        TextHelpOff,

        DeleteLesson,

        DeleteLessonFromHistory,

        LessonItemAdd,

        LessonItemEdit,

        LessonItemInsert,

        LessonItemRemove,

        LessonItemMove,

        LessonLoaded,

        LessonCustomImagesLoadingNow,

        NotFoundAllLessonContentLoadingById,

        LessonSaved,

        LessonPublish,

        LessonClosed,

        ChangeProductFilter,

        CreateClass,

        DeletePupil,

        AddPupils,

        SearchPupils,

        AddLessonToSchedule,

        SetScheduleLessonTime,

        DeleteLessonFromSchedule,

        SetSearchingLessonMode,

        CreateTeacher,

        AttachTeacher,

        DetachedTeacher,

        LoginTeacher,

        CourseSaved,

        LogOut,

        BlockingUserForLimitEmail,

        ChangeContentFilter,

        CreatePupil,

        ConnectPupilToSchool,

        RemovePupilFromSchool,

        LessonStartedByPupil,

        LessonCompletedByPupil,

        DeleteClass,

        SendFeedback,

        ChangeRepetitions,

        Pause,

        UnPause,

        SensorStateChanged,

        SetMode,

        AddBlock,

        RemoveBlock,

        ExpandBlock,

        ResetCanvasAndStudy,

        OpenTab,

        DeleteStudy,

        UploadStudy,

        UpdateStudy,

        PublishOrRejectStudy,

        OpenMeasurementLibrary,

        OpenFileLibrary,

        СhooseMeasurementSession,

        ChooseFile,

        DeleteFile,

        UploadFile,

        ChooseSearchingFilter,

        ResetFilter,

        ResetSearch,

        GetCloudReports,

        ChooseFileReport,

        ChangePupilMode,

        Bold,

        Italic,

        Underline,

        ChangeTextSize,

        IncreaseTextSize,

        DecreaseTextSize,

        TextAlignModeChanged,

        TextColorChosen,

        SetTooltipToText,

        DeleteTooltipFromText,

        SetLinkToPDF,

        SetLinkToBlock,

        CreateLinkToBlock,

        DeleteLinkToBlock,

        ChangeContentControllerState,

        ChangeShowInReportState,

        ChooseFilePressed,

        DetachLastSensor,

        AttachLiveSensor,

        AttachSensorInNewSubblock,

        SetSensorParameters,

        LockSensor,

        UnlockSensor,

        ShowMeasurementOnTable,

        ShowMeasurementOnGraph,

        DetachAllSensors,

        ChooseSensorColor,

        RunAll,

        StopAll,

        InsertRow,

        DeleteRow,

        InsertColumn,

        DeleteColumn,

        UnionCells,

        DivideCell,

        SetWebCamera,

        UnsetWebCamera,

        TakePhoto,

        StartRecording,

        StopRecording,

        ChooseWebCamera

    }
}
