// Stand-in for the device library (not available here): the HTTP request and response that SELLERELDevice.cs hands on.
using System.Collections.Generic;

namespace Com.HP.App.Device.HPHTTPProxy
{
    /// <summary>
    /// A request to the device: url below the device's address, optional body, method, headers and password.
    /// </summary>
    public class HttpRequest
    {
        public enum MethodFilter
        {
            GET,
            POST,
            PUT,
            DELETE
        }

        private string _password;

        public HttpRequest(string url, MethodFilter method) : this(url, null, method)
        {
        }

        public HttpRequest(string url, string data, MethodFilter method)
        {
            Url = url;
            Data = data;
            Method = method;
        }

        public string Url { get; }

        public string Data { get; }

        public MethodFilter Method { get; }

        /// <summary>
        /// Milliseconds; -1 for none.
        /// </summary>
        public int ConnectionTimeout { get; set; } = -1;

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                PasswordSet = true;
            }
        }

        public bool PasswordSet { get; private set; }

        public void AddHeader(string name, string value)
        {
            Headers[name] = value;
        }
    }

    /// <summary>
    /// The device's answer; ResponseCode "904" when the device could not be reached.
    /// </summary>
    public class HttpResponse
    {
        public HttpResponse(string responseCode, string responseStringData = null)
        {
            ResponseCode = responseCode;
            ResponseStringData = responseStringData;
        }

        public string ResponseCode { get; }

        public string ResponseStringData { get; }
    }
}
