/*
 * Switches the game window between borderless full screen and a window sized to the screen work
 * area. After each switch it raises OnWindowsModeUpdated 0.2 s later in real time. It also
 * intercepts quit requests from authorized users and runs a shutdown sequence before it lets the
 * quit go through. Awake applies the saved mode and follows later changes from SettingsController.
 */
using Authorization;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Assets.Scripts.Naurasha;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WindowSettings : MonoBehaviour
{
    public static WindowSettings Instance { get; private set; }

    [SerializeField]
    private GameObject blocker;

    /// <summary>
    /// Becomes true after the shutdown sequence finishes or through AllowQuit, and after that quit
    /// requests are accepted.
    /// </summary>
    private bool canQuit;
    /// <summary>
    /// Becomes true once a shutdown has begun, so repeated quit requests are refused while it runs.
    /// </summary>
    private bool startedQuit;


    private const int TITLEBAR_HEIGHT = 32;

    private const string MAIN_SCENE = "Main";
    private const string MISSION_SCENE = "Mission";

    private const string APP_TITLE_LABEL = "name_label_1";

    [DllImport("user32.dll", EntryPoint = "FindWindow")]
    public static extern IntPtr FindWindow(System.String className, System.String windowName);

    [DllImport("User32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int SendMessage(IntPtr hWnd, uint uMsg, IntPtr wParam, IntPtr lParam);

    public static Action OnWindowsModeUpdated = () => { };
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            if (PreloaderContent.outOfAccount)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                return;
            }
        }

        // A handler that returns false from wantsToQuit cancels the quit.
        Application.wantsToQuit += ApplicationTriesToQuit;
        
        SettingsController.Instance.UpdateScreenMode += UpdateScreenMode;
        if (PlayerSettings.GetWindowModeState())
            GoToWindowMode();
        else
            GoToFullScreen();
    }
    
    public void GoToFullScreen()
    {
        Debug.LogError("Set mode: FullScreenWindow");
        var DisplayInfo = Screen.mainWindowDisplayInfo;
        Screen.SetResolution(DisplayInfo.width, DisplayInfo.height, FullScreenMode.FullScreenWindow);
        
        StartCoroutine(WaitAndNotifyWindowModeUpdate());
    }
    
    public void GoToWindowMode()
    {
        Debug.LogError("Set mode: Window");

        var DisplayInfo = Screen.mainWindowDisplayInfo;
        Debug.Log($"was {DisplayInfo.width}x{DisplayInfo.height}");
        // Leaves room for the title bar, so a 1040-pixel-high work area gives a 1008-pixel window.
        var height = DisplayInfo.workArea.height - TITLEBAR_HEIGHT;
        Debug.Log($"new {DisplayInfo.width}x{height}");

        Screen.SetResolution(DisplayInfo.workArea.width, height, false);
        SetWindowTitle(LanguageControl.languagecontrol.GetbyIndex(APP_TITLE_LABEL));

        DisplayInfo = Screen.mainWindowDisplayInfo;
        // Reads the display info again after the resize and keeps the window at its current
        // position.
        Screen.MoveMainWindowTo(ref DisplayInfo, Screen.mainWindowPosition);
        Debug.Log("MoveMainWindowTo: " + $"w {Screen.mainWindowDisplayInfo.width} " +
                  $"h {Screen.mainWindowDisplayInfo.height} " +
                  $"x {Screen.mainWindowPosition.x}" +
                  $"y {Screen.mainWindowPosition.y}");
        
        StartCoroutine(WaitAndNotifyWindowModeUpdate());
    }

    private const float WAIT_BEFORE_NOTIFY = 0.2f;

    private IEnumerator WaitAndNotifyWindowModeUpdate() {
        // Real time is used so the notice still fires while the game is paused at time scale 0.
        yield return new WaitForSecondsRealtime(WAIT_BEFORE_NOTIFY);
        OnWindowsModeUpdated();
    }

    public void StartExitViaMainMenu()
    {
        startedQuit = true;
        blocker.SetActive(true);
    }

    public void AllowQuit()
    {
        canQuit = true;
    }

    /// <summary>
    /// If not authorized, quit at once. If canQuit is set, quit. If no shutdown has started, start
    /// one and cancel. If a shutdown is running but not finished, cancel.
    /// </summary>
    private bool ApplicationTriesToQuit()
    {
        if (!AuthorizationController.Instance.IsAuthorized)
            return true;

        if (canQuit || !startedQuit)
        {
            if (!canQuit)
            {
                StartCoroutine(Quit());
                return false;
            }

            return true;
        }

        return false;
    }

    private IEnumerator Quit()
    {
        startedQuit = true;
        blocker.SetActive(true);

        if (SceneManager.GetActiveScene().name.Contains(MISSION_SCENE))
            MissionControl.missionControl.PauseGame();


        SpeechCashe.speechCashe.Play("common_speech_15");
        
        if (SceneManager.GetActiveScene().name.Equals(MAIN_SCENE))
        {
            SaveController.Instance.ShowInfo();
            GameMainControl.gameMainControl.SaveVolumeSettings();
        }

        Statistics.statistics.Stop();

        // Gives the speech and saves time to finish. Setting canQuit afterwards lets the next quit
        // request through.
        yield return new WaitForSecondsRealtime(2.5f);

        canQuit = true;
        Statistics.Quit();
    }

    private void UpdateScreenMode(bool windowModeEnabled)
    {
        if (windowModeEnabled)
            GoToWindowMode();
        else
            GoToFullScreen();

        // The window mode buttons exist only in the main scene.
        if (SceneManager.GetActiveScene().name.Equals(MAIN_SCENE))
            NaurashaMainControlWithLangSwitch.instance.SetWindowModeButtons(windowModeEnabled);
    }

    private const uint WM_SETTEXT = 0x000C;
    void SetWindowTitle(string title)
    {
        // Copies the title into unmanaged UTF-16 memory for WM_SETTEXT. It is freed after
        // SendMessage returns, because SendMessage waits for the window to handle the message.
        IntPtr pString = Marshal.StringToHGlobalUni(title);
        IntPtr hWebBrowser = FindWindow(null, Application.productName);
        SendMessage(hWebBrowser, WM_SETTEXT, IntPtr.Zero, pString);
        Marshal.FreeHGlobal(pString);
    }
}
