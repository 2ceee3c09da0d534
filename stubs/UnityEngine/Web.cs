// Stand-in of the engine's web calls: real HTTP. The setting UNITY_HOSTS (host=http://address,...)
// sends the requests for a named host to that address instead, like a hosts file.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }

    // A GET, or with a form a POST; its wait is done once the answer or the failure is in.
    public class WWW : IWait
    {
        static readonly HttpClient client = new HttpClient();
        readonly Task task;
        internal int status;
        public string error;
        public byte[] bytes { get; private set; }
        public string text => Encoding.UTF8.GetString(bytes);

        public WWW(string url) : this(url, null) { }

        internal WWW(string url, WWWForm form) { task = Send(Map(url), form); }

        bool IWait.done => task.IsCompleted;

        async Task Send(string url, WWWForm form)
        {
            try
            {
                var answer = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
                status = (int)answer.StatusCode;
                bytes = await answer.Content.ReadAsByteArrayAsync();
                if (status >= 400) error = "HTTP/1.1 " + status + " " + answer.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.Message;
                bytes = new byte[0];
            }
        }

        static string Map(string url)
        {
            var uri = new Uri(url);
            foreach (var entry in (Environment.GetEnvironmentVariable("UNITY_HOSTS") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split('=', 2);
                if (pair[0].Trim() == uri.Host) return pair[1].Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            return url;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        readonly string url;
        readonly WWWForm form;
        WWW www;
        /// <summary>
        /// Never read here; in Unity it switches HTTP/1.1 chunked transfer encoding.
        /// </summary>
        public bool chunkedTransfer;

        UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, form);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            www = new WWW(url, form);
            return new UnityWebRequestAsyncOperation(www);
        }

        bool isDone => www != null && ((IWait)www).done;
        public bool isNetworkError => isDone && www.status == 0;
        public bool isHttpError => isDone && www.status >= 400;
        public string error => isDone ? www.error : null;
        /// <summary>
        /// Only 0 or 1 here, where Unity reports fractions while the answer is downloading.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public DownloadHandler downloadHandler => new DownloadHandler(www);
    }

    public class UnityWebRequestAsyncOperation : IWait
    {
        readonly WWW www;
        internal UnityWebRequestAsyncOperation(WWW www) { this.www = www; }
        bool IWait.done => ((IWait)www).done;
    }

    public class DownloadHandler
    {
        readonly WWW www;
        internal DownloadHandler(WWW www) { this.www = www; }
        public string text => www.text;
    }
}
