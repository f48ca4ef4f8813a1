/*
 * Adds token-aware versions of HttpWebRequest's async calls. Cancelling the token aborts the
 * request, and WithCancellation turns the resulting WebException into OperationCanceledException
 * when the token was cancelled.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

public static class WebRequestTaskExtension
{
    //https://stackoverflow.com/questions/26150684/httpwebrequest-getresponseasync-just-freezes
    private static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken token, Action cancelCallback)
    {
        // Disposing the registration when the task finishes unregisters Abort, and a token that is
        // already cancelled runs Abort at once.
        await using (token.Register(cancelCallback))
        {
            try
            {
                return await task; // This line gets the exception
            }
            catch (WebException exc)
            {
                if (token.IsCancellationRequested)
                {
                    // 1. Throw OperationCancelledException
                    throw new OperationCanceledException(exc.Message, exc, token);
                }
                // WebExceptions from other causes propagate unchanged, with their original stack
                // trace.
                throw;
            }
        }
    }

    public static async Task<HttpWebResponse> GetResponseAsync(this HttpWebRequest request, CancellationToken token)
    {
        return (HttpWebResponse)await request.GetResponseAsync().WithCancellation(token, request.Abort);
    }

    public static async Task<Stream> GetRequestStreamAsync(this HttpWebRequest request, CancellationToken token)
    {
        return await request.GetRequestStreamAsync().WithCancellation(token, request.Abort);
    }
}
