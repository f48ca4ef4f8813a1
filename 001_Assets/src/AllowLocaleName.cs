public enum AllowLocaleName
{
    Russian,
    English
}
