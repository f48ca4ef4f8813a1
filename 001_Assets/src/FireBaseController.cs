/*
 * Connects the game to Firebase. After the dependency check it enables analytics and subscribes to
 * push-token and push-message events. Every Firestore read or listener first signs in with a
 * custom token fetched from the game server. Settings documents, keyed by the offline-license
 * username, are filtered by required fields, server time and hardware id before being passed to
 * SettingsController. Course documents, keyed by class id, push lesson changes into PupilsManager.
 * Awake disables the component, and Unity calls Start only on an enabled component, so the
 * Firebase setup in Start runs only if something enables it later.
 */
using Firebase;
using Firebase.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Firebase.Auth;
using Firebase.Extensions;
using Firebase.Firestore;
using Newtonsoft.Json;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using UniRx.Async;

public class FireBaseController : MonoBehaviour
{
    public static FireBaseController Instance { get; private set; }
    FirebaseApp FirebaseAppInstance;
    /// <summary>
    /// Firestore collection and field names that the snapshot handlers below read.
    /// </summary>
    private const string SCHEDULE_COLLECTION = "courses";
    private const string SETTINGS = "settings";
    private const string SAVE = "save";
    private const string HARDWARES = "hardware";
    private const string SERVER_TIME = "serverTime";
    private const string LESSON = "lesson";
    private const string TIME = "time";
    
    //fb tokens endpoints
    private const string GET_TOKEN_URL = "/game/subscriptions/token";
    private const string SEND_TOKEN_ANDROID = "/game/android/token";
    private const string SEND_TOKEN_IOS = "/game/ios/token";
    
    
    //fb message event key
    private const string EVENT_KEY = "event";
    //value of event key, when a new lesson has arrived
    private const string NEW_LESSON_EVENT_VALUE = "scheduled";
    //key for class where new lesson 
    private const string CLASS_KEY = "class";
    
    /// <summary>
    /// Set when the first settings snapshot arrives, not when the listener is registered; after
    /// that, LinkToSettingsChanges returns at once.
    /// </summary>
    private bool subscribedToSettings;

    /// <summary>
    /// The first instance becomes Instance. A later instance replaces it only when
    /// PreloaderContent.outOfAccount is set, and otherwise destroys its own GameObject.
    /// </summary>
    private void Awake()
    {
        
        Debug.Log("Firebase not supported. FireBaseController disabled");
        enabled = false;
        if (Instance != null)
        {
            if (PreloaderContent.outOfAccount)
            {
                Instance = this; 
                return;
            }
            
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
    }

    void Start()
    {
        // FirebaseAppInstance is assigned and the messaging handlers are hooked only when the
        // dependency status is Available. Every auth and Firestore call below uses
        // FirebaseAppInstance.
        FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
        {
            var dependencyStatus = task.Result;
            Debug.Log("Init Firebase functions: "+dependencyStatus);
            if (dependencyStatus == DependencyStatus.Available)
            {
                Firebase.Analytics.FirebaseAnalytics.SetAnalyticsCollectionEnabled(true);
                FirebaseAppInstance = FirebaseApp.DefaultInstance;

                FirebaseMessaging.TokenReceived += OnTokenReceived;
                FirebaseMessaging.MessageReceived += OnMessageReceived;
            }
            else
            {
                Debug.LogError(
                    $"Could not resolve all Firebase dependencies: {dependencyStatus}");
            }
        });
    }

    /// <summary>
    /// Awaits a GET to the token endpoint. The success callback stores response.data. On error the
    /// details are logged and the initial empty string is returned.
    /// </summary>
    private async UniTask<string> GetToken()
    {
        string token = "";
        await Statistics.statistics.SendInThreadPoolWithAwaiting(new Statistics.ApiCall<StringDataResponse>(GET_TOKEN_URL, Statistics.HttpMethod.GET,
            response => token = response.data,
            (response, status) => Debug.LogError(response.details)));
        return token;
    }


    /// <summary>
    /// Being async void, callers cannot await it. They learn of success only through successAuth,
    /// which runs only when the custom-token sign-in neither faults nor is cancelled; those two
    /// cases are logged and the callback is skipped.
    /// </summary>
    async void AuthWithToken(Action successAuth)
    {
        var auth = FirebaseAuth.GetAuth(FirebaseAppInstance);

        var token = await GetToken();

        auth.SignInWithCustomTokenAsync(token).ContinueWith(task => {
            if (task.IsCanceled) {
                Debug.LogError("SignInWithCustomTokenAsync was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                Debug.LogError("SignInWithCustomTokenAsync encountered an error: " + task.Exception);
                return;
            }
          
            successAuth?.Invoke();
        });

    }

    /// <summary>
    /// Returns true when the document has no hardware field, when the field is not a
    /// List&lt;object&gt;, or when the list is empty. Otherwise it returns true only if the list
    /// holds this device's HardwareId. Example: ["a","b"] with id "c" gives false.
    /// Cast&lt;string&gt; requires every element to be a string.
    /// </summary>
    private bool CheckMyHardWareInRes(Dictionary<string, object> response)
    {
        if (!response.ContainsKey(HARDWARES) || !(response[HARDWARES] is List<object>))
        {
            return true;
        }

        var hardwareList = ((List<object>) response[HARDWARES]).Cast<string>().ToList();
        return hardwareList.Count == 0 || hardwareList.Contains(Authorization.AuthorizationController.HardwareId);
    }
    
    /// <summary>
    /// Subscribes once to live changes of this user's settings document. Each snapshot must pass
    /// the field, server-time and hardware checks before it reaches
    /// SettingsController.TryUpdateSettings.
    /// </summary>
    public void LinkToSettingsChanges()
    {
        if (subscribedToSettings)
        {
            return;
        }
        AuthWithToken(() =>
        {
            DocumentReference docRef = FirebaseFirestore
                .GetInstance(FirebaseAppInstance)
                .Collection(SETTINGS)
                .Document(Authorization.OfflineLicenseController.Username);

            // Listen to snapshot events.
            docRef.Listen(snapshot =>
            {
                subscribedToSettings = true;
                
                if (snapshot.Exists)
                {
                    var response = snapshot.ToDictionary();
                    // A document lacking either the settings or the save field is ignored.
                    if (!response.ContainsKey(SETTINGS) || !response.ContainsKey(SAVE))
                    {
                        return;
                    }

                    // Snapshots older than the locally stored server time are dropped, while equal
                    // times pass. Example: a snapshot at 100 against a local 120 is skipped. The
                    // value is cast directly to long, so the field must be stored as an integer.
                    if (response.ContainsKey(SERVER_TIME) && (long) response[SERVER_TIME] < SettingsController.GameSettings.serverTime)
                    {
                        return;
                    }
                    
                    var valid = CheckMyHardWareInRes(response);
                    
                    if (!valid)
                    {
                        Debug.Log("My hardware not found in new snapshot");
                        return;
                    }
                    
                    // A document without serverTime is forwarded with 0.
                    var serverTime = response.ContainsKey(SERVER_TIME) ? (long)response[SERVER_TIME] : 0;
                    SettingsController.Instance.TryUpdateSettings(new DefferedSettingsData((string)response[SETTINGS], (string)response[SAVE], serverTime));
                    
         
                }
            });
        });
    }

    /// <summary>
    /// One-off read of this user's settings document after sign-in. Unlike the listener, it does no
    /// server-time comparison and always forwards 0 as the server time. It logs every field before
    /// forwarding.
    /// </summary>
    public void GetSettingsFromFireStore()
    {
        AuthWithToken(async () =>
        {
            var firestore = FirebaseFirestore.GetInstance(FirebaseAppInstance);
            
            DocumentReference docRef = firestore.Collection(SETTINGS).Document(Authorization.OfflineLicenseController.Username);

            DocumentSnapshot snapshot = await docRef.GetSnapshotAsync(Source.Default);;
            if (snapshot.Exists)
            {
                Dictionary<string, object> response = snapshot.ToDictionary();
                if (!response.ContainsKey(SETTINGS) || !response.ContainsKey(SAVE))
                {
                    return;
                }
                
                var valid = CheckMyHardWareInRes(response);

                if (!valid)
                {
                    Debug.Log("My hardware not found in new snapshot");
                    return;
                }
                
                
                
                foreach (KeyValuePair<string, object> pair in response) {
                    Debug.Log(String.Format("{0}: {1}", pair.Key, pair.Value));
                }
                    
                SettingsController.Instance.TryUpdateSettings(new DefferedSettingsData((string)response[SETTINGS], (string)response[SAVE], 0));
            } else {
                Debug.Log(String.Format("Document {0} does not exist!", snapshot.Id));
            }
        });
    }

    /// <summary>
    /// Registers one listener per class id, all sharing the linked flag. While linked is true,
    /// existing snapshots are swallowed, and a snapshot whose class id equals the array's last
    /// element clears the flag. After that, every listener forwards its updates. Example: classes
    /// [5,7] ignore the initial snapshots until one arrives from 7; later changes from either class
    /// update lessons. An empty array registers nothing.
    /// </summary>
    public void LinkToScheduleChanges(long[] classes)
    {
        bool linked = true;
        
        AuthWithToken(() =>
        {
            foreach (var classId in classes)
            {

                var firestore = FirebaseFirestore.GetInstance(FirebaseAppInstance);         
            
                DocumentReference docRef = firestore.Collection(SCHEDULE_COLLECTION).Document(classId.ToString());

                // Listen to snapshot events.
                docRef.Listen(snapshot =>
                {
                    
                    if (snapshot.Exists)
                    {
                        
                        if (linked)
                        {
                            if (classId == classes.Last())
                            {
                                linked = false;
                            }
                                
                            return;
                        }
                        
                        var response =snapshot.ToDictionary();
                        // Only documents carrying both lesson and time fields update a lesson. The
                        // document id is parsed back into the class id, and the callback rebuilds
                        // the lesson notification once the update completes.
                        if (response.ContainsKey(LESSON) && response.ContainsKey(TIME))
                        {
                            PupilsManager.Instance.UpdateLessonFromFirebase((long)response[LESSON], Convert.ToInt64(snapshot.Id), (string)response[TIME], () =>
                            {
                                ContentController.Instance.RebuildLessonNotification();
                            });
                        }
                    }
                });
            }
        });
    }

    /// <summary>
    /// Reads each class document in turn, awaiting each read before the next. It only logs the
    /// document id and whether it exists; no data is forwarded.
    /// </summary>
    public void GetScheduleChanges(IEnumerable<long> classes)
    {
        AuthWithToken(async () =>
        {
            var firestore = FirebaseFirestore.GetInstance(FirebaseAppInstance);

            foreach (var classId in classes)
            {

                DocumentReference docRef = firestore.Collection(SCHEDULE_COLLECTION).Document(classId.ToString());

                Debug.Log("Try linked to firestore schedule doc. classId: " + classId);

                DocumentSnapshot snap = await docRef.GetSnapshotAsync(Source.Default);

                Debug.Log($"Document data for {snap.Id} document:");
                Debug.Log("Snapshot Exists = "+snap.Exists);
                
            }
        });
    }

    /// <summary>
    /// Sends the token only after the internet check reports a connection. It posts {token} as
    /// JSON, and a failed request shows a red message converted from the error details.
    /// </summary>
    public void SendTokenToServer(string token)
    {
        InternetChecker.CheckInternetWithCallback((internetConnect)=>
        {
            if (!internetConnect)
            {
                Debug.LogError("Not internet connection. Not send token");
                return;
            }
            
            //endpoint has blank name cause requestPath doesn't end with '/'
            var endpoint = "";
            Statistics.statistics.SendInThreadPool(new Statistics.ApiCall<BaseResponse>(endpoint, Statistics.HttpMethod.POST,
                    JsonUtility.ToJson(new TokenRequest{token = token}), (response)=>
                {
                    Debug.Log("Success send firebase token. Response: " + response.value);
                }, (response, status) =>
                {
                    LoadingProgress.instance.RedProgramMessageShow(ConnectionStatus.ConvertErrorToMessage(response.details));
                }));
        }, null);
    }
    
    /// <summary>
    /// Firebase raises this on token registration or refresh; the token goes straight to
    /// SendTokenToServer.
    /// </summary>
    public void OnTokenReceived(object Sender, TokenReceivedEventArgs token)
    {
        Debug.Log("Received Registration Token");
        SendTokenToServer(token.Token);
    }
    
    /// <summary>
    /// Logs every data pair. A "scheduled" event that carries a class key triggers a schedule
    /// refresh for that class.
    /// </summary>
    public void OnMessageReceived(object Sender, MessageReceivedEventArgs messageObj)
    {
        var message = messageObj.Message;
        
        Debug.Log("Received new message from: " + message.From);

        foreach (var data in message.Data)
        {
            Debug.Log("Message data. Key: "+data.Key+" Value: "+data.Value);
        }

        if (message.Data.ContainsKey(EVENT_KEY) && message.Data[EVENT_KEY] ==
            NEW_LESSON_EVENT_VALUE && message.Data.ContainsKey(CLASS_KEY))
        {
            // long.Parse throws on a class value that is not a whole number.
            PupilsManager.Instance.UpdateScheduleAfterFBMessage(long.Parse(message.Data[CLASS_KEY]));
        }
    }
}
