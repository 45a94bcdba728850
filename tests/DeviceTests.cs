/*
 * xUnit tests of SELLERELDevice, run against a printer reached through Device, Printer, Pin and
 * NewDevice, which are inherited from PrinterTest. They cover the exclusive lock, the device facts
 * taken from the communication object, HTTP verbs falling back across addresses with the device
 * password as credential, service discovery, and resource reads. Each check pairs the device's
 * return value with CdmApiStatus, which these tests read as the status code of the last request,
 * or with the printer's own state read straight from Printer.
 */
using CDMBaseObjects;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.HPHTTPProxy;
using Printer;
using SoldeTra;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class DeviceTests : PrinterTest
    {
        [Fact]
        public void ExclusiveUsbLockHoldsAgainstOthersUntilReleased()
        {
            SELLERELDevice other = NewDevice("127.0.0.1");

            Assert.True(Device.SetExclusiveUsbLock(60000));
            Assert.False(other.SetExclusiveUsbLock(60000));
            Assert.True(Device.ReleaseExclusiveUsbLock());
            Assert.True(other.SetExclusiveUsbLock(60000));
            Assert.True(other.ReleaseExclusiveUsbLock());

            // A device with no HttpCommunication has nothing to lock, so both calls throw
            // NotSupportedException rather than return false.
            SELLERELDevice unconnected = new SELLERELDevice(null);
            Assert.Throws<NotSupportedException>(() => unconnected.SetExclusiveUsbLock(60000));
            Assert.Throws<NotSupportedException>(() => unconnected.ReleaseExclusiveUsbLock());
        }

        [Fact]
        public void DeviceInfoComesFromTheCommunication()
        {
            // Every device fact below is read from the communication object's properties, and
            // Address is the first of the two list entries.
            SELLERELDevice device = new SELLERELDevice(null)
            {
                HttpCommunication = new HttpWebCommunication
                {
                    AddressList = new List<string> { "127.0.0.1", "127.0.0.3" },
                    PrintQueueFriendlyName = "Office",
                    PrintQueueDriverName = "CDM driver",
                    PortName = "IP_127.0.0.1"
                }
            };

            Assert.True(device.IsNetworkConnected);
            Assert.Equal("127.0.0.1", device.Address);
            Assert.Equal("Office", device.PrinterFriendlyName);
            Assert.Equal("CDM driver", device.PrinterDriverName);
            Assert.Equal("IP_127.0.0.1", device.PortName);

            // With no address given, the device reports no network connection and a null Address
            // instead of throwing.
            SELLERELDevice unaddressed = NewDevice();
            Assert.False(unaddressed.IsNetworkConnected);
            Assert.Null(unaddressed.Address);
        }

        [Fact]
        public void HttpRequestsMoveToTheNextAddressAndCarryTheDevicePassword()
        {
            // nothing listens on 127.0.0.2: each request reaches the printer only through TryConnect
            SELLERELDevice Fallback()
            {
                // A new device for every request, so each request starts again from the
                // unreachable first address. DevicePassword carries the PIN that the printer's
                // config and token-deletion endpoints require.
                SELLERELDevice device = NewDevice("127.0.0.2", "127.0.0.1");
                device.DevicePassword = Pin;
                return device;
            }

            // The printer's own flag confirms that the PUT body really arrived through the
            // fallback address.
            Assert.Equal("200", Fallback().HttpPutRequest(new HttpRequest("/cdm/remoteAuthentication/v1/config",
                "{\"pushbuttonEnabled\":\"false\"}", HttpRequest.MethodFilter.PUT)).ResponseCode);
            Assert.Equal("false", Printer.PushbuttonEnabled);

            Assert.Equal("201", Fallback().HttpPostRequest(new HttpRequest("/cdm/remoteAuthentication/v1/tokens",
                "{\"grantType\":\"pin\",\"code\":\"" + Pin + "\"}", HttpRequest.MethodFilter.POST)).ResponseCode);
            Assert.Single(Printer.Tokens);

            // Deleting all tokens also needs the password, and it removes the token that the POST
            // above created.
            Assert.Equal("200", Fallback().HttpDeleteRequest(new HttpRequest("/cdm/remoteAuthentication/v1/tokens",
                HttpRequest.MethodFilter.DELETE)).ResponseCode);
            Assert.Empty(Printer.Tokens);

            HttpResponse config = Fallback().HttpGetRequest(new HttpRequest("/cdm/remoteAuthentication/v1/config", HttpRequest.MethodFilter.GET));
            Assert.Equal("200", config.ResponseCode);
            Assert.Contains("\"pushbuttonEnabled\":\"false\"", config.ResponseStringData);

            // A 404 does not stop the batch: one response comes back per request, in request
            // order.
            List<HttpResponse> responses = Fallback().MultipleHttpGetRequests(new List<HttpRequest>
            {
                new HttpRequest("/cdm/awc/v1/state", HttpRequest.MethodFilter.GET),
                new HttpRequest("/cdm/awc/v1/unknown", HttpRequest.MethodFilter.GET)
            });
            Assert.Equal(new[] { "200", "404" }, responses.Select(response => response.ResponseCode));

            // With only the unreachable address, the failure comes back as response code 904
            // instead of an exception.
            Assert.Equal("904", NewDevice("127.0.0.2").HttpGetRequest(new HttpRequest("/cdm/awc/v1/state", HttpRequest.MethodFilter.GET)).ResponseCode);
        }

        [Fact]
        public void IsDeviceSupportsCDMFindsOnlyListedServices()
        {
            // Only services listed in the printer's discovery answer count, and /cdm/print/v1 is
            // not among them.
            Assert.True(Device.IsDeviceSupportsCDM("/cdm/awc/v1"));
            Assert.True(Device.IsDeviceSupportsCDM("/cdm/remoteAuthentication/v1"));
            Assert.False(Device.IsDeviceSupportsCDM("/cdm/print/v1"));
        }

        [Fact]
        public void GetCDMResourcesReadsEachResource()
        {
            // The push-button session resource needs a session id, so it is skipped here and read
            // below with one; every other resource is read with a null id.
            foreach (ResourceName resource in Enum.GetValues<ResourceName>().Where(r => r != ResourceName.REMOTEAUTHENTICATION_PUSHBUTTONS_SESSIONID))
            {
                Assert.True(Device.GetCDMResources(resource, -1, null), resource.ToString());
                Assert.Equal("200", Device.CdmApiStatus);
            }
            Assert.Equal("1.0.0", Device.AwcCapabilities.version);
            Assert.Equal("1.0.0", Device.AwcPrinterDiscovery.version);
            Assert.Equal("1.0.0", Device.RemoteCapabilities.version);
            // A compact JWT begins with ey, the base64url form of the opening brace of its JSON
            // header.
            Assert.StartsWith("ey", Device.AwcSignedPublicKey.signedPublicKey);
            Assert.Equal("notConfigured", Device.AwcState.state);
            Assert.Equal("true", Device.RemoteConfig.pushbuttonEnabled);

            // A 30-second session put straight into the printer, so it is still pending when read.
            Printer.Sessions["session1"] = new PushButtonSession(30);
            Assert.True(Device.GetCDMResources(ResourceName.REMOTEAUTHENTICATION_PUSHBUTTONS_SESSIONID, -1, "session1"));
            Assert.Equal("pending", Device.RemotePushbuttonStatus.status);

            // An unknown session makes the read fail, and the printer's 404 is kept as the status.
            Assert.False(Device.GetCDMResources(ResourceName.REMOTEAUTHENTICATION_PUSHBUTTONS_SESSIONID, -1, "unknown"));
            Assert.Equal("404", Device.CdmApiStatus);
        }

        [Fact]
        public void GetCDMDataReturnsTheBodyOrNothing()
        {
            // The raw body comes back on success; an error status gives an empty string, not null.
            Assert.Contains("\"state\":\"notConfigured\"", Device.GetCDMData("/cdm/awc/v1/state"));
            Assert.Equal("200", Device.CdmApiStatus);

            Assert.Equal(string.Empty, Device.GetCDMData("/cdm/awc/v1/unknown"));
            Assert.Equal("404", Device.CdmApiStatus);
        }
    }
}
