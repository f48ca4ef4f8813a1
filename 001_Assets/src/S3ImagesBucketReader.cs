using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Amazon.S3.Model;

/// <summary>
/// Reads the tags of every picture of the images bucket (themes, name label...): the S3 object
/// listing, then each object's tagging. Blocking; callers run it off the main thread. Without a
/// bucket address there are no pictures; a failed request throws WebException.
/// </summary>
public static class S3ImagesBucketReader
{
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Address of the images bucket, ending with '/'; set by the host's settings.
    /// </summary>
    public static string BucketUrl { get; set; } = "";

    public static Dictionary<string, List<Tag>> GetImagesTags()
    {
        var images = new Dictionary<string, List<Tag>>();
        if (string.IsNullOrEmpty(BucketUrl))
            return images;

        foreach (var key in Get(BucketUrl).Elements().Where(element => element.Name.LocalName == "Contents").Select(contents => Value(contents, "Key")))
        {
            images[key] = Get(BucketUrl + key + "?tagging").Descendants().Where(element => element.Name.LocalName == "Tag")
                .Select(tag => new Tag { Key = Value(tag, "Key"), Value = Value(tag, "Value") })
                .ToList();
        }
        return images;
    }

    private static string Value(XElement parent, string name) =>
        parent.Elements().FirstOrDefault(element => element.Name.LocalName == name)?.Value ?? "";

    private static XElement Get(string url)
    {
        try
        {
            using (var response = client.GetAsync(url).GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                    throw new WebException(url + " answered " + (int)response.StatusCode, WebExceptionStatus.ProtocolError);
                return XElement.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }
        catch (HttpRequestException e)
        {
            throw new WebException(url + ": " + e.Message, WebExceptionStatus.ConnectFailure);
        }
    }
}
