public enum AudioHelpPlaces
{
    LanlevanRecord,
    LanlevanStart,
    LanlevanPleer,
    LanlevanView,
    LanlevanSearch,
    LanlevanAddTest,
    LanlevanAddOwnFact,
    LanlevanAddOwnTest,
    LanlevanAddPupilSlide,
    LanlevanCreateTest,
    LanlevanCreateFact,
    LanlevanWorldSearch,
    LanlevanClasses,
    LanlevanAddTestToLesson,
    LanlevanFindTest,
    LanlevanFindCard,
    LanlevanSchedule,
    LanlevanSearchPupil,
    LanlevanDoubleClickFact,
    LanlevanSlideEditor,
    LanlevanEducationalVideos
}

public enum Avatar
{
    NotSelected,
    ScientistGirl,
    ScientistBoy,
    ScientistGirlWithGlasses,
    ScientistBoyWithGlasses,
    PilotGirl,
    PilotBoy,
    FighterPilotGirl,
    FighterPilotBoy,
    WorkerGirl,
    WorkerBoy
}

public enum BarStyle
{
    Classic,
    Space,
    Cards,
    NewCL
}

public enum Build
{
    All,
    Taldania,
    Obolochka,
    Cards,
    Robot,
    Magnet,
    CL
}

public enum BuildConfig
{
    Taldania,
    TaldaniaMaster,
    Cards,
    CardsMaster,
    Logopedia,
    SHDLogopedia,
    Robot,
    Obolochka,
    TaldaniaJapan,
    TaldaniaHome,
    CL,
    Default
}

public enum CardsState
{
    Unavailable,
    Loading,
    Closed,
    LittleEarned,
    AlmostEarned,
    Earned,
    Opened,
    Listened,
    Forgotten
}

public enum CheckboxState
{
    Unknown,
    On,
    Off
}

public enum CollectGuiType
{
    AnyItems,
    TestsItems,
    FactsItems
}

public enum ContentType
{
    None,
    Tests,
    Facts
}

public enum DragDirection
{
    HorizontalLeft,
    HorizontalRight,
    VerticalUp,
    VerticalDown
}

public enum EnergyRewardType
{
    ForQuest,
    ForDailyQuest,
    OtherSources,
    None
}

public enum FolderTypes
{
    AdminRoot,
    Developers,
    Custom
}
