/// <summary>
/// Supplies the Google home page as the address the base class asks for time.
/// </summary>
public class GoogleTime : InternetGiantTime
{
    private const string GOOGLE_URL = "https://google.com";
    protected override string url => GOOGLE_URL;
}
