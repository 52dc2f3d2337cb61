/*
 * Wraps HttpWebRequest's async calls into a single callback that receives the response body as a
 * string. DoRequest sends a GET when Data is empty and a form POST otherwise. For a POST,
 * RequestCallback writes Data in the encode encoding before asking for the response.
 * ResponseCallback reads the whole body and invokes CallBack on the thread that completed the
 * response. Every request uses App.Cookies, so session cookies carry across helpers.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Net;
using System.IO;

namespace WindowsPhoneApp1
{
    public class WebHelper
    {
        public delegate void WebCallBack(string html);
        /// <summary>
        /// If this is null, the body is still read and then discarded.
        /// </summary>
        public WebCallBack CallBack;
        public WebHelper()
        {
            // The first helper created makes the shared container; later ones reuse it.
            if (App.Cookies == null)
                App.Cookies = new CookieContainer();
        }
        public string Data { get; set; }
        /// <summary>
        /// Used only to encode the POST body; the reply is read with StreamReader's default
        /// encoding.
        /// </summary>
        public Encoding encode = Encoding.UTF8;
        public void DoRequest(string url)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.CookieContainer = App.Cookies;
            if(!string.IsNullOrEmpty(Data))
            {
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                req.BeginGetRequestStream(new AsyncCallback(RequestCallback), req);
            }
            else
            {
                req.BeginGetResponse(new AsyncCallback(ResponseCallback), req);
            }
        }
        private void RequestCallback(IAsyncResult result)
        {
            HttpWebRequest req = (HttpWebRequest)result.AsyncState;
            // Data is read here rather than in DoRequest, so the body reflects Data at the time
            // the stream opens.
            byte[] data = this.encode.GetBytes(Data);
            Stream stream = req.EndGetRequestStream(result);
            stream.Write(data, 0,data.Length);
            stream.Close();
            //获取响应
            req.BeginGetResponse(new AsyncCallback(ResponseCallback), req);

        }
        private void ResponseCallback(IAsyncResult result)
        {
            HttpWebRequest req = (HttpWebRequest)result.AsyncState;
            WebResponse response;
            // A WebException still carries the error page, so 4xx and 5xx bodies reach CallBack.
            // With no response at all, Stream.Null gives an empty string; other exception types
            // propagate.
            try { response = req.EndGetResponse(result); }
            catch (WebException e) { response = e.Response; }
            using (Stream stream = response == null ? Stream.Null : response.GetResponseStream())
            {
                using (StreamReader read = new StreamReader(stream))
                {
                    string html = read.ReadToEnd();
                    if (CallBack != null)
                    {
                        CallBack.Invoke(html);
                    }

                }
            }
        }
        private void DoWebClient(string url)
        {
            WebClient webClient = new WebClient();
            webClient.OpenReadAsync(new System.Uri(url));
            webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
        }
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            using (StreamReader read = new StreamReader(e.Result))
            {
                string html = read.ReadToEnd();
            }
        }
        
    }
}
