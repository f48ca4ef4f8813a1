/*
 * Defines the response and data types exchanged with the server, and ResponseParser, which routes
 * a raw response string to callbacks. Parse first screens the raw text for an empty reply,
 * user-not-found, user-disabled and connection-error replies. It then deserializes the text and
 * checks its details for a disabled user or an email limit. Last, it calls ok when value equals
 * "ok" and noOk otherwise. Lesson responses are built by hand from a JObject and get their data
 * only when value is "ok". LocalLicenseRecord keeps the license and auth together as encrypted
 * JSON and falls back to an empty license when reading it fails.
 */
using Authorization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

/// <summary>
/// value carries the outcome: "ok" (ResponseParser.SERVER_RETURN_OK) means success, and
/// BAD_RESPONSE marks failures built on the client. details holds the accompanying message.
/// </summary>
[Serializable]
public class BaseResponse
{
    public const string BAD_RESPONSE = "bad response";
    public const string DEFAULT_RESPONSE = "default response";
    public String value;
    public String details;
    public Int32 delay;
}

public class StringDataResponse : BaseResponse
{
    public String data;
}

public class BaseResponse<T> : BaseResponse
{
    public T data;

    public static BaseResponse<T> Wrap(T data, String value, String details)
    {
        return new BaseResponse<T>() { data = data, value = value, details = details };
    }

    /// <summary>
    /// Builds a success response locally; IsOk accepts it because value is set to "ok".
    /// </summary>
    public static BaseResponse<T> WrapOk(T data)
    {
        return Wrap(data, ResponseParser.SERVER_RETURN_OK, DEFAULT_RESPONSE);
    }

    public static BaseResponse<T> WrapNoOk(T data)
    {
        return Wrap(data, BAD_RESPONSE, DEFAULT_RESPONSE);
    }
}

public class LocalLicenseRecord
{
    public License license;

    public AuthResponse auth;

    /// <summary>
    /// Serializes the whole record and encrypts the result. JsonIgnore keeps this property out of
    /// that JSON; without it, serializing would call this getter again and recurse without end.
    /// </summary>
    [JsonIgnore]
    public String Encrypted
    {
        get
        {
            return Encryptor.Encrypt(JsonConvert.SerializeObject(this), true);
        }
    }

    /// <summary>
    /// Only the license is set; auth stays null.
    /// </summary>
    public static LocalLicenseRecord EmptyLicense()
    {
        return new LocalLicenseRecord()
        {
            license = License.EMPTY_LICENSE
        };
    }

    /// <summary>
    /// Copies the server fields into new License and AuthResponse objects. A null response.license
    /// or response.auth throws NullReferenceException.
    /// </summary>
    public static LocalLicenseRecord Convert(LicenseRecordResponse response)
    {
        return new LocalLicenseRecord()
        {
            license = new License(
                response.license.product,
                response.license.ttl,
                response.license.hardwareId,
                response.license.master,
                response.license.expired),

            auth = new AuthResponse(
                response.auth.token,
                response.auth.refreshToken,
                response.auth.verificationRequired,
                response.auth.bounced,
                response.auth.bounceCount)
        };
    }

    /// <summary>
    /// Any failure to decrypt or deserialize returns EmptyLicense instead of throwing, so corrupt
    /// stored data reads as no license.
    /// </summary>
    public static LocalLicenseRecord Decrypt(String data)
    {
        try
        {
            return JsonConvert.DeserializeObject<LocalLicenseRecord>(Encryptor.Decrypt(data, true));
        }
        catch (Exception)
        {
            return EmptyLicense();
        }
    }
}

[Serializable]
public class PurchaseResponce : BaseResponse
{
    public List<Pair> speeches;
    public List<Pair> images;
}

public class PurchaseMapResponse : BaseResponse
{
    /// <summary>
    /// Maps each string key to its own lists of speech and image pairs.
    /// </summary>
    public Dictionary<String, PurchaseSpeechesImages> content;
}
public class PurchaseSpeechesImages
{
    public List<Pair> speeches;
    public List<Pair> images;
}

public static class ResponseParser
{
    private const String CONNECTION_ERROR = "connection error";
    private const String USER_NOT_FOUND = "User not found";
    private const String USER_IS_DISABLED = "User is disabled";
    public const String SERVER_RETURN_OK = "ok";

    public enum BadResponseStatus
    {
        ResponseCorrect,
        IsNullOrEmpty,
        UserNotFound,
        UserDisabled,
        ConnectionError,
        IsEmailBlocked,
        UnexpectedError,
        WebException,
        IOException
    }

    /// <summary>
    /// Null, whitespace and the literal texts "null" and "0" count as empty. Example: "  " and
    /// "null" are empty, but "00" is not.
    /// </summary>
    public static Boolean ResponseNullOrEmpty(String response)
    {
        return String.IsNullOrWhiteSpace(response) || response == "null" || response == "0";
    }

    private static Boolean UserNotFound(String response)
    {
        return response == USER_NOT_FOUND;
    }

    private static Boolean UserDisabled(String response)
    {
        return response == USER_IS_DISABLED;
    }

    /// <summary>
    /// Exact, case-sensitive comparison, so "OK" is not treated as success.
    /// </summary>
    private static Boolean IsOk<T>(this T response) where T : BaseResponse
    {
        return response.value == SERVER_RETURN_OK;
    }

    private static Boolean IsEmailBlocked<T>(T response) where T : BaseResponse
    {
        return ConnectionStatus.SendingLimitExceeded(response.details);
    }

    private static Boolean IsUserDisabledException<T>(T response) where T : BaseResponse
    {
        return ConnectionStatus.CheckDisabledUser(response.details);
    }

    /// <summary>
    /// Any exception from parse becomes a BAD_RESPONSE whose details hold the exception message.
    /// Parse then passes it on to noOk instead of throwing.
    /// </summary>
    private static T DecodeResponse<T>(String res, Func<String, T> parse) where T : BaseResponse, new()
    {
        try
        {
            return parse(res);
        }
        catch (Exception e)
        {
            return GetBadResponse<T>(e);
        }
    }

    /// <summary>
    /// Uses Newtonsoft's JsonConvert.DeserializeObject as the parser.
    /// </summary>
    public static void Parse<T>(String response, Action<ResponseParser.BadResponseStatus> badResponseCallback, Action<T> ok, Action<T> noOk) where T : BaseResponse, new()
    {
        Parse<T>(response, badResponseCallback, JsonConvert.DeserializeObject<T>, ok, noOk);
    }

    /// <summary>
    /// On every path exactly one of badResponseCallback, noOk or ok is invoked, and each may be
    /// null. The raw-text checks run before any parsing; the disabled-user and email-limit checks
    /// run on the parsed details before value is looked at.
    /// </summary>
    public static void Parse<T>(String response, Action<ResponseParser.BadResponseStatus> badResponseCallback, Func<String, T> parse, Action<T> ok, Action<T> noOk) where T : BaseResponse, new()
    {
        if (CheckBadResponse(response, badResponseCallback))
        {
            return;
        }

        var res = DecodeResponse(response, parse);

        // Unlike the disabled-user case in CheckBadResponse, this path does not block licenses
        // before showing the message.
        if (IsUserDisabledException(res))
        {
            LoadingProgress.instance.ShowUserBlockedMessage();
            ConnectionStatus.Instance.ShowSupportContacts();
            noOk?.Invoke(res);

            return;
        }

        if (IsEmailBlocked(res))
        {
            // Needs EventProcessor.Instance to exist, because the event is logged through it.
            EventProcessor.Instance.AddEvent(UserEventType.EventType.BlockingUserForLimitEmail);
            ConnectionStatus.Instance.ShowSupportContacts();
            noOk?.Invoke(res);

            return;
        }

        if (res.IsOk())
        {
            ok?.Invoke(res);

        }
        else
        {
            noOk?.Invoke(res);
        }
    }

    public static T GetDefaultOkResponse<T>() where T : BaseResponse, new()
    {
        return new T
        {
            value = SERVER_RETURN_OK,
            details = BaseResponse.DEFAULT_RESPONSE
        };
    }

    private static T GetBadResponse<T>(Exception error) where T : BaseResponse, new()
    {
        return new T
        {
            value = BaseResponse.BAD_RESPONSE,
            details = error.Message
        };
    }

    /// <summary>
    /// details carry the status as converted by ToStringEnum.
    /// </summary>
    public static T GetBadResponse<T>(BadResponseStatus status) where T : BaseResponse, new()
    {
        return new T
        {
            value = BaseResponse.BAD_RESPONSE,
            details = status.ToStringEnum()
        };
    }

    public static T GetWrongBadResponse<T>() where T : BaseResponse, new()
    {
        return new T
        {
            value = BaseResponse.BAD_RESPONSE,
            details = "Unexpected error during request execution or response processing"
        };
    }

    public static T GetWebExceptionResponse<T>() where T : BaseResponse, new()
    {
        return new T
        {
            value = BaseResponse.BAD_RESPONSE,
            details = "WebException during request execution"
        };
    }

    /// <summary>
    /// Checks the raw text before any JSON parsing: exact matches for the two user messages and a
    /// substring match for the connection error. Returns true when the response has been fully
    /// handled here. Example: a body containing "connection error" anywhere shows the
    /// unreachable-server message and reports ConnectionError. The empty check comes first, which
    /// keeps Contains from running on null.
    /// </summary>
    private static Boolean CheckBadResponse(String response, Action<BadResponseStatus> badResponseCallback)
    {
        if (ResponseNullOrEmpty(response))
        {
            badResponseCallback?.Invoke(BadResponseStatus.IsNullOrEmpty);

            return true;
        }

        if (UserNotFound(response))
        {
            // Licenses are blocked before the callback runs and before the messages are shown.
            AuthorizationController.Instance.BlockLicenses();

            badResponseCallback?.Invoke(BadResponseStatus.UserNotFound);

            LoadingProgress.instance.ShowUserBlockedMessage();
            ConnectionStatus.Instance.ShowSupportContacts();

            return true;
        }

        if (UserDisabled(response))
        {
            AuthorizationController.Instance.BlockLicenses();

            badResponseCallback?.Invoke(BadResponseStatus.UserDisabled);

            LoadingProgress.instance.ShowUserBlockedMessage();

            ConnectionStatus.Instance.ShowSupportContacts();

            return true;
        }

        if (response.Contains(CONNECTION_ERROR))
        {
            LoadingProgress.instance.ShowServerUnreachable();

            badResponseCallback?.Invoke(BadResponseStatus.ConnectionError);

            return true;
        }

        return false;
    }
}

[Serializable]
public class RewardResponse : BaseResponse
{
    public String npcId;

    public QuestData quest;

    [JsonIgnore]
    public QuestData Quest
    {
        get
        {
            return quest;
        }
    }

    public Rewards[] rewards;
    public Int32 coolDown;
}

public class SaveLessonResponse : BaseResponse
{
    internal LessonResponseData data;

    /// <summary>
    /// Reads the fields from the JObject by hand. data is parsed only when value is "ok"; otherwise
    /// it stays null, even if the JSON carries data.
    /// </summary>
    public SaveLessonResponse(JObject jLessonResponceObj)
    {
        value = jLessonResponceObj.Value<String>("value");
        details = jLessonResponceObj.Value<String>("details");
        delay = jLessonResponceObj.Value<Int32>("delay");
        data = value == ResponseParser.SERVER_RETURN_OK ? new LessonResponseData(jLessonResponceObj.Value<JToken>("data")) : null;
    }

    public SaveLessonResponse()
    {
    }

    public LessonResponseData Data { get { return data; } }

}

public class SaveMediaLessonResponse : BaseResponse
{
    internal MediaLessonResponseData data;

    public SaveMediaLessonResponse(JObject jLessonResponceObj)
    {
        value = jLessonResponceObj.Value<String>("value");
        details = jLessonResponceObj.Value<String>("details");
        delay = jLessonResponceObj.Value<Int32>("delay");
        data = value == ResponseParser.SERVER_RETURN_OK ? new MediaLessonResponseData(jLessonResponceObj.Value<JToken>("data")) : null;
    }

    public SaveMediaLessonResponse()
    {
    }
}

public class ArrayLessonResponse : BaseResponse
{
    public List<LessonResponseData> data;

    public ArrayLessonResponse(JObject jLessonResponseObj)
    {
        value = jLessonResponseObj.Value<String>("value");
        details = jLessonResponseObj.Value<String>("details");
        delay = jLessonResponseObj.Value<Int32>("delay");
        // When value is "ok" and a "data" key is present, each array element becomes a
        // LessonResponseData. In every other case data is an empty list, not null.
        data = value == ResponseParser.SERVER_RETURN_OK && jLessonResponseObj.ContainsKey("data") ? jLessonResponseObj.Value<JArray>("data").Select(lessonResponse => new LessonResponseData(lessonResponse)).ToList() :
        // если будем сохранять, то при создании урока  data.Count==0 а не null (как с сервера)
             new List<LessonResponseData>();
    }

    public ArrayLessonResponse()
    {
    }
}

public class MediaLessonResponseData : BaseLessonResponseData
{
    public MediaCardsAppLessonData content;

    public MediaLessonResponseData(JToken jLessonResponseObj) : base(jLessonResponseObj)
    {
        // content is built only when the JSON holds a "content" object; otherwise it stays null.
        if (jLessonResponseObj.Value<JObject>("content") != null)
            content = new MediaCardsAppLessonData(jLessonResponseObj.Value<JObject>("content"));
    }
}

public class LessonResponseData : BaseLessonResponseData
{
    public CardsAppLessonData content;

    public static LessonResponseData CreateNewLesson()
    {
        return new LessonResponseData();
    }

    /// <summary>
    /// A new lesson gets fresh content from CardsAppLessonData.CreateNewLesson, while every
    /// metadata field keeps its default.
    /// </summary>
    public LessonResponseData()
    {
        content = CardsAppLessonData.CreateNewLesson();
    }

    /// <summary>
    /// Takes the id from the content, blanks the metadata and stamps checkedTime from
    /// TimeChecker.customDateTime.
    /// </summary>
    public LessonResponseData(CardsAppLessonData content)
    {
        id = content.Id;
        author = "";
        school = "";
        updated = "";
        personal = false;
        origin = "";
        forks = 0;
        views = 0;
        checkedTime = TimeChecker.customDateTime;
        this.content = content;
    }

    /// <summary>
    /// Newtonsoft uses this constructor when deserializing and matches its parameters to JSON
    /// properties by name.
    /// </summary>
    [JsonConstructor]
    public LessonResponseData(Int64 id, String author, String school, String updated, Boolean personal, String origin, Int32 forks, Int32 views,
        DateTime checkedTime, CardsAppLessonData content)
    {
        this.id = id;
        this.author = author;
        this.school = school;
        this.updated = updated;
        this.personal = personal;
        this.origin = origin;
        this.forks = forks;
        this.views = views;
        this.checkedTime = checkedTime;
        this.content = content;
    }

    public LessonResponseData(JToken jLessonResponseObj) : base(jLessonResponseObj)
    {
        if (jLessonResponseObj.Value<JObject>("content") != null)
            content = new CardsAppLessonData(jLessonResponseObj.Value<JObject>("content"));
    }

    /// <summary>
    /// Copies the metadata and rebuilds the content through CardsAppLessonData(content, id), using
    /// the source's id.
    /// </summary>
    public LessonResponseData(LessonResponseData newData)
    {
        id = newData.id;
        author = newData.author;
        school = newData.school;
        updated = newData.updated;
        personal = newData.personal;
        origin = newData.origin;
        forks = newData.forks;
        views = newData.views;
        checkedTime = newData.checkedTime;
        content = new CardsAppLessonData(newData.content, newData.id);
    }

    /// <summary>
    /// Converts media lesson data into card lesson data in the same way, rebuilding the content
    /// from the media content and the source id.
    /// </summary>
    public LessonResponseData(MediaLessonResponseData newData)
    {
        id = newData.id;
        author = newData.author;
        school = newData.school;
        updated = newData.updated;
        personal = newData.personal;
        origin = newData.origin;
        forks = newData.forks;
        views = newData.views;
        checkedTime = newData.checkedTime;
        content = new CardsAppLessonData(newData.content, newData.id);
    }

    public static LessonResponseData FromHddData(Int64 id, CardsAppLessonData content)
    {
        return new LessonResponseData(id, "", "", "", false, "", 0, 0, TimeChecker.customDateTime, content);
    }

    /// <summary>
    /// Keeps the record id and the content id in step; content must not be null.
    /// </summary>
    public void SetId(Int64 newId)
    {
        id = newId;
        content.SetId(newId);
    }

    public void SetPersonal(Boolean personal)
    {
        this.personal = personal;
    }
}

public class SaveLessonRequest
{
    public CardsAppLessonData content;
    public Boolean personal;

    [JsonConstructor]
    public SaveLessonRequest(CardsAppLessonData lesson, Boolean personal)
    {
        content = lesson;
        this.personal = personal;
    }

    public SaveLessonRequest()
    {
    }
}

public class UserDataResponse
{
    public String username;
    public String worker;
    public HashSet<String> roles;
}

[Serializable]
public class UsernameResponse : BaseResponse
{
    public String username;
}
