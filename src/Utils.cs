using Com.HP.App.Device;
using Jose;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;

namespace SoldeTra
{
    /// <summary>
    /// CDM helpers.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Prepares the wireless settings for the device: their JSON in a compact JWE (RSA-OAEP-256, A256GCM) for its public key.
        /// </summary>
        /// <param name="publicKey">base64 DER SubjectPublicKeyInfo (RSA), or the jwt holding it as its public_key claim</param>
        /// <param name="publicKeyIsJwt">true when publicKey is the jwt</param>
        /// <returns>compact JWE</returns>
        public static string PrepareWirelessSettings(string publicKey, string ssid, string password, Guid uuid, string pin,
            int pbTimeOut, int configTimeOut, string language, bool publicKeyIsJwt = false)
        {
            if (publicKeyIsJwt)
                publicKey = new CryptoGraphicUtils().GetClaimFromJwt(publicKey, "public_key", false);

            using RSA rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);

            string settings = JsonConvert.SerializeObject(new { ssid, password, uuid, pin, pbTimeOut, configTimeOut, language });
            return JWT.Encode(settings, rsa, JweAlgorithm.RSA_OAEP_256, JweEncryption.A256GCM);
        }
    }
}
