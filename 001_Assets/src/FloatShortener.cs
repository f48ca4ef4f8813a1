/// <summary>
/// Formats a float with at most one to three decimals, choosing the shorter of the capped text and
/// the full text. A null value returns the localized no-value label. For example, 3.14159f with 3
/// digits gives "3.142".
/// </summary>
public static class FloatShortener
{
	private const string NO_VALUE_LABEL = "newcl_label_1356";

	private const string format_1 = "0.#";

	private const string format_2 = "0.##";

	private const string format_3 = "0.###";

	public static string GetShortStringFromFloat(float? value, int maxDigitsAfterPoint = 3)
	{
		if (value.HasValue)
		{
			return GetShortStringFromFloat(value ?? default(float), maxDigitsAfterPoint);
		}
		return LanguageControl.languagecontrol.GetbyIndex(NO_VALUE_LABEL);
	}

	public static string GetShortStringFromFloat(float value, int maxDigitsAfterPoint = 3)
	{
		string fullText = value.ToString("G29");
		// Any maxDigitsAfterPoint of 1 or below, zero and negatives included, uses one decimal; 3
		// or more uses three.
		string format = ((maxDigitsAfterPoint <= 1) ? format_1 : ((maxDigitsAfterPoint == 2) ? format_2 : format_3));
		string cappedText = value.ToString(format);
		if (fullText.Length >= cappedText.Length)
		{
			return cappedText;
		}
		return fullText;
	}
}
