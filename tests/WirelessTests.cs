/*
 * Tests wireless setup. The device reads the printer's signed public key, may check its
 * certificate chain, and then sends the SSID and passphrase in a form the printer decrypts with
 * its key. Success is judged by the printer's decrypted settings and by the state the device reads
 * back. The printer's self-signed chain fails ValidateCertificate, yet configuration still
 * succeeds with the key the device kept.
 */
using CDMBaseObjects;
using Jose;
using SoldeTra;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Xunit;

namespace Tests
{
    public class WirelessTests : PrinterTest
    {
        /// <summary>
        /// Fails the test at once if the key cannot be read, so no later step runs with a missing
        /// key.
        /// </summary>
        private string SignedPublicKey()
        {
            Assert.True(Device.GetCDMResources(ResourceName.AWC_SIGNEDPUBLICKEY, -1, null));
            return Device.AwcSignedPublicKey.signedPublicKey;
        }

        private void AssertPrinterConfigured()
        {
            // In the printer's decrypted settings, the SSID sits under ssid and the passphrase
            // under password.
            Assert.Equal("Office", Printer.WirelessSettings["ssid"].ToString());
            Assert.Equal("pass phrase", Printer.WirelessSettings["password"].ToString());
            Assert.True(Device.GetCDMResources(ResourceName.AWC_STATE, -1, null));
            Assert.Equal("configured", Device.AwcState.state);
        }

        [Fact]
        public void ValidateCertificateRefusesAnUnregisteredChainButKeepsTheKey()
        {
            Assert.False(Device.ValidateCertificate(SignedPublicKey()));

            // the key kept by ValidateCertificate is used, not the one passed here
            Assert.True(Device.SetCDMWirelessConfiguration("not used", "Office", "pass phrase", Guid.NewGuid(), Pin, 120, 120, "en"));
            AssertPrinterConfigured();
        }

        [Fact]
        public void SetCDMWirelessConfigurationTakesTheKeyFromTheJwtWithoutValidation()
        {
            Assert.True(Device.SetCDMWirelessConfiguration(SignedPublicKey(), "Office", "pass phrase", Guid.NewGuid(), Pin, 120, 120, "en"));
            AssertPrinterConfigured();
        }

        [Fact]
        public void WirelessSetupFailsForAKeyThatIsNoJwtOrNotThePrinters()
        {
            Assert.False(Device.ValidateCertificate("no jwt"));
            Assert.False(Device.SetCDMWirelessConfiguration("no jwt", "Office", "pass phrase", Guid.NewGuid(), Pin, 120, 120, "en"));
            // A fresh device, with no key kept from an earlier ValidateCertificate, must fail on
            // the same input.
            Assert.False(NewDevice("127.0.0.1").SetCDMWirelessConfiguration("no jwt", "Office", "pass phrase", Guid.NewGuid(), Pin, 120, 120, "en"));

            using RSA otherKey = RSA.Create(2048);
            // A well-formed JWT signed with another key: the device takes it as a key, but the
            // printer cannot decrypt what was made for that key, answers 400, and keeps no
            // settings.
            string otherJwt = JWT.Encode(new Dictionary<string, object> { ["public_key"] = Convert.ToBase64String(otherKey.ExportSubjectPublicKeyInfo()) },
                otherKey, JwsAlgorithm.RS256);
            SELLERELDevice device = NewDevice("127.0.0.1");
            Assert.False(device.SetCDMWirelessConfiguration(otherJwt, "Office", "pass phrase", Guid.NewGuid(), Pin, 120, 120, "en"));
            Assert.Equal("400", device.CdmApiStatus);
            Assert.Null(Printer.WirelessSettings);
        }
    }
}
