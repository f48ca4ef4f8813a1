/*
 * Provides a test-only statistics client. Init stores the version controller and the given
 * Statistics instance, publishes itself through the static statisticsForTest field, and records
 * whether SetupForTest succeeded; SendGet refuses to run until that flag is true. SetupForTest
 * picks a regional base URL, creates an authorization component on a new GameObject and loads its
 * license from a directory. SendGet returns a response body, or a fixed failure JSON string on
 * network errors. GetResource streams a URL into a file while the path is registered with
 * ValidationBrokenFiles, removing the entry only after a complete write.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using UnityEngine;
namespace TestsObjects
{
    public class StatisticsForTest : Statistics
    {
        /// <summary>
        /// Set by Init, so other test classes such as the tests repository can reach SendGet
        /// without holding a reference.
        /// </summary>
        public static StatisticsForTest statisticsForTest;

        /// <summary>
        /// Static, so IsSetup reports the result of the most recent Init on any instance; it stays
        /// false until an Init succeeds.
        /// </summary>
        static bool _isSetup;
        public bool IsSetup
        {
            get { return _isSetup; }
        }

        VersionController _versionController;
        AuthorizationControllerForTest _authorizationController;

        public AuthorizationControllerForTest AuthorizationController
        {
            get { return _authorizationController; }
        }

        public void Init(VersionController versionController, Statistics instance, bool isJapan, string licensePath)
        {
            _versionController = versionController;
            statistics = instance;
            statisticsForTest = this;
            // Setup runs last because SetupForTest reads _versionController.StatisticsProduct,
            // which must already be stored.
            _isSetup = SetupForTest(isJapan, licensePath);
        }

        public bool SetupForTest(bool isJapan, string licensePath)
        {
            // A null path falls back to Unity's persistent data directory.
            if (licensePath == null) {
                licensePath = Application.persistentDataPath;
            }

            string address = isJapan ? "jp-stats.example" : "global-stats.example";
            // Only the HTTPS and HTTP cases assign BASE_URL; any other address type leaves its
            // current value.
            switch (serverAddressType) {
                case ServerAddressType.HTTPS:
                    BASE_URL = GetHttpsUrl(address);
                    break;
                case ServerAddressType.HTTP:
                    BASE_URL = GetHttpUrl(address);
                    break;
            }

            string id = SerializeSystemInfo.Id;
            // Pairs each product's string form with the product value itself for InitForTest.
            var products = _versionController.StatisticsProduct.Select(product => (EnumExtension.ToStringEnum(product), product)).ToArray();
            ///クロスドメイン対応のクロス証明書を認証
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);

            // Each call creates a fresh GameObject to host the authorization component.
            _authorizationController = new GameObject().AddComponent(typeof(AuthorizationControllerForTest)) as AuthorizationControllerForTest;
            _authorizationController.InitForTest(products, id);

            // Only a NullReferenceException from license loading is treated as failure; any other
            // exception propagates out of Init and leaves _isSetup unchanged.
            try {
                _authorizationController.InitializeLicenseForTests(licensePath);
            } catch (NullReferenceException ex) {
                Debug.Log(string.Format("Error:{0}", ex));
                return false;
            }

            return true;
        }


        public string SendGet(string targetUrl)
        {
            if (!IsSetup) {
                throw new NotSupportedException("Check license");
            }
            // Any string containing "http" anywhere is used as given; anything else is passed to
            // GetFullUrl.
            string url = targetUrl.Contains("http") ? targetUrl : GetFullUrl(targetUrl);
            try {
                //認証情報付リクエストを作成
                HttpWebRequest wr = (HttpWebRequest)GetRequestWithAuth(url);
                //リクエストの送信と、レスポンスの取得
                using (HttpWebResponse response = (HttpWebResponse)wr.GetResponse()) {
                    //取得したレスポンスからストリームを取得
                    using (Stream stream = response.GetResponseStream()) {
                        using (StreamReader sr = new StreamReader(stream)) {
                            return sr.ReadToEnd();
                        }
                    }
                }
            } catch (WebException ex) {

                Debug.LogError("Url: " + url + " A WebException has been caught. (SendGet): " + ex);
                // With ProtocolError the server did respond, so ex.Response can be read and its
                // code logged as number and name, for example "404 - NotFound".
                if (ex.Status == WebExceptionStatus.ProtocolError) {
                    Debug.LogError("The server returned protocol error (SendGet)");
                    HttpWebResponse myHttpWebResponse = (HttpWebResponse)ex.Response;
                    Debug.LogError(((int)myHttpWebResponse.StatusCode).ToString() + " - " + myHttpWebResponse.StatusCode.ToString());
                }
                // Callers receive this JSON instead of an exception for every WebException, so
                // they must inspect the content to detect failure.
                return "{\"value\":\"failed\",\"details\":\"connection error\",\"delay\":-1}";
            } catch {
                throw;
            }
        }

        public bool GetResource(string url, string path)
        {
            // FileMode.Create truncates an existing file; the path stays registered until
            // RemoveDownloadableFile runs after the whole body is written.
            ValidationBrokenFiles.Instance.AddDownloadableFile(path);
            var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);

            try {
                var req = (HttpWebRequest)WebRequest.Create(url);
                // Turns off buffering of the entire response so data is copied as it arrives.
                req.AllowReadStreamBuffering = false;
                using (var res = req.GetResponse()) {
                    using (var st = new BufferedStream(res.GetResponseStream(), 1000)) {
                        //書き込み用のファイルを用意する
                        fileStream.Position = 0;
                        var buffer = new byte[1000];
                        while (st.CanRead) {
                            //streamから1000バイトのデータを読み込む、データが無ければ０を返却
                            int read = st.Read(buffer, 0, 1000);
                            // Read returns 0 only at the end of the response, which ends the copy
                            // loop.
                            if (read == 0) {
                                break;
                            }
                            //読み込んだ分だけ書き込む
                            fileStream.Write(buffer, 0, read);
                        }
                        // Trims the file to the bytes written in this download.
                        fileStream.SetLength(fileStream.Position);
                        fileStream.Close();
                        ValidationBrokenFiles.Instance.RemoveDownloadableFile(path);
                        return true;
                    }
                }
            } catch (WebException e) {
                fileStream.Close();
                Debug.LogError("A WebException has been caught. (GetResource): " + e + " Url: " + path);
                // On a network error the partial file is deleted; the generic catch below only
                // closes the stream and leaves the path registered.
                ValidationBrokenFiles.Instance.DeleteDownloadableFileInMainThread(path);
                return false;
            } catch (Exception e) {
                fileStream.Close();
                Debug.LogError("Exception in an effort (GetResource): " + e + " Url: " + path);
                return false;
            }
        }
    }
}
