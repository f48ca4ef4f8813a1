/*
 * Decides whether the device is online. It first requests a service URL and, on a web error, tries
 * four public sites one at a time. The static internetState lets callers that arrive during a
 * check wait for that check and reuse its result. A result is kept for one second, and then the
 * next call checks again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

public static class InternetChecker
{
	/// <summary>
	/// BeingChecked marks a request in flight; NoInternet and HasInternet are kept for
	/// DEFINED_STATES_LIFE_LENGTH milliseconds before reverting to IsNotDefined.
	/// </summary>
	public enum InternetState
	{
		IsNotDefined,
		BeingChecked,
		NoInternet,
		HasInternet
	}

	private const string CHECK_GALVITRA_CONNECT = "https://primary-service.example";

	private const string CHECK_WELRATO_CONNECT = "https://secondary-service.example";

	private const string CHECK_RUSSIAN_INTERNET_URL = "https://yandex.ru";

	private const string CHECK_CHINESE_INTERNET_URL = "https://baidu.com";

	private const string CHECK_WORLD_INTERNET_URL = "https://google.com";

	private const string CHECK_AMAZON_INTERNET_URL = "https://amazon.com";

	/// <summary>
	/// The list order is the order in which the sites are tried.
	/// </summary>
	private static readonly List<string> All_INTERNET_GIANTS = new List<string>
	{
		CHECK_RUSSIAN_INTERNET_URL, CHECK_WORLD_INTERNET_URL, CHECK_AMAZON_INTERNET_URL, CHECK_CHINESE_INTERNET_URL
	};

	private const int CHECK_INTERNET_TIMEOUT = 20000;

	private const int DEFINED_STATES_LIFE_LENGTH = 1000;

	private static InternetState internetState = InternetState.IsNotDefined;

	private const int DELAY_BETWEEN_GIANTS_REQUESTS = 200;

	private static string GetUrlForDrasavoConnectChecking()
	{
		// A build whose server setting points at this machine checks its connection with that
		// server.
		if (Statistics.LocalServer)
		{
			return Statistics.statistics.BASE_URL + "/";
		}
		if (VersionController.Instance.Version == Version.JapanSchool)
		{
			return CHECK_WELRATO_CONNECT;
		}
		return CHECK_GALVITRA_CONNECT;
	}

	/// <summary>
	/// This method is async void, so the caller gets the result only through callback.
	/// LoadingProgress.isOn is cleared whatever the outcome, and the warning window is shown only
	/// when offline and a window was given.
	/// </summary>
	public static async void CheckInternetWithCallback(Action<bool> callback, GameObject warningWindow = null)
	{
		bool isConnected = await CheckInternet();
		if (!isConnected && warningWindow != null)
		{
			warningWindow.SetActive(value: true);
		}
		LoadingProgress.isOn = false;
		callback(isConnected);
	}

	public static async Task<bool> CheckInternet()
	{
		// The counter is decremented before each 200 ms sleep, so a waiting caller gives up with
		// false on the 50th pass, after 49 sleeps (about 9.8 s).
		int awaitCounter = 50;
		while (internetState == InternetState.BeingChecked)
		{
			awaitCounter--;
			if (awaitCounter == 0)
			{
				return false;
			}
			await Task.Delay(200).ConfigureAwait(continueOnCapturedContext: false);
		}
		// A result less than one second old is returned without a new request.
		if (internetState == InternetState.HasInternet)
		{
			return true;
		}
		if (internetState == InternetState.NoInternet)
		{
			return false;
		}
		bool connect = false;
		// Set before the first await, so calls made after this point wait instead of starting
		// their own request.
		internetState = InternetState.BeingChecked;
		HttpWebResponse response = null;
		try
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(GetUrlForDrasavoConnectChecking());
			httpWebRequest.Timeout = CHECK_INTERNET_TIMEOUT;
			WebResponse webResponse = await httpWebRequest.GetResponseAsync().ConfigureAwait(continueOnCapturedContext: false);
			response = (HttpWebResponse)webResponse;
			// Any response counts as connected. HttpWebRequest raises WebException for HTTP error
			// statuses, and those go to the catch below.
			connect = true;
		}
		catch (WebException ex)
		{
			Debug.LogError("Check internet. Url: " + GetUrlForDrasavoConnectChecking() + " Exception: " + ex.Message);
			// Only a web error from the service tries the public sites (not with a server on this
			// machine); any other error counts as offline.
			connect = !Statistics.LocalServer && await CheckingAllInternetGiantsSync().ConfigureAwait(continueOnCapturedContext: false);
		}
		catch (Exception ex)
		{
			Debug.LogError("Check internet. WrongException. Url: " + GetUrlForDrasavoConnectChecking() + " WrongException: " + ex.Message);
			connect = false;
		}
		finally
		{
			// The response is closed here; on an error it is still null and is skipped.
			response?.Close();
			response?.Dispose();
		}
		internetState = ((!connect) ? InternetState.NoInternet : InternetState.HasInternet);
		// Not awaited: the stored result starts its one-second life here and then reverts.
		SetIsNotDefinedState();
		return connect;
	}

	private static async Task<bool> CheckingAllInternetGiantsSync()
	{
		bool connect = false;
		foreach (string giantUrl in All_INTERNET_GIANTS)
		{
			// The pause runs before every site, the first included. The loop ends at the first
			// site that answers.
			await Task.Delay(DELAY_BETWEEN_GIANTS_REQUESTS).ConfigureAwait(continueOnCapturedContext: false);
			HttpWebResponse response = null;
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(giantUrl);
				httpWebRequest.Timeout = CHECK_INTERNET_TIMEOUT;
				WebResponse webResponse = await httpWebRequest.GetResponseAsync().ConfigureAwait(continueOnCapturedContext: false);
				response = (HttpWebResponse)webResponse;
				connect = true;
			}
			catch (WebException ex)
			{
				Debug.LogError("Check internet. Url: " + giantUrl + " Exception: " + ex);
			}
			catch (Exception ex)
			{
				Debug.LogError("Check internet. WrongException. Url: " + giantUrl + " WrongException: " + ex);
			}
			finally
			{
				response?.Close();
				response?.Dispose();
			}
			if (connect)
			{
				break;
			}
		}
		return connect;
	}

	private static async void SetIsNotDefinedState()
	{
		await Task.Delay(DEFINED_STATES_LIFE_LENGTH).ConfigureAwait(continueOnCapturedContext: false);
		internetState = InternetState.IsNotDefined;
	}
}
