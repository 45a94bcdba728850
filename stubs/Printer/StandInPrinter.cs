// Stand-in printer (no printer can be had here): a small CDM server on http://127.0.0.1:8080 that answers what
// SELLERELDevice asks, with its own RSA key and self-signed certificate, a PIN, a push button and tokens.
using Jose;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace Printer
{
    /// <summary>
    /// A push button session: pending until pressed, or expired once its timeout passed.
    /// </summary>
    public class PushButtonSession
    {
        private readonly DateTime _started = DateTime.UtcNow;

        public PushButtonSession(int timeout)
        {
            Timeout = timeout;
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int Timeout { get; }

        public bool Pressed { get; set; }

        public string Status => Pressed ? "pressed" : DateTime.UtcNow > _started.AddSeconds(Timeout) ? "expired" : "pending";
    }

    /// <summary>
    /// The printer, serving from construction until disposed.
    /// </summary>
    public class StandInPrinter : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080";
        private const string version = "1.0.0";

        private readonly string _pin;
        private readonly RSA _key = RSA.Create(2048);
        private readonly string _signedPublicKey;
        private readonly WebApplication _app;

        public StandInPrinter(string pin)
        {
            _pin = pin;
            using X509Certificate2 certificate = new CertificateRequest("CN=Stand-in printer", _key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            _signedPublicKey = JWT.Encode(
                new Dictionary<string, object> { ["public_key"] = Convert.ToBase64String(_key.ExportSubjectPublicKeyInfo()) },
                _key, JwsAlgorithm.RS256, new Dictionary<string, object> { ["x5c"] = new[] { Convert.ToBase64String(certificate.RawData) } });

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(Url);
            _app = builder.Build();
            Map();
            _app.Start();
        }

        /// <summary>
        /// The wireless settings decrypted from the last wireless configuration, null before one.
        /// </summary>
        public JsonObject WirelessSettings { get; private set; }

        public string PushbuttonEnabled { get; private set; } = "true";

        public Dictionary<string, PushButtonSession> Sessions { get; } = new Dictionary<string, PushButtonSession>();

        public List<string> Tokens { get; } = new List<string>();

        /// <summary>
        /// Presses the push button: every pending session is pressed.
        /// </summary>
        public void Press()
        {
            foreach (PushButtonSession session in Sessions.Values)
                if (session.Status == "pending")
                    session.Pressed = true;
        }

        /// <summary>
        /// Blocks until the printer is stopped (Ctrl+C, SIGTERM).
        /// </summary>
        public void WaitForShutdown() => _app.WaitForShutdown();

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _key.Dispose();
        }

        private bool HasPin(HttpRequest request)
        {
            string authorization = request.Headers.Authorization;
            if (authorization == null || !authorization.StartsWith("Basic "))
                return false;
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring("Basic ".Length)));
            return credentials.Substring(credentials.IndexOf(':') + 1) == _pin;
        }

        private void Map()
        {
            _app.MapGet("/cdm/servicesDiscovery", () => Results.Json(new
            {
                version,
                services = new[] { new { serviceGun = "/cdm/awc/v1" }, new { serviceGun = "/cdm/remoteAuthentication/v1" } }
            }));
            foreach (string capabilities in new[] { "/cdm/awc/v1/capabilities", "/cdm/awc/v1/printerDiscovery", "/cdm/remoteAuthentication/v1/capabilities" })
                _app.MapGet(capabilities, () => Results.Json(new { version }));

            _app.MapGet("/cdm/awc/v1/signedPublicKey", () => Results.Json(new { version, signedPublicKey = _signedPublicKey }));
            _app.MapPut("/cdm/awc/v1/wirelessConfiguration", (JsonObject body) =>
            {
                try
                {
                    WirelessSettings = JsonNode.Parse(JWT.Decode(body["wirelessConfiguration"].ToString(), _key)).AsObject();
                }
                catch (Exception)
                {
                    return Results.BadRequest();
                }
                return Results.Json(new { version });
            });
            _app.MapGet("/cdm/awc/v1/state", () => Results.Json(new { version, state = WirelessSettings == null ? "notConfigured" : "configured" }));

            _app.MapGet("/cdm/remoteAuthentication/v1/config", () => Results.Json(new { version, pushbuttonEnabled = PushbuttonEnabled }));
            _app.MapPut("/cdm/remoteAuthentication/v1/config", (HttpRequest request, JsonObject body) =>
            {
                if (!HasPin(request))
                    return Results.Unauthorized();
                PushbuttonEnabled = body["pushbuttonEnabled"]?.ToString();
                return Results.Json(new { version, pushbuttonEnabled = PushbuttonEnabled });
            });

            _app.MapPost("/cdm/remoteAuthentication/v1/pushbuttons", (JsonObject body) =>
            {
                if (PushbuttonEnabled == "false")
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                string id = body["pushbuttonSessionId"]?.ToString();
                if (id == null)
                {
                    id = Guid.NewGuid().ToString("N");
                    Sessions[id] = new PushButtonSession((int)body["pushbuttonTimeout"]);
                }
                else if (!Sessions.ContainsKey(id))
                {
                    return Results.NotFound();
                }
                return Results.Json(new { version, pushbuttonSessionId = id }, statusCode: StatusCodes.Status201Created);
            });
            _app.MapGet("/cdm/remoteAuthentication/v1/pushbuttons/{id}", (string id) =>
                Sessions.TryGetValue(id, out PushButtonSession session) ? Results.Json(new { version, status = session.Status }) : Results.NotFound());

            _app.MapPost("/cdm/remoteAuthentication/v1/tokens", (JsonObject body) =>
            {
                string grantType = body["grantType"]?.ToString(), code = body["code"]?.ToString();
                bool granted = grantType == "pin" ? code == _pin
                    : grantType == "pushbutton" && code != null && Sessions.TryGetValue(code, out PushButtonSession session) && session.Status == "pressed";
                if (!granted)
                    return Results.Unauthorized();
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                Tokens.Add(token);
                return Results.Json(new { version, token }, statusCode: StatusCodes.Status201Created);
            });
            _app.MapDelete("/cdm/remoteAuthentication/v1/tokens", (HttpRequest request) =>
            {
                if (!HasPin(request))
                    return Results.Unauthorized();
                Tokens.Clear();
                return Results.Json(new { version });
            });
            _app.MapDelete("/cdm/remoteAuthentication/v1/tokens/{n:int:min(0)}", (HttpRequest request, int n) =>
            {
                if (!HasPin(request))
                    return Results.Unauthorized();
                if (n >= Tokens.Count)
                    return Results.NotFound();
                Tokens.RemoveAt(n);
                return Results.Json(new { version });
            });
        }
    }
}
