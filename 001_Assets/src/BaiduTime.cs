/// <summary>
/// Supplies the Baidu home page as the address the base class asks for time.
/// </summary>
public class BaiduTime : InternetGiantTime
{
    private const string BAIDU_URL = "https://baidu.com";
    protected override string url => BAIDU_URL;
}
