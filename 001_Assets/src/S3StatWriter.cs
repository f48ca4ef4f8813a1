using System;
using System.IO;
using System.Net.Http;
using UnityEngine;

/// <summary>
/// Uploads a session record of the analytics to the statistics bucket: an HTTP PUT of the record
/// to BucketUrl + key, in the background. The completion callback runs (on a pool thread) only
/// after the bucket accepted the record.
/// </summary>
public static class S3StatWriter
{
    private static readonly HttpClient client = new HttpClient();

    /// <summary>
    /// Base address of the statistics bucket, ending with '/'.
    /// </summary>
    public static string BucketUrl { get; set; } = EventProcessor.BUILDS_URL;

    public static void WriteSession(string key, Stream session, Action onWritten)
    {
        SafeTaskRunner.Run(() => Write(key, session, onWritten));
    }

    private static async System.Threading.Tasks.Task Write(string key, Stream session, Action onWritten)
    {
        try
        {
            using (var content = new StreamContent(session))
            using (var response = await client.PutAsync(BucketUrl + key, content))
            {
                if (!response.IsSuccessStatusCode)
                {
                    Debug.LogError("Session " + key + " not written: " + (int)response.StatusCode);
                    return;
                }
            }

            onWritten?.Invoke();
        }
        catch (Exception e)
        {
            Debug.LogError("Session " + key + " not written: " + e.Message);
        }
    }
}
