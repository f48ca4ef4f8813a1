/*
 * Maps a speech-recognizer error string to an error category and an extra message that describes
 * the case.
 */
using UnityEngine;

public static class HandlerRecognizerErrors
{
	public enum ErrorTypes
	{
		Unsupported,
		NeedRestart,
		CanSkip,
		UndefinedType
	}

	public const string NO_ERROR = "noError";

	public const string UNSUPPORTED_LANGUAGE_ERROR = "unsupportedLanguage";

	public const string ANDROID_RECOGNIZER_NOT_AVAILABLE_ERROR = "androidRecognizerNotAvailable";

	public const string RECOGNIZE_BUSY_ERROR = "recognizerBusy";

	/// <summary>
	/// The not-available code is matched by Contains before the switch, so a message that embeds it
	/// among other text still maps to Unsupported. All other codes must match exactly. Null, empty
	/// and noError are skippable with an empty extra message. Any other text becomes UndefinedType,
	/// with the raw message as the extra message.
	/// </summary>
	public static (ErrorTypes errorType, string extraMessage) DefineErrorRecognizer(string message)
	{
		if (message != null && message.Contains(ANDROID_RECOGNIZER_NOT_AVAILABLE_ERROR))
		{
			return HandleNotAvailableError();
		}
		return message switch
		{
			UNSUPPORTED_LANGUAGE_ERROR => HandleUnsupportedLanguageError(), 
			RECOGNIZE_BUSY_ERROR => HandleBusyError(), 
			NO_ERROR => (errorType: ErrorTypes.CanSkip, extraMessage: string.Empty), 
			"" => (errorType: ErrorTypes.CanSkip, extraMessage: string.Empty), 
			null => (errorType: ErrorTypes.CanSkip, extraMessage: string.Empty), 
			_ => (errorType: ErrorTypes.UndefinedType, extraMessage: message), 
		};
	}

	private static (ErrorTypes errorType, string extraMessage) HandleNotAvailableError()
	{
		// Builds a device description from the hardware id, name, model and OS so the message
		// identifies the device.
		Hardware systemHardware = SerializeSystemInfo.SystemHardware;
		string text = "ID: " + systemHardware.id + ", device: " + systemHardware.deviceName + ", model: " + systemHardware.deviceModel + ", OS: " + systemHardware.operatingSystem;
		string extraMessage = "Can't created speech recognizer because is not supported on this device: " + text;
		return (errorType: ErrorTypes.Unsupported, extraMessage: extraMessage);
	}

	private static (ErrorTypes errorType, string extraMessage) HandleUnsupportedLanguageError()
	{
		string extraMessage = $"On this platform \"{Application.platform}\" we don't have information about supported languages";
		return (errorType: ErrorTypes.Unsupported, extraMessage: extraMessage);
	}

	private static (ErrorTypes errorType, string extraMessage) HandleBusyError()
	{
		string extraMessage = "Recognizer is busy, need restart him";
		return (errorType: ErrorTypes.NeedRestart, extraMessage: extraMessage);
	}
}
