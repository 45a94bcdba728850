// Stand-in for the device library (not available here): HTTP to the device through HttpClient, and the exclusive device lock.
using Com.HP.App.Device.HPHTTPProxy;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace Com.HP.App.Device.Communication
{
    public enum DeviceConnectionType
    {
        NONE,
        NETWORK
    }

    /// <summary>
    /// A failed exchange with the device.
    /// </summary>
    public class HttpCommunicationException : Exception
    {
        public HttpCommunicationException(HttpResponse response) : base("Device communication failed. ResponseCode - " + response?.ResponseCode)
        {
            Response = response;
        }

        public HttpResponse Response { get; }
    }

    /// <summary>
    /// Communication with one device.
    /// </summary>
    public interface IHttpCommunication
    {
        int TcpPort { get; set; }

        List<string> AddressList { get; }

        DeviceConnectionType ConnectionType { get; }

        string PrintQueueFriendlyName { get; }

        string PrintQueueDriverName { get; }

        string PortName { get; }

        bool SetExclusiveUSBLock(ulong usbDuration);

        bool ReleaseExclusiveUSBLock();

        HttpResponse HttpGetRequest(HttpRequest request, bool secure);

        List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure);

        HttpResponse HttpPostRequest(HttpRequest request, bool secure);

        HttpResponse HttpPutRequest(HttpRequest request, bool secure);

        HttpResponse HttpDeleteRequest(HttpRequest request, bool secure);
    }

    /// <summary>
    /// HTTP(S) to http(s)://Address:TcpPort, Address being the one set, else the first of AddressList.
    /// </summary>
    public class HttpWebCommunication : IHttpCommunication
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler
        {
            // devices answer https with a self-signed certificate
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        private FileStream _usbLock;
        private Timer _usbLockTimer;

        public int TcpPort { get; set; }

        public string Address { get; set; }

        public List<string> AddressList { get; set; } = new List<string>();

        public DeviceConnectionType ConnectionType =>
            AddressList != null && AddressList.Count > 0 ? DeviceConnectionType.NETWORK : DeviceConnectionType.NONE;

        public string PrintQueueFriendlyName { get; set; }

        public string PrintQueueDriverName { get; set; }

        public string PortName { get; set; }

        private string DeviceAddress => Address ?? AddressList[0];

        /// <summary>
        /// Takes a lock file named after the device's address, held against other holders until released or usbDuration ms passed.
        /// </summary>
        public bool SetExclusiveUSBLock(ulong usbDuration)
        {
            try
            {
                _usbLock = new FileStream(Path.Combine(Path.GetTempPath(), DeviceAddress + ".lock"), FileMode.OpenOrCreate,
                    FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return false;
            }
            _usbLockTimer = new Timer(_ => ReleaseExclusiveUSBLock(), null, (long)usbDuration, Timeout.Infinite);
            return true;
        }

        public bool ReleaseExclusiveUSBLock()
        {
            FileStream usbLock = Interlocked.Exchange(ref _usbLock, null);
            _usbLockTimer?.Dispose();
            usbLock?.Dispose();
            return usbLock != null;
        }

        public HttpResponse HttpGetRequest(HttpRequest request, bool secure) => Send(HttpMethod.Get, request, secure);

        public List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests, bool secure)
        {
            List<HttpResponse> responses = new List<HttpResponse>();
            foreach (HttpRequest request in requests)
            {
                HttpResponse response = HttpGetRequest(request, secure);
                if (response.ResponseCode == "904")
                    return new List<HttpResponse> { response };
                responses.Add(response);
            }
            return responses;
        }

        public HttpResponse HttpPostRequest(HttpRequest request, bool secure) => Send(HttpMethod.Post, request, secure);

        public HttpResponse HttpPutRequest(HttpRequest request, bool secure) => Send(HttpMethod.Put, request, secure);

        public HttpResponse HttpDeleteRequest(HttpRequest request, bool secure) => Send(HttpMethod.Delete, request, secure);

        private HttpResponse Send(HttpMethod method, HttpRequest request, bool secure)
        {
            HttpRequestMessage message = new HttpRequestMessage(method, $"{(secure ? "https" : "http")}://{DeviceAddress}:{TcpPort}{request.Url}");
            if (!string.IsNullOrEmpty(request.Data))
                message.Content = new StringContent(request.Data, Encoding.UTF8, "application/json");
            foreach (KeyValuePair<string, string> header in request.Headers)
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            if (!string.IsNullOrEmpty(request.Password))
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + request.Password)));

            using CancellationTokenSource timeout = request.ConnectionTimeout > 0
                ? new CancellationTokenSource(request.ConnectionTimeout) : new CancellationTokenSource();
            try
            {
                using HttpResponseMessage response = Client.Send(message, timeout.Token);
                using StreamReader body = new StreamReader(response.Content.ReadAsStream());
                return new HttpResponse(((int)response.StatusCode).ToString(), body.ReadToEnd());
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                return new HttpResponse("904");
            }
        }
    }
}
