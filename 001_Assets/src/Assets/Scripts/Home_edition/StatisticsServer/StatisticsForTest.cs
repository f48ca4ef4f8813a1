/*
 * Gives tests blocking access to the statistics server. Init must run first: it registers this
 * object as the base statistics instance and in the static statisticsForTest field that the other
 * test helpers call. The SetupForTest overloads set the base URL and install the certificate
 * callback before any request is made. SendGet reads a text body with the authorized request and
 * turns every failure into FAILED_CONNECTION_SERVER_RESPONSE. GetResource streams a file to disk
 * and keeps it listed in ValidationBrokenFiles until the copy completes.
 */
using System.IO;
using System.Net;
using UnityEngine;
using static UnityEngine.JsonUtility;
using Authorization;

#pragma warning disable FT0002

namespace Assets.Scripts.Home_edition.StatisticsServer
{
    public class StatisticsForTest : Statistics
    {
        /// <summary>
        /// Static handle that the test repositories read. It stays null until Init runs.
        /// </summary>
        public static StatisticsForTest statisticsForTest;

        public void Init(Statistics instance)
        {
            statistics = instance;
            statisticsForTest = this;
        }

        public void SetupForTest()
        {
            SetBaseUrl();

            // ServicePointManager is process-wide, so this callback applies to every later
            // HttpWebRequest in the run.
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;
            // The licence is checked and authorization set by AuthorizationController, as in the
            // program.
        }

        /// <summary>
        /// Returns false if reading the licences of dataPath throws a null reference; otherwise
        /// whether AuthorizationController has authorized the session.
        /// </summary>
        public bool SetupForTest(string[] buildProducts, bool isJapan, string dataPath)
        {
            var productionURl = isJapan ? JAPAN_PRODUCTION_URL : PRODUCTION_URL;

            // Only the Https and Http address types set BASE_URL. Any other value leaves the
            // previous BASE_URL unchanged.
            switch (serverAddressType)
            {
                case ServerAddressType.Https:
                    BASE_URL = GetHttpsUrl(productionURl);
                    break;
                case ServerAddressType.Http:
                    BASE_URL = GetHttpUrl(productionURl);
                    break;
            }

            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            try
            {
                new OfflineLicenseController(dataPath);
            }
            catch (System.NullReferenceException)
            {
                return false;
            }

            return AuthorizationController.Instance.IsAuthorized;
        }

        public string SendGet(string targetUrl)
        {
            // The check looks for "http" anywhere in the string. A target without it goes through
            // GetFullUrl, and one that contains it is used as it is.
            var url = !targetUrl.Contains("http") ? GetFullUrl(targetUrl) : targetUrl;
            try
            {
                var request = GetRequestWithAuth(url, null);

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                Debug.LogError($"Url: {url} A WebException has been caught. (SendGet): " + ex);

                // Only protocol errors carry a server response, so the HTTP status code is logged
                // only in that case.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    Debug.LogError("The server returned protocol error (SendGet)");
                    var response = (HttpWebResponse)ex.Response;
                    Debug.LogError(((int)response.StatusCode) + " - " + response.StatusCode);
                }
                // Callers get this sentinel string instead of an exception, so a failure arrives
                // looking like an ordinary body.
                return FAILED_CONNECTION_SERVER_RESPONSE;
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Url: {url} Exception in an effort (SendGet): " + ex);
                return FAILED_CONNECTION_SERVER_RESPONSE;
            }
        }

        public bool GetResource(string url, string path)
        {
            // The file is registered as in progress before it is opened. It is removed from that
            // list only after a complete write, so an interrupted copy stays marked.
            ValidationBrokenFiles.Instance.AddDownloadableFile(path);

            // OpenOrCreate keeps any existing bytes. SetLength after the copy trims the tail left
            // over from a longer older file.
            var output = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.AllowReadStreamBuffering = false;
                using (WebResponse response = request.GetResponse())
                {
                    using (var stream = new BufferedStream(response.GetResponseStream(), RES_BUFFER_SIZE))
                    {
                        output.Position = 0;

                        var buffer = new byte[RES_BUFFER_SIZE];
                        // Copies in RES_BUFFER_SIZE chunks until Read returns 0, which marks the
                        // end of the response.
                        while (stream.CanRead)
                        {
                            int len = stream.Read(buffer, 0, RES_BUFFER_SIZE);

                            if (len == 0)
                                break;

                            output.Write(buffer, 0, len);
                        }
                        output.SetLength(output.Position);
                        output.Close();

                        ValidationBrokenFiles.Instance.RemoveDownloadableFile(path);

                        return true;
                    }
                }
            }
            catch (WebException ex)
            {
                output.Close();
                Debug.LogError("A WebException has been caught. (GetResource): " + ex + " Url: " + path);
                // On a web failure the partial file is handed to ValidationBrokenFiles for
                // deletion. Other exceptions only close the file and leave it registered.
                ValidationBrokenFiles.Instance.DeleteDownloadableFileInMainThread(path);
                return false;
            }
            catch (System.Exception ex)
            {
                output.Close();
                Debug.LogError("Exception in an effort (GetResource): " + ex + " Url: " + path);
                return false;
            }
        }
    }
}
