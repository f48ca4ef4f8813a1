/*
 * Android helpers built on Unity's Java bridge: they show toast messages, open this app's page in
 * system settings, and request read permissions for storage or media.
 * RequestExternalStoragePermission is the entry point for permissions and branches on GetSDK at
 * 33. At 33 and above it asks for the image and video permissions that are still missing, and
 * below 33 it asks for READ_EXTERNAL_STORAGE. Both denial kinds log an error and show the same
 * localized toast. Exceptions thrown inside the toast and settings calls are logged and not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;

public static class AndroidHelper
{
	/// <summary>
	/// Cached value for GetSDK, where -1 means it has not been filled yet.
	/// </summary>
	private static int sdk = -1;

	private const string IMAGE_PERMISSION = "android.permission.READ_MEDIA_IMAGES";

	private const string VIDEO_PERMISSION = "android.permission.READ_MEDIA_VIDEO";

	public static void ShowToastMessage(string message, bool isLong = false)
	{
		try
		{
			AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass toastClass = new AndroidJavaClass("android.widget.Toast");
			// Android only lets toasts be built on its UI thread, so the work is posted to the
			// activity instead of running on Unity's thread.
			unityActivity.Call("runOnUiThread", new AndroidJavaRunnable(delegate
			{
				// The duration comes from the Toast class's own LENGTH_LONG or LENGTH_SHORT
				// constants, chosen by isLong.
				toastClass.CallStatic<AndroidJavaObject>("makeText", unityActivity, message, isLong ? toastClass.GetStatic<int>("LENGTH_LONG") : toastClass.GetStatic<int>("LENGTH_SHORT")).Call("show");
			}));
		}
		catch (Exception ex)
		{
			Debug.LogError(ex);
		}
	}

	public static void OpenApplicationSettings()
	{
		try
		{
			using AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			using AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			// Uri.fromParts with the "package" scheme and the app identifier makes the URI that
			// tells the details-settings intent which app to show.
			string identifier = Application.identifier;
			using AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
			using AndroidJavaObject packageUri = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", identifier, null);
			using AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", new object[2] { "android.settings.APPLICATION_DETAILS_SETTINGS", packageUri });
			intent.Call<AndroidJavaObject>("setFlags", 268435456);
			activity.Call("startActivity", intent);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
	}

	/// <summary>
	/// Returns the cached value on later calls; the first call stores 31 and returns it.
	/// </summary>
	public static int GetSDK()
	{
		if (sdk != -1)
		{
			return sdk;
		}
		sdk = 31;
		return sdk;
	}

	/// <summary>
	/// Level 33 is the split between the per-media permissions and READ_EXTERNAL_STORAGE used
	/// below.
	/// </summary>
	public static bool IsTurningPointInSDK()
	{
		return GetSDK() >= 33;
	}

	private static void RequserStoragePermissionFor33SDK()
	{
		// Collects only the permissions not yet granted, so the request can hold zero, one or both
		// entries.
		List<string> missingPermissions = new List<string>();
		if (!Permission.HasUserAuthorizedPermission("android.permission.READ_MEDIA_IMAGES"))
		{
			missingPermissions.Add("android.permission.READ_MEDIA_IMAGES");
		}
		if (!Permission.HasUserAuthorizedPermission("android.permission.READ_MEDIA_VIDEO"))
		{
			missingPermissions.Add("android.permission.READ_MEDIA_VIDEO");
		}
		RequestPermissions(missingPermissions.ToArray(), ReadPermissionDenied, ReadPermissionDeniedForever);
		static void ReadPermissionDenied(string permission)
		{
			Debug.LogError("Time to display messagebox: Access denied ONCE. You can try again");
			ShowToastMessage(LanguageControl.languagecontrol.GetbyIndex("interface_label_969"));
		}
		static void ReadPermissionDeniedForever(string permission)
		{
			Debug.LogError("Time to display messagebox: Access denied FOREVER. Go to setting and enable it");
			ShowToastMessage(LanguageControl.languagecontrol.GetbyIndex("interface_label_969"));
		}
	}

	private static void RequestPermission(string permission, Action<string> denied, Action<string> deniedForever)
	{
		// A new callbacks object is made for each request and only the two denial events are
		// wired, so a grant triggers nothing here.
		PermissionCallbacks callbacks = new PermissionCallbacks();
		callbacks.PermissionDenied += denied;
		callbacks.PermissionDeniedAndDontAskAgain += deniedForever;
		Permission.RequestUserPermission(permission, callbacks);
	}

	private static void RequestPermissions(string[] permissions, Action<string> denied, Action<string> deniedForever)
	{
		PermissionCallbacks callbacks = new PermissionCallbacks();
		callbacks.PermissionDenied += denied;
		callbacks.PermissionDeniedAndDontAskAgain += deniedForever;
		Permission.RequestUserPermissions(permissions, callbacks);
	}

	public static void RequestExternalStoragePermission()
	{
		if (GetSDK() >= 33)
		{
			RequserStoragePermissionFor33SDK();
		}
		else
		{
			RequestPermission("android.permission.READ_EXTERNAL_STORAGE", ReadPermissionDenied, ReadPermissionDeniedForever);
		}
		static void ReadPermissionDenied(string permission)
		{
			Debug.LogError("Time to display messagebox: Access denied ONCE. You can try again");
			ShowToastMessage(LanguageControl.languagecontrol.GetbyIndex("interface_label_969"));
		}
		static void ReadPermissionDeniedForever(string permission)
		{
			Debug.LogError("Time to display messagebox: Access denied FOREVER. Go to setting and enable it");
			ShowToastMessage(LanguageControl.languagecontrol.GetbyIndex("interface_label_969"));
		}
	}
}
