// Stand-in for the device library (not available here): the registered device roots and the JWT claim reader
// that SELLERELDevice.cs validates a device's signed public key with. JOSE itself is jose-jwt's.
using Jose;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Com.HP.App.Device
{
    public enum CryptoStatus
    {
        None,
        ValidationFailed
    }

    /// <summary>
    /// The roots that device keys must chain to.
    /// </summary>
    public class HpDeviceRootCertRegister
    {
        public static HpDeviceRootCertRegister Singleton { get; } = new HpDeviceRootCertRegister();

        internal X509Certificate2Collection Certs { get; } = new X509Certificate2Collection();

        public void ClearCerts()
        {
            Certs.Clear();
        }

        /// <param name="base64Der">base64 DER certificates</param>
        public void AddCerts(params string[] base64Der)
        {
            foreach (string cert in base64Der)
                Certs.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(cert)));
        }
    }

    /// <summary>
    /// Reads claims from a JWT, checking on request that it is signed by a device certificate chaining to a registered root.
    /// </summary>
    public class CryptoGraphicUtils
    {
        public CryptoStatus CryptoError { get; private set; }

        /// <returns>The claim's value; null when absent or, with validate, when validation failed (CryptoError says so).</returns>
        public string GetClaimFromJwt(string jwt, string claim, bool validate)
        {
            CryptoError = CryptoStatus.None;
            IDictionary<string, object> payload = JWT.Payload<IDictionary<string, object>>(jwt);
            if (validate && !IsSignedByRegisteredDevice(jwt))
            {
                CryptoError = CryptoStatus.ValidationFailed;
                return null;
            }
            return payload.TryGetValue(claim, out object value) ? value?.ToString() : null;
        }

        private static bool IsSignedByRegisteredDevice(string jwt)
        {
            if (!(JWT.Headers(jwt).TryGetValue("x5c", out object x5c) && x5c is IEnumerable chainData))
                return false;
            X509Certificate2[] certs = chainData.Cast<object>()
                .Select(c => X509CertificateLoader.LoadCertificate(Convert.FromBase64String(c.ToString()))).ToArray();
            if (certs.Length == 0)
                return false;

            using X509Chain chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.CustomTrustStore.AddRange(HpDeviceRootCertRegister.Singleton.Certs);
            chain.ChainPolicy.ExtraStore.AddRange(certs.Skip(1).ToArray());
            if (!chain.Build(certs[0]))
                return false;
            try
            {
                JWT.Decode(jwt, certs[0].GetRSAPublicKey(), JwsAlgorithm.RS256);
                return true;
            }
            catch (Exception e) when (e is IntegrityException || e is CryptographicException)
            {
                return false;
            }
        }
    }
}
