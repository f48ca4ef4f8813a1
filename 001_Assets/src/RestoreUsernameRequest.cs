/*
 * Requests restoring a username across a set of products; the language is stored as the enum
 * member's name.
 */
using System.Collections.Generic;

[System.Serializable]
public class RestoreUsernameRequest
{
    public string username;
    public HashSet<string> products;
    public string language;

    public RestoreUsernameRequest(string username, HashSet<string> products, Language language)
    {
        this.username = username;
        this.products = products;
        this.language = language.ToString();
    }
}
