/// <summary>
/// Supplies the Yandex home page as the address the base class asks for time.
/// </summary>
public class YandexTime : InternetGiantTime
{
    private const string YANDEX_URL = "https://yandex.ru";
    protected override string url => YANDEX_URL;
}
