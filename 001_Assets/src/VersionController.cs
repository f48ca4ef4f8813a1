using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Build and edition configuration of the running product. The build is chosen by the serialized
/// buildConfig (set in the Preloader scene); build, edition, sync mode and licence products follow
/// from it, the per-build switches are serialized fields of the same object.
/// </summary>
public class VersionController : MonoBehaviour
{
    public static VersionController Instance { get; protected set; }

    private const string FACT_TAGS = "fact_tags";

    /// <summary>
    /// Fact tag ids of every product, for views that show all themes at once.
    /// </summary>
    public static readonly string[] ALL_FACT_TAGS = System.Enum.GetValues(typeof(StatisticsProduct))
        .Cast<StatisticsProduct>().Select(product => FACT_TAGS + "_" + product.ToStringEnum()).ToArray();

    [SerializeField] private BuildConfig buildConfig = BuildConfig.Default;
    [SerializeField] private bool editorVersion;
    [SerializeField] private bool release = true;
    [SerializeField] private bool rewardInLabs;
    [SerializeField] private bool hasTutorOrLanguageUI;
    [SerializeField] private bool _testsByStage;
    [SerializeField] private bool banInfoTasks;
    [SerializeField] private bool allContentImmediatlyAvailable;
    [SerializeField] private bool simulationSensors;
    [SerializeField] private bool showQuestLabel;
    [SerializeField] private SensorStateName baseSensorState = SensorStateName.Any;
    [SerializeField] private Language[] _availableLanguages = { Language.Russian, Language.English };
    [SerializeField] private string productString = "";
    [SerializeField] private string contentTypeUrl = "";
    [SerializeField] private string updateBucketUrl = "";
    [SerializeField] private string _productForForgottenCards = "";
    [SerializeField] private int _stageForForgottenCards;

    public BuildConfig BuildConfig => buildConfig;
    public bool EditorVersion => editorVersion;
    public bool Release => release;
    public bool RewardInLabs => rewardInLabs;
    public bool HasTutorOrLanguageUI => hasTutorOrLanguageUI;
    public bool testsByStage => _testsByStage;
    public bool BanInfoTasks => banInfoTasks;
    public bool AllContentImmediatlyAvailable => allContentImmediatlyAvailable;
    public bool SimulationSensors => simulationSensors;
    public bool ShowQuestLabel => showQuestLabel;
    public SensorStateName BaseSensorState => baseSensorState;
    public Language[] availableLanguages => _availableLanguages;
    public string ProductString => productString;
    public string ContentTypeUrl => contentTypeUrl;
    public string productForForgottenCards => _productForForgottenCards;
    public int stageForForgottenCards => _stageForForgottenCards;

    public Build Build
    {
        get
        {
            switch (buildConfig)
            {
                case BuildConfig.Taldania:
                case BuildConfig.TaldaniaMaster:
                case BuildConfig.TaldaniaJapan:
                case BuildConfig.TaldaniaHome:
                    return Build.Taldania;
                case BuildConfig.Cards:
                case BuildConfig.CardsMaster:
                case BuildConfig.Logopedia:
                case BuildConfig.SHDLogopedia:
                    return Build.Cards;
                case BuildConfig.Robot:
                    return Build.Robot;
                case BuildConfig.Obolochka:
                    return Build.Obolochka;
                case BuildConfig.CL:
                    return Build.CL;
                default:
                    return Build.All;
            }
        }
    }

    public Version Version
    {
        get
        {
            switch (buildConfig)
            {
                case BuildConfig.TaldaniaJapan:
                    return Version.JapanSchool;
                case BuildConfig.TaldaniaHome:
                case BuildConfig.Cards:
                case BuildConfig.Obolochka:
                    return Version.Home;
                case BuildConfig.Default:
                    return Version.All;
                default:
                    return Version.School;
            }
        }
    }

    /// <summary>
    /// Master builds (teacher editions) lead the sync; the school build on a pupil's PC follows the
    /// teacher's settings as a slave; the other builds keep their own.
    /// </summary>
    public Sync Sync => IsMaster ? Sync.Master : buildConfig == BuildConfig.Taldania ? Sync.Slave : Sync.Independent;

    public bool IsMaster => buildConfig == BuildConfig.TaldaniaMaster || buildConfig == BuildConfig.CardsMaster;

    public bool IsMasterNaurasha => buildConfig == BuildConfig.TaldaniaMaster;

    public bool IsSHduchen => buildConfig == BuildConfig.SHDLogopedia;

    /// <summary>
    /// Products signed in with a username and password rather than a licence key.
    /// </summary>
    public bool LoginPasswordProduct => MainProduct == global::StatisticsProduct.naurasha_home;

    /// <summary>
    /// The enum knows one desktop platform: every desktop player (Linux too) counts as Windows.
    /// </summary>
    public Platform Platform
    {
        get
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return Platform.Android;
                case RuntimePlatform.IPhonePlayer:
                    return Platform.IOS;
                default:
                    return Platform.Windows;
            }
        }
    }

    /// <summary>
    /// The licence products of this build, main product first.
    /// </summary>
    public IEnumerable<StatisticsProduct> StatisticsProduct
    {
        get
        {
            switch (buildConfig)
            {
                case BuildConfig.CardsMaster:
                case BuildConfig.SHDLogopedia:
                    return new[] { global::StatisticsProduct.cards_app_school, global::StatisticsProduct.logopedia };
                case BuildConfig.Logopedia:
                    return new[] { global::StatisticsProduct.logopedia, global::StatisticsProduct.cards_app_school };
                default:
                    return new[] { MainProduct };
            }
        }
    }

    public StatisticsProduct MainProduct
    {
        get
        {
            switch (buildConfig)
            {
                case BuildConfig.Cards:
                    return global::StatisticsProduct.cards_app;
                case BuildConfig.CardsMaster:
                case BuildConfig.SHDLogopedia:
                    return global::StatisticsProduct.cards_app_school;
                case BuildConfig.Logopedia:
                    return global::StatisticsProduct.logopedia;
                case BuildConfig.Robot:
                    return global::StatisticsProduct.robot_key;
                case BuildConfig.Obolochka:
                    return global::StatisticsProduct.vna_labs;
                case BuildConfig.TaldaniaJapan:
                    return global::StatisticsProduct.school_japan;
                case BuildConfig.TaldaniaHome:
                    return global::StatisticsProduct.naurasha_home;
                case BuildConfig.CL:
                    return global::StatisticsProduct.cl_school;
                default:
                    return global::StatisticsProduct.school;
            }
        }
    }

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

    /// <summary>
    /// A component is active in this build unless its object carries a VersionObject made for
    /// another build, edition, platform, sync mode or sensor state.
    /// </summary>
    public bool IsComponentActive(Component component)
    {
        var versionObject = component.GetComponent<VersionObject>();
        return versionObject == null || versionObject.IsSameVersion(Version, Platform, Build, Sync, BaseSensorState);
    }

    public string GetFactsTag(StatisticsProduct product) => FACT_TAGS + "_" + product.ToStringEnum();

    public string GetBucketURL() => updateBucketUrl;

    /// <summary>
    /// Build, main product and platform as one line for the analytics records.
    /// </summary>
    public string DescribeProduct() => buildConfig + " " + MainProduct.ToStringEnum() + " " + Platform;
}
