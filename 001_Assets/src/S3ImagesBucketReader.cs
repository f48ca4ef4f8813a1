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

    /// <summary>
    /// Address of the images bucket, ending with '/'; set by the host's settings.
    /// </summary>
    public static string BucketUrl { get; set; } = "";

    public static Dictionary<string, List<Tag>> GetImagesTags()
    {
        var images = new Dictionary<string, List<Tag>>();
        if (string.IsNullOrEmpty(BucketUrl))
            return images;

        foreach (var key in S3UpdateBucketReader.Get(BucketUrl).Elements().Where(element => element.Name.LocalName == "Contents").Select(contents => S3UpdateBucketReader.Value(contents, "Key")))
        {
            images[key] = S3UpdateBucketReader.Get(BucketUrl + key + "?tagging").Descendants().Where(element => element.Name.LocalName == "Tag")
                .Select(tag => new Tag { Key = S3UpdateBucketReader.Value(tag, "Key"), Value = S3UpdateBucketReader.Value(tag, "Value") })
                .ToList();
        }
        return images;
    }
}
