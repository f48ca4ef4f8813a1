/*
 * Turns server error identifiers and local status keys into localized messages and shows them in
 * the red or green panel of LoadingProgress, sometimes also opening the support or manager
 * contacts. It is a scene singleton set in Awake, and in Start it loads per-product mapping
 * entries from TagRepository, each a comma-separated tag parsed by ExceptionByTags.
 * ConvertErrorToMessage checks those entries first, matching both error ID and exception type, and
 * falls back to a built-in switch over known keys and server exception class names. Message
 * display time grows with label length, and static helpers let callers classify a few error
 * strings without showing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class ConnectionStatus : MonoBehaviour
{
        /// <summary>
        /// Contacts window opened as a side effect of some error mappings, with either the support
        /// or the manager contacts.
        /// </summary>
        [SerializeField] protected ContactsWindow contacts;
        /// <summary>
        /// Server-driven error mappings. The array is empty until Start fills it, so before then
        /// ConvertErrorToMessage relies only on the built-in switch.
        /// </summary>
        ExceptionByTags[] exceptionsByServer= new ExceptionByTags[0];

        /// <summary>
        /// Base display time passed to LoadingProgress; long labels add to it through
        /// GetAdditionalTimeForLongText.
        /// </summary>
        private const int defaultTiming = 4;

        /// <summary>
        /// Read by the static ConvertErrorToMessage and by the ExceptionByTags constructor, so
        /// Awake must have set it before either runs.
        /// </summary>
        public static ConnectionStatus Instance { get; private set; }
        /// <summary>
        /// Public status keys that callers pass to ShowRedMessage or ShowGreenMessage; each maps to
        /// a label in GetErrorLabel.
        /// </summary>
        public const string NOT_INTERNET_CONNECTION = "not internet connection";
        public const string COPY_TO_CLIPBOARD = "copy to clipboard";
        public const string SCREENSHOT_SAVED_TO_GALLERY = "screenshot saved to gallery";
        public const string DATA_SENT = "data sent";
        public const string RESTORE_EMAIL_SEND= "restore email send";
        public const string RESTORE_KEY_SEND= "restore key send";
        public const string NEW_SETTINGS_RECEIVED= "new settings received";

        /// <summary>
        /// Fallback label key. GetErrorLabel returns it for unmatched input, and ExceptionByTags
        /// uses it for missing columns.
        /// </summary>
        public const string UNKNOWN_ERROR = "authorization_9";
        /// <summary>
        /// Error codes as camel-case tokens; many share a label with one of the server class names
        /// further down.
        /// </summary>
        const string REWARD_TO_EARLY = "rewardToEarly";
        const string ERROR_WHEN_AUTHORIZING = "errorWhenAuthorizing";
        const string DLC_IS_UNCHANGEABLE = "DlcIsUnchangeable";
        const string CONTENT_PARSING_ERROR = "ContentParsingError";
        const string TOO_MANY_DEVICES = "tooManyDevices";
        const string DISABLED_DEVICE = "disabledDevice";
        const string DISABLED_USER = "disabledUser";
        const string DLC_NOT_FOUND = "dlcNotFound";
        const string DLC_NOT_NULL = "dlcNotNull";
        const string EMAIL_BOUNCED_LIMIT_EXCEEDED = "emailBouncedLimitExceeded";
        const string NON_EXISTENT_EMAIL = "nonExistentEmail";
        const string EMAIL_NOT_VERIFIED = "emailNotVerified";
        public const string EMPTY_EMAIL = "emptyEmail";
        const string EMPTY_ENTITY= "emptyEntity";
        const string EMPTY_EXPRESSION = "emptyExpression";
        const string EXTRACT_BOUNCED_EMAIL_INFO_ERROR = "extractBouncedEmailInfoError";
        const string FOLDER_IN_USE = "folderInUse";
        const string FORK_RESEARCH_ERROR = "forkResearchError";
        const string ILLEGAL_ACTION = "illegalAction";
        const string IMAGE_ALREADY_EXISTS = "imageAlreadyExists";
        const string LESSON_CONTENT_ERROR = "lessonContentError";
        public const string LICENSE_EXPIRED = "licenseExpired";
        const string LICENSE_NOT_FOUND = "licenseNotFound";
        const string MISSING_HARDWARE = "missingHardware";
        const string THE_ONLY_LANGUAGE_ALLOWED = "theOnlyLanguageAllowed";
        const string NO_ACTIVE_LICENSE = "noActiveLicense";
        const string NO_DLC_TO_PUBLISH = "noDlcToPublish";
        const string NO_MASTER_LICENSE = "noMasterLicense";
        const string PARSE_FILE_DETAILS_ERROR = "parseFileDetailsError";
        const string PARSE_KEY_ERROR = "parseKeyError";
        const string PURCHASE_PENDING_OR_CANCELED = "purchasePendingOrCanceled";
        const string RECORD_NOT_FOUND = "recordNotFound";
        const string WRONG_RESEARCH_STATUS = "wrongResearchStatus";
        const string RESOURCE_IN_USE = "resourceInUse";
        const string REST_API_ERROR = "restApiError";
        public const string SCHEDULE_IN_THE_PAST = "scheduleInThePast";
        const string UNRECOGNIZED_RECORD = "unrecognizedRecord";
        const string USER_ALREADY_EXISTS = "userAlreadyExists";
        const string USERNAME_NOT_FOUND = "usernameNotFound";
        const string VERSION_PARSE_ERROR = "versionParseError";
        const string STORE_DATA_ERROR = "storeDataError";
        const string WRONG_EXTENSION = "wrongExtension";
        const string WRONG_IMAGE_FORMAT = "wrongImageFormat";
        const string BAD_REQUEST = "badRequest";
        const string BAD_RESOURCE = "badResource";
        const string BAD_TEMPORARY_TOKEN = "badTemporaryToken";
        const string NO_DLC_DEPENDENCIES = "noDlcDependencies";
        const string USER_IS_DISABLED = "userIsDisabled";
        const string DATA_IS_DUPLICATED = "dataIsDuplicate";
        public const string ENTITY_NOT_FOUND = "entityNotFound";
        const string THIRD_PARTY_SERVICE_UNAVAILABLE = "thirdPartyServiceUnavailable";
        public const string INVALID_EMAIL = "invalidEmail";
        const string MISSING_GIFT = "missingGift";
        const string CHANGES_NOT_ALLOWED="changesNotAllowed";
        const string NO_MATCHES_FOUND = "noMatchesFound";
        const string PAYMENT_REQUIRED = "paymentRequired";
        const string TOO_MANY_REQUESTS = "tooManyRequests";
        const string WRONG_LICENSE_KEY = "wrongLicenseKey";
        const string ACCESS_IS_DENIED = "accessIsDenied";
        /// <summary>
        /// MANAGERS is compared with an entry's contacts column to pick manager contacts;
        /// VALUE_TRUE is the exact literal a flag column must hold to count as set.
        /// </summary>
        const string MANAGERS = "managers";
        const string DETAILS = "details";
        const string VALUE_TRUE = "true";
        /// <summary>
        /// VALUE_OK is both the default ShowGreenMessage argument and a switch case that maps to
        /// SUCCESS_LABEL.
        /// </summary>
        const string VALUE_OK = "ok";
        /// <summary>
        /// Language keys resolved through LanguageControl for the access summary built in
        /// GetSuccessAuthLabel and the product names from GetProductLabel.
        /// </summary>
        const string HAS_ACCESS = "authorization_label_106";
        const string NOT_HAS_ACCESS = "authorization_label_107";
        const string SHD = "authorization_label_104";
        const string LOGOPEDIA = "authorization_label_105";
        const string SCHOOL = "school";
        const string SCHOOL_MASTER = "name_label_7";
        const string SUCCESS_LABEL = "authorization_label_19";

        /// <summary>
        /// Server exception class names, many present both bare and with a leading "class " prefix.
        /// The switch compares whole strings, so each form needs its own case.
        /// </summary>
        const string UNAUTHORIZED = "net.allarex.util.exceptions.BadCredentialsException";
        const string UNAUTHORIZED_2 = "class net.allarex.util.exceptions.BadCredentialsException";
        const string UNAUTHORIZED_3 = "class net.allarex.util.exceptions.UnauthorizedException";
        const string UNAUTHORIZED_4 = "class net.allarex.util.exceptions.statuses.UnauthorizedException";
        const string DISABLED_USER_2 = "class net.allarex.util.exceptions.DisabledUserException";
        const string DISABLED_USER_3 = "net.allarex.util.exceptions.DisabledUserException";
        const string EMAIL_BOUNCES_LIMIT_2 = "class net.allarex.util.exceptions.EmailBouncesLimitException";
        const string LICENSE_NOT_FOUND_2 = "class net.allarex.util.exceptions.LicenseNotFoundException";
        const string NULL_POINTER_EXCEPTION = "class java.lang.NullPointerException";
        const string USERNAME_NOT_FOUND_2_ = "class org.springframework.security.core.userdetails.UsernameNotFoundException";
        const string EMAIL_SERVICE_EXCEPTION = "class com.amazonaws.services.simpleemail.model.AmazonSimpleEmailServiceException";
        const string SQL_QUERY_EXCEPTION = "class org.springframework.jdbc.UncategorizedSQLException";
        const string NO_ACTIVE_LICENSE_2 = "net.allarex.util.exceptions.NoActiveLicenseException";
        const string NO_ACTIVE_LICENSE_3 = "class net.allarex.util.exceptions.NoActiveLicenseException";
        const string DEVICE_LIMIT_VIOLATION = "net.allarex.util.exceptions.DeviceLimitViolationException";
        const string DEVICE_LIMIT_VIOLATION_2 = "class net.allarex.util.exceptions.DeviceLimitViolationException";
        const string REWARD_TO_EARLY_2 = "class net.allarex.util.exceptions.RewardToEarlyException";
        const string DATA_INTEGRITY_VIOLATION = "class org.springframework.dao.DataIntegrityViolationException";
        const string USER_ALREADY_EXIST = "net.allarex.util.exceptions.UserAlreadyExist";
        const string USER_ALREADY_EXISTS_2 = "class net.allarex.util.exceptions.UserAlreadyExistsException";
        const string USER_ALREADY_EXISTS_3 = "net.allarex.util.exceptions.UserAlreadyExistsException";
        const string SQL_DUPLICATE_KEY_EXCEPTION_2 = "class org.springframework.dao.DuplicateKeyException";
        const string SQL_DUPLICATE_KEY_EXCEPTION_3 = "org.springframework.dao.DuplicateKeyException";
        const string ALREADY_EXIST = "class com.amazonaws.services.kms.model.AlreadyExistsException";
        const string ONLY_ONE_TEST_PERIOD_ALLOWED = "net.allarex.util.exceptions.OnlyOneTestPeriodAllowed";
        const string UNSUPPORTED_PRODUCT = "net.allarex.util.exceptions.UnsupportedProductException";
        const string NO_MASTER_LICENSE_2 = "class net.allarex.util.exceptions.NoMasterLicenseException";
        /// <summary>
        /// Plain-text error strings, matched exactly, case included.
        /// </summary>
        const string MASTER_LICENSE_IS_REQUIRED = "master license is required";
        const string BAD_REQUEST_3 = "Bad request";
        const string EXCEPTION = "error";
        const string DISABLED_DEVICE_2 = "class net.allarex.util.exceptions.DisabledDeviceException";
        const string PURCHASE_PENDING_OR_CANCELED_2 = "net.allarex.util.exceptions.PurchasePendingOrCanceled";
        const string PURCHASE_YET_TO_BE_ACKNOWLEDGED = "net.allarex.util.exceptions.PurchaseYetToBeAcknowledged";
        const string MISSING_GIFT_2 = "net.allarex.util.exceptions.statuses.MissingGiftException";
        const string ACCESS_IS_DENIED_2 = "net.allarex.util.exceptions.statuses.ForbiddenException";
        const string RECORD_NOT_FOUND_2 = "net.allarex.util.exceptions.RecordNotFoundException";
        const string PAYMENT_REQUIRED_2 = "net.allarex.util.exceptions.statuses.PaymentRequiredException";
        const string ENTITY_NOT_FOUND_2 = "net.allarex.util.exceptions.statuses.EntityNotFoundException";
        const string STRING_CONNECTION_ERROR = "connection error";
        const string WRONG_RESEARCH_STATUS_2 = "net.allarex.util.exceptions.MissingForPublishStatusException";
        const string NO_DLC_TO_PUBLISH_2 = "net.allarex.util.exceptions.NoDlcToPublishException";
        const string DLC_NOT_FOUND_2 = "net.allarex.util.exceptions.DlcNotFoundException";
        /// <summary>
        /// Value of an entry's first column that selects the RestoreKey exception type.
        /// </summary>
        const string RESTORE_KEY = "RestoreKey";
        /// <summary>
        /// These hold the same values as EMAIL_BOUNCES_LIMIT_2, USER_ALREADY_EXISTS_2 and
        /// DISABLED_USER_2 and are used only by the static check helpers. They cannot be added as
        /// cases next to those constants in GetErrorLabel, because case labels in one switch must
        /// differ.
        /// </summary>
        const string AUTH_EMAIL_BOUNCES_LIMIT_EXCEEDED_EXCEPTION = "class net.allarex.util.exceptions.EmailBouncesLimitException";
        const string AUTH_USER_ALREADY_EXISTS_EXCEPTION = "class net.allarex.util.exceptions.UserAlreadyExistsException";
        const string AUTH_DISABLED_USER_EXCEPTION = "class net.allarex.util.exceptions.DisabledUserException";
        
        #region Unity events

        /// <summary>
        /// Keeps a single registered instance. A later copy destroys its own GameObject unless
        /// PreloaderContent.outOfAccount is set. In that case the new copy replaces Instance, and
        /// the older object is not destroyed here.
        /// </summary>
        void Awake()
        {
                if (Instance == null)
                {
                        Instance = this;
                }
                else
                {
                        if (!PreloaderContent.outOfAccount)
                        {
                                Destroy(gameObject);
                                // Returning keeps the copy being destroyed from reaching the
                                // assignment below and claiming Instance.
                                return;
                        }

                        Instance = this;    
                }
        }

        /// <summary>
        /// Runs after Awake, so Instance is already set when each ExceptionByTags calls
        /// Instance.GetLabel during parsing.
        /// </summary>
        void Start () { InitExceptionTextsByType(); }

        #endregion

        #region Public

        /// <summary>
        /// Resolves the key through ConvertErrorToMessage (server entries for the given type, then
        /// the switch) and localizes it. The timing argument is replaced by defaultTiming plus the
        /// length bonus, and green messages get half of that. A 250-character label gives 4 + (250
        /// - 100) * 0.01 = 5.5, so 2.75 when green and 5.5 when red.
        /// </summary>
        void ShowMessage(bool isGreenPanel, string stringToConvert, float timing, ExсeptionType type = ExсeptionType.Default)
        {
                // Clears whatever message is on screen so only the new one is visible.
                LoadingProgress.instance.HideAllMessages();
                string label = LanguageControl.languagecontrol.GetbyIndex(ConvertErrorToMessage(stringToConvert, type));
                timing = defaultTiming + GetAdditionalTimeForLongText(label);
                
                if(isGreenPanel)
                        LoadingProgress.instance.GreenProgramMessageShow(label, timing / 2, false);
                else
                        LoadingProgress.instance.RedProgramMessageShow(label, null, timing, false);
        }

        /// <summary>
        /// Shows an already localized label without any conversion; unlike the private overload, a
        /// green message keeps the full timing here.
        /// </summary>
        public void ShowMessage(bool isGreenPanel, string label)
        {
                LoadingProgress.instance.HideAllMessages();
                float timing = defaultTiming + GetAdditionalTimeForLongText(label);

                if (isGreenPanel)
                {
                        LoadingProgress.instance.GreenProgramMessageShow(label, timing, false);
                }
                else
                {
                        LoadingProgress.instance.RedProgramMessageShow(label, null, timing, false);
                }
        }

        /// <summary>
        /// With no argument, the null key matches no server entry (Equals(null) is false) and falls
        /// to the switch default, so the panel shows the UNKNOWN_ERROR label.
        /// </summary>
        public void ShowRedMessage(string stringToConvert = null, ExсeptionType type = ExсeptionType.Default)
        {
                ShowMessage(false, stringToConvert, defaultTiming, type);
        }

        /// <summary>
        /// The default "ok" maps to SUCCESS_LABEL, unless a Default-type server entry with errorID
        /// "ok" exists, because that entry is checked first.
        /// </summary>
        public void ShowGreenMessage(string stringToConvert = VALUE_OK)
        {
                ShowMessage(true, stringToConvert, defaultTiming);
        }

        /// <summary>
        /// Shows a green summary of the products the key grants; nothing is shown if the built text
        /// is null or empty.
        /// </summary>
        public void ShowSuccessMessageRegForKey(List<string> products)
        {
                string resultLabel = GetSuccessAuthLabel(products);
                if (!string.IsNullOrEmpty(resultLabel))
                {
                        ShowMessage(true, resultLabel);
                }
        }
        
        /// <summary>
        /// Builds "&lt;lead-in&gt; A,B" and, when some of VersionController's products are missing
        /// from the list, a second line "&lt;NOT_HAS_ACCESS text&gt; C". Each entry goes through
        /// Enum.Parse and is also compared with ToStringEnum output, so both must use the same
        /// spelling.
        /// </summary>
        string GetSuccessAuthLabel(List<string> availableProducts)
        {
                string availableLabels = string.Join(',', availableProducts.Select(GetProductLabel).ToArray());
                
                IEnumerable<string> allProducts = VersionController.Instance.StatisticsProduct.Select<StatisticsProduct, string>((product) =>
                {
                        return product.ToStringEnum();
                });
                
                // Restricted products are those offered by the current version but absent from
                // availableProducts.
                string[] restrictedProducts =  allProducts.Where(product => !availableProducts.Contains(product)).ToArray();

                // The JapanSchool version or the CL build uses SUCCESS_LABEL as the lead-in; every
                // other configuration uses HAS_ACCESS.
                string activateLabel = VersionController.Instance.Version == Version.JapanSchool || VersionController.Instance.Build == Build.CL ? 
                                               SUCCESS_LABEL : HAS_ACCESS;
                
                return LanguageControl.languagecontrol.GetbyIndex(activateLabel) 
                       + " " + availableLabels + (restrictedProducts.Any() ? "\n" + LanguageControl.languagecontrol.GetbyIndex(NOT_HAS_ACCESS)
                       + " " + string.Join(',', restrictedProducts.Select(GetProductLabel).ToArray()) : string.Empty);
        }

        /// <summary>
        /// Enum.Parse throws on a string that is not a StatisticsProduct member name. Products
        /// outside the four cases give an empty label, which still takes a slot in the comma-joined
        /// list.
        /// </summary>
        string GetProductLabel(string product)
        {
                StatisticsProduct productName = Enum.Parse<StatisticsProduct>(product);
                
                switch (productName)
                {
                        case StatisticsProduct.cards_app_school:
                                return LanguageControl.languagecontrol.GetbyIndex(SHD);
                        case StatisticsProduct.logopedia:
                                return LanguageControl.languagecontrol.GetbyIndex(LOGOPEDIA);
                        // naurasha_home shares the SCHOOL label with a non-master school product.
                        case StatisticsProduct.naurasha_home:
                                return LanguageControl.languagecontrol.GetbyIndex(SCHOOL);
                        case StatisticsProduct.school:
                                // Only school distinguishes master licenses, asking
                                // AuthorizationController for this product.
                                bool isMaster = Authorization.AuthorizationController.Instance.IsMasterLicense(product);
                                return LanguageControl.languagecontrol.GetbyIndex(isMaster ? SCHOOL_MASTER : SCHOOL);
                        default:
                                return string.Empty;
                }
        }

        /// <summary>
        /// Both overloads dereference Instance, so calling them before Awake has set it throws a
        /// NullReferenceException.
        /// </summary>
        public static string ConvertErrorToMessage(string errorID)
        {
                return ConvertErrorToMessage(errorID, ExсeptionType.Default);
        }
        /// <summary>
        /// Takes the first server entry whose type and errorID both match, so later duplicates are
        /// ignored. A match with showContacts opens the contacts window, passing true only when the
        /// contacts column equals MANAGERS, and returns labelID, which is already product-suffixed
        /// if flagged. Without a match, the built-in switch decides, and it ignores exceptionType.
        /// </summary>
        public static string ConvertErrorToMessage(string errorID, ExсeptionType exceptionType = ExсeptionType.Default)
        {
            ExceptionByTags exceptionByTags = Instance.exceptionsByServer.FirstOrDefault(exception => exception.type == exceptionType && exception.errorID.Equals(errorID));
            if (exceptionByTags != null)
            {
                if(exceptionByTags.showContacts)
                    Instance.contacts.Show(exceptionByTags.contacts.Equals(MANAGERS));
            
                return exceptionByTags.labelID;
            }
                
            return Instance.GetErrorLabel(errorID);
        }
        
        /// <summary>
        /// Maps a key to a language label. Several cases also open the support or manager contacts
        /// before returning, so a call can change the UI even though it only returns a string. Null
        /// falls to default and yields UNKNOWN_ERROR.
        /// </summary>
        string GetErrorLabel(string error)
        {
                switch (error)
                {
                        case NOT_INTERNET_CONNECTION:
                                return "common_caption_53";
                        case COPY_TO_CLIPBOARD:
                                return "interface_label_400";
                        case SCREENSHOT_SAVED_TO_GALLERY:
                                return "sound_label_23";
                        case DATA_SENT:
                                return "authorization_label_81";
                        case RESTORE_EMAIL_SEND:
                                return "authorization_label_33";
                        case NEW_SETTINGS_RECEIVED:
                                return "interface_label_636";
                        case RESTORE_KEY_SEND:
                                return "authorization_label_78";
                        case NON_EXISTENT_EMAIL:
                                return "authorization_label_73";
                        case UNAUTHORIZED:
                        case UNAUTHORIZED_2:
                        case ERROR_WHEN_AUTHORIZING:
                                contacts.ShowSupport();
                                return "authorization_failure";
                        case DISABLED_USER_2:
                        case DISABLED_USER_3:
                        case DISABLED_USER:
                                contacts.ShowSupport();
                                return "interface_label_301";
                        case EMAIL_BOUNCES_LIMIT_2:
                        case EMAIL_BOUNCED_LIMIT_EXCEEDED:
                                return "common_caption_59";
                        case LICENSE_NOT_FOUND_2:
                        case LICENSE_NOT_FOUND:
                                contacts.ShowManagers();
                                return "authorization_label_103";
                        case UNAUTHORIZED_3:
                        case UNAUTHORIZED_4:
                        case WRONG_LICENSE_KEY:
                                contacts.ShowSupport();
                                return "authorization_label_86";
                        case NULL_POINTER_EXCEPTION:
                                return "authorization_6";
                        case USERNAME_NOT_FOUND_2_:
                        case USERNAME_NOT_FOUND:
                                return "authorization_label_101";
                        case EMAIL_SERVICE_EXCEPTION:
                                return "authorization_label_35";
                        case SQL_QUERY_EXCEPTION:
                                return "authorization_20";

// license exceptions ---
                         case NO_ACTIVE_LICENSE_2:
                         case NO_ACTIVE_LICENSE_3:
                         case NO_ACTIVE_LICENSE:
                            contacts.ShowSupport();
                            // License labels get the product suffix from GetLabelByProduct; with a
                            // product string "x" this returns "authorization_label_87_x".
                            return Instance.GetLabelByProduct("authorization_label_87");
                        case LICENSE_EXPIRED:
                                contacts.ShowSupport();
                                return "authorization_4";
                        case DEVICE_LIMIT_VIOLATION_2:
                        case DEVICE_LIMIT_VIOLATION:
                        case TOO_MANY_DEVICES:
                                contacts.ShowSupport();
                                return Instance.GetLabelByProduct("authorization_label_88");
                        case REWARD_TO_EARLY_2:
                        case REWARD_TO_EARLY:
                                return "authorization_label_45";
// exceptions end ---
                        case DATA_INTEGRITY_VIOLATION:
                        case USER_ALREADY_EXIST:
                        case USER_ALREADY_EXISTS_2:
                        case USER_ALREADY_EXISTS_3:
                        case USER_ALREADY_EXISTS:
                        case SQL_DUPLICATE_KEY_EXCEPTION_2:
                        case SQL_DUPLICATE_KEY_EXCEPTION_3:
                        case ALREADY_EXIST:
                                return "authorization_label_13";

// test licenses exceptions --
                        case ONLY_ONE_TEST_PERIOD_ALLOWED:
                                return "authorization_label_14";
                        case UNSUPPORTED_PRODUCT:
                                return "authorization_label_28";
// no master license 

                        case NO_MASTER_LICENSE_2:
                        case NO_MASTER_LICENSE:
                                contacts.ShowManagers();
                                    // Manager contacts are shown here rather than support, and the
                                    // label is product-specific.
                                    return Instance.GetLabelByProduct("authorization_label_84");
                        case MASTER_LICENSE_IS_REQUIRED:
                                return "authorization_19";
                        case BAD_REQUEST_3:
                        case BAD_REQUEST:
                                return "authorization_label_29";
                        case EXCEPTION:
                                return "authorization_18";
                        case VALUE_OK:
                                return SUCCESS_LABEL;
// team of license exceptions:
                        case DISABLED_DEVICE_2:
                        case DISABLED_DEVICE:
                                contacts.ShowSupport();
                                return "authorization_label_65";
// team of paybillingservice statuses:
                        case PURCHASE_PENDING_OR_CANCELED_2:
                        case PURCHASE_PENDING_OR_CANCELED:
                                return "interface_label_325";
                        case PURCHASE_YET_TO_BE_ACKNOWLEDGED:
                                return "interface_label_326";
                        case MISSING_GIFT_2:
                        case MISSING_GIFT:
                                return "authorization_label_59";
                        case ACCESS_IS_DENIED_2:
                        case ACCESS_IS_DENIED:
                                return "interface_label_357";
                        case RECORD_NOT_FOUND_2:
                        case RECORD_NOT_FOUND:
                                return "interface_label_358";
                        case PAYMENT_REQUIRED_2:
                        case PAYMENT_REQUIRED:
                                return "interface_label_884";
                        // can't find entity on the backend
                        case ENTITY_NOT_FOUND_2:
                        case ENTITY_NOT_FOUND:
                                return "object_missing";
                        // exception about internet connect
                        case STRING_CONNECTION_ERROR:
                                return "unprocessable_request";
                        case SCHEDULE_IN_THE_PAST:
                                return "interface_label_633";
                        case EMPTY_EMAIL:
                                return "authorization_label_34";
                        case INVALID_EMAIL:
                                return "authorization_label_46";
                        case WRONG_RESEARCH_STATUS_2:
                        case WRONG_RESEARCH_STATUS:
                                return "newcl_label_1497";
                        case NO_DLC_TO_PUBLISH_2:
                        case NO_DLC_TO_PUBLISH:
                                return "newcl_label_1498";
                        case DLC_NOT_FOUND_2:
                        case DLC_NOT_FOUND:
                                return "newcl_label_1499";

                        case "":
                                return "interface_label_370";
                        default:
                                return UNKNOWN_ERROR;
                }
        }
        
        /// <summary>
        /// Reads the tag group named "exceptionTypes_" plus the product string and parses each tag
        /// into an ExceptionByTags. Calling it again replaces the whole array. TagRepository and
        /// VersionController instances must be available by Start.
        /// </summary>
        protected void InitExceptionTextsByType()
        {
                exceptionsByServer = TagRepository.Instance.TagById("exceptionTypes_" + VersionController.Instance.ProductString).tags
                                                  .Select(exceptionText=> new ExceptionByTags(exceptionText)).ToArray();
        }
        
        #endregion

        #region Helpers
        /// <summary>
        /// type, errorId, labelID, hasProductName, showContacts, contacts - for exception.phase.
        /// </summary>
        class ExceptionByTags
        {
                public readonly ConnectionStatus.ExсeptionType type;
                public readonly string errorID;
                public readonly string labelID;
                public readonly bool hasProductName;
                public readonly bool showContacts;
                public readonly string contacts;
                
                /// <summary>
                /// Parses "type,errorID,labelID,hasProductName,showContacts,contacts", and missing
                /// columns fall back to UNKNOWN_ERROR, false or an empty string. For example,
                /// "Login,e1,lbl,true,true,managers" gives the Login type, errorID "e1", labelID
                /// "lbl" with the product suffix, and contacts shown with the managers flag. Null
                /// or empty input parses as a single empty column: Default type and UNKNOWN_ERROR
                /// for both IDs.
                /// </summary>
                public ExceptionByTags(string data)
                {
                        if (string.IsNullOrEmpty(data))
                        {
                                data = "";
                                Debug.Log("ExceptionText not correct, check server tags 'exeptionTypes'");
                        }

                        // Values are used untrimmed, so the tag must have no spaces around commas
                        // for the exact comparisons to match.
                        var dataLines = data.Split(',');

                        type = GetExceptionType(dataLines[0]);
                        errorID = dataLines.Length > 1 ?  dataLines[1]: UNKNOWN_ERROR;
                        hasProductName = dataLines.Length > 3 && dataLines[3].Equals(VALUE_TRUE);
                        // Must come after hasProductName, which decides whether GetLabel appends
                        // the product suffix; it also needs Instance to be set already.
                        labelID = dataLines.Length > 2 ?  Instance.GetLabel(dataLines[2], hasProductName) : UNKNOWN_ERROR;
                        showContacts = dataLines.Length > 4 && dataLines[4].Equals(VALUE_TRUE);
                        // The contacts column is read only when showContacts is true; otherwise it
                        // stays empty.
                        contacts = showContacts && dataLines.Length > 5 ? dataLines[5] : "";
                }
        }
        
        /// <summary>
        /// Selects which server entries apply in ConvertErrorToMessage; the built-in switch ignores
        /// it.
        /// </summary>
        public enum ExсeptionType
        {
                Default,
                Login,
                RestoreKey
        }

        /// <summary>
        /// Any first-column value other than the two listed, including an empty one, becomes
        /// Default.
        /// </summary>
        static ExсeptionType GetExceptionType(string type)
        {
                switch (type)
                {
                        case "Login":
                                return ExсeptionType.Login;
                        case RESTORE_KEY:
                                return ExсeptionType.RestoreKey;
                        default:
                                return ExсeptionType.Default;
                }
        }
        
        /// <summary>
        /// Returns the tag's label unchanged, or with the product suffix when the entry is flagged.
        /// </summary>
        string GetLabel(string data, bool hasProductName)
        {
                if (!hasProductName)
                {
                        return data;
                }

                return Instance.GetLabelByProduct(data);
        }

        /// <summary>
        /// Appends "_" and the product string when one is set; for example, "lbl" with product "x"
        /// becomes "lbl_x". With no product string, the label is returned as is.
        /// </summary>
        string GetLabelByProduct(string label)
        {
                return string.IsNullOrEmpty(VersionController.Instance.ProductString) ? label : label + "_" + VersionController.Instance.ProductString;
        }

        /// <summary>
        /// Adds 0.01 per character beyond 100: a 99-character label adds 0 and a 150-character
        /// label adds 0.5.
        /// </summary>
        float GetAdditionalTimeForLongText(string text)
        {
                if (text.Length < 100)
                {
                        return 0;
                }
                else
                {
                        return (text.Length - 100) * 0.01f;
                }
        }

        /// <summary>
        /// True for both the class-name form and the code form of the bounce-limit error; any other
        /// string, including null, gives false.
        /// </summary>
        public static bool SendingLimitExceeded(string error)
        {
                if (error == AUTH_EMAIL_BOUNCES_LIMIT_EXCEEDED_EXCEPTION 
                    || error == EMAIL_BOUNCED_LIMIT_EXCEEDED)
                {
                        return true;
                }

                return false;
        }

        /// <summary>
        /// True for both the class-name form and the code form of the user-already-exists error,
        /// and false otherwise.
        /// </summary>
        public static bool TryingRegistrationOnBlockedUser(string error)
        {
                if (error == AUTH_USER_ALREADY_EXISTS_EXCEPTION
                    || error == USER_ALREADY_EXISTS)
                {
                        return true;
                }

                return false;
        }

        /// <summary>
        /// True for both the class-name form and the code form of the disabled-user error, and
        /// false otherwise.
        /// </summary>
        public static bool CheckDisabledUser(string error)
        {
                if (error == AUTH_DISABLED_USER_EXCEPTION 
                    || error == DISABLED_USER)
                {
                        return true;
                }

                return false;
        }

        /// <summary>
        /// Opens the support contacts directly, outside any error mapping.
        /// </summary>
        public void ShowSupportContacts()
        {
                contacts.ShowSupport();
        }

        public void HideContacts()
        {
                contacts.Hide();
        }
        #endregion
}
