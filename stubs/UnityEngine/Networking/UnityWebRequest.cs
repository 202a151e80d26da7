// Stand-in for the Unity engine: UnityEngine.Networking (the project only imports the namespace; UnityWebRequest holds its url and method, sending is not built).
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbDELETE = "DELETE";

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void Dispose() { }
    }
}
