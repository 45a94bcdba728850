// The start: dotnet run --project example -- ADDRESS PIN SSID PASSPHRASE
using CDMBaseObjects;
using Com.HP.App.Device.Communication;
using Com.HP.App.HPTools.LogTools;
using SoldeTra;
using System;
using System.Collections.Generic;

// The PIN read here serves twice below: as the device's code in the wireless configuration and as
// the remote-authentication credential.
string address = args[0], pin = args[1], ssid = args[2], passphrase = args[3];

// The device reaches only this one address, and every log line it writes goes to ConsoleLogger.
SELLERELDevice device = new SELLERELDevice(new ConsoleLogger())
{
    HttpCommunication = new HttpWebCommunication { AddressList = new List<string> { address } }
};

Console.WriteLine($"IsDeviceSupportsCDM(/cdm/awc/v1): {device.IsDeviceSupportsCDM("/cdm/awc/v1")}");
Console.WriteLine($"GetCDMResources(AWC_SIGNEDPUBLICKEY): {device.GetCDMResources(ResourceName.AWC_SIGNEDPUBLICKEY, -1, null)}");
// If AwcSignedPublicKey or its value is null, an empty string goes on to validation and
// configuration.
string signedPublicKey = device.AwcSignedPublicKey?.signedPublicKey ?? string.Empty;
Console.WriteLine($"ValidateCertificate: {device.ValidateCertificate(signedPublicKey)}");
// Each step only prints its result, so a failure here does not stop the calls after it.
Console.WriteLine($"SetCDMWirelessConfiguration: {device.SetCDMWirelessConfiguration(signedPublicKey, ssid, passphrase, Guid.NewGuid(), pin, 120, 120, "en")}");
// Interpolation runs left to right, so AwcState is read only after this GetCDMResources call has
// refreshed it.
Console.WriteLine($"GetCDMResources(AWC_STATE): {device.GetCDMResources(ResourceName.AWC_STATE, -1, null)}, state {device.AwcState?.state}");
Console.WriteLine($"SetCDMRemoteAuthenticationConfig: {device.SetCDMRemoteAuthenticationConfig(true, pin, -1)}");
// Prints nothing when SetCDMToken gives null, as it does for a refused grant.
Console.WriteLine($"SetCDMToken(pin): {device.SetCDMToken(CDMGrantType.pin, pin, -1)?.token}");
// False deletes every token, not just one, and the PIN is the credential.
Console.WriteLine($"DeleteCDMToken: {device.DeleteCDMToken(false, pin, -1)}");

/// <summary>
/// Writes the library's log to the console.
/// </summary>
class ConsoleLogger : ILogger
{
    /// <summary>
    /// The message type is ignored, so info and error lines differ only in their prefix.
    /// </summary>
    public void LogInfo(string message, LogMessageType type) => Console.WriteLine($"  info: {message}");

    public void LogError(string message, LogMessageType type) => Console.WriteLine($"  error: {message}");
}
