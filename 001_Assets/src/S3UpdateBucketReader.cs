/*
 * Builds the list of objects in the updates bucket from its XML listing, then fetches each
 * object's tagging into that object's Tags. Every request goes through Get, which blocks on the
 * shared HttpClient and turns failed status codes and connection errors into WebException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;

/// <summary>
/// Lists the builds in the updates bucket (VersionController.GetBucketURL): the S3 object listing,
/// then each object's tags (product, appVersion, os, languages...). Blocking; callers run it off
/// the main thread. A failed request throws WebException.
/// </summary>
public static class S3UpdateBucketReader
{
    private static readonly HttpClient client = new HttpClient();

    public static List<S3Object> ListBucketAtRuntime()
    {
        string bucketUrl = VersionController.Instance.GetBucketURL();
        XElement listing = Get(bucketUrl);

        var objects = new List<S3Object>();
        foreach (var contents in listing.Elements().Where(element => element.Name.LocalName == "Contents"))
        {
            var s3Object = new S3Object
            {
                Key = Value(contents, "Key"),
                LastModified = DateTime.Parse(Value(contents, "LastModified"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                ETag = Value(contents, "ETag"),
                Size = long.TryParse(Value(contents, "Size"), out long size) ? size : 0,
                StorageClass = Value(contents, "StorageClass")
            };

            // One more request per object, so the time grows with the bucket size.
            foreach (var tag in Get(bucketUrl + s3Object.Key + "?tagging").Descendants().Where(element => element.Name.LocalName == "Tag"))
            {
                // A repeated tag key keeps its last value.
                s3Object.Tags[Value(tag, "Key")] = Value(tag, "Value");
            }

            objects.Add(s3Object);
        }

        return objects;
    }

    /// <summary>
    /// Matches by local name, so the S3 XML namespace is ignored; a missing child gives an empty
    /// string.
    /// </summary>
    internal static string Value(XElement parent, string name) =>
        parent.Elements().FirstOrDefault(element => element.Name.LocalName == name)?.Value ?? "";

    internal static XElement Get(string url)
    {
        try
        {
            using (var response = client.GetAsync(url).GetAwaiter().GetResult())
            {
                if (!response.IsSuccessStatusCode)
                {
                    // Non-success status codes become ProtocolError.
                    throw new WebException(url + " answered " + (int)response.StatusCode, WebExceptionStatus.ProtocolError);
                }

                // A body that is not XML throws XmlException, which is not wrapped.
                return XElement.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }
        catch (HttpRequestException e)
        {
            // Connection failures become ConnectFailure, with the address kept in the message.
            throw new WebException(url + ": " + e.Message, WebExceptionStatus.ConnectFailure);
        }
    }
}
