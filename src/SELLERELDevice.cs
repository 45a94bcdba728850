using CDMBaseObjects;
using Com.HP.App.Device;
using Com.HP.App.Device.Communication;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.Device.DeviceSettings;
using Com.HP.App.HPTools.LogTools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SoldeTra
{
    /// <summary>
    /// CDM portable communication device.
    /// </summary>
    public class SELLERELDevice : IHpCommunicationDevice
    {
        /// <summary>
        /// Sink for every diagnostic message in this class; it is never checked for null, so a null
        /// logger fails on the first lock timeout or request log line.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// One writer lock per device instance, taken by the transport setter, the password setter
        /// and every HTTP wrapper, so that only one request (including its failover and retry) is
        /// in flight at a time. Reads of the transport and password are not locked.
        /// </summary>
        private ReaderWriterLock _deviceReaderWriterLock;
        /// <summary>
        /// Milliseconds to wait for the writer lock: 180000 ms is three minutes. When the wait runs
        /// out, AcquireWriterLock throws ApplicationException, which every lock user catches and
        /// logs.
        /// </summary>
        private readonly int _deviceReaderWriterLockTimeout;
        /// <summary>
        /// Set only through the HttpCommunication setter, which ignores null, so once assigned it
        /// can only be replaced and never cleared. SetExclusiveUsbLock and ReleaseExclusiveUsbLock
        /// read this field directly; the other members go through the private getter.
        /// </summary>
        private IHttpCommunication _httpCommunication;
        /// <summary>
        /// Starts as null and is written under the writer lock. SetPassword copies it into each
        /// outgoing request that has no password of its own.
        /// </summary>
        private string _devicePassword;
        private string m_deviceUserName;
        private string m_deviceAuthResponseCode;
        /// <summary>
        /// Cached result of the capabilities probe. TryConnect clears it before each failover pass,
        /// so every pass probes again; GetCapabilitiesWithoutRetry skips the request only while it
        /// is still true within that pass.
        /// </summary>
        private bool _capabilityRetireved;
        /// <summary>
        /// Becomes true on the first ValidateCertificate call and is never reset. From then on,
        /// SetCDMWirelessConfiguration builds its payload from the key stored by validation instead
        /// of from the token passed to it.
        /// </summary>
        private bool _certificateValidationAttempted;

        /// <summary>
        /// cdm awc capabilities
        /// </summary>
        public CDMAWCCapabilities AwcCapabilities { get; set; }

        /// <summary>
        /// cdm awc signed public key
        /// </summary>
        public CDMAWCSignedPublicKey AwcSignedPublicKey { get; set; }

        /// <summary>
        /// cdm awc wireless configuration
        /// </summary>
        public CDMAWCWirelessConfiguration AwcWirelessConfig { get; set; }

        /// <summary>
        /// cdm awc printer discovery
        /// </summary>
        public CDMAWCPrinterDiscovery AwcPrinterDiscovery { get; set; }

        /// <summary>
        /// cdm awc state
        /// </summary>
        public CDMAWCState AwcState { get; set; }

        /// <summary>
        /// cdm remote authentication capabilities
        /// </summary>
        public CDMRemoteAuthenticationCapabilities RemoteCapabilities { get; set; }

        /// <summary>
        /// cdm remote authentication config
        /// </summary>
        public CDMRemoteAuthenticationConfig RemoteConfig { get; set; }

        /// <summary>
        /// cdm remote authentication push button
        /// </summary>
        public CDMRemoteAuthenticationPushButton RemotePushButton { get; set; }

        /// <summary>
        /// cdm remote authentication token
        /// </summary>
        public CDMRemoteAuthenticationToken RemoteToken { get; set; }

        /// <summary>
        /// cdm remote authentication push button status
        /// </summary>
        public CDMRemoteAuthenticationPushbuttonStatus RemotePushbuttonStatus { get; set; }

        /// <summary>
        /// cdm api status
        /// </summary>
        public string CdmApiStatus { get; set; }

        #region IHpCommunicationDevice implementation

        //This holds the public key from the public key certificate
        private string _publicKeyForWirelessPayload = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SELLERELDevice"/> class.
        /// </summary>
        /// <param name="logger">ILogger object</param>
        public SELLERELDevice(ILogger logger)
        {
            // The logger is stored as given, with no null check.
            _logger = logger;
            // The lock is created here, before any property can be set, because the
            // HttpCommunication and DevicePassword setters acquire it.
            _deviceReaderWriterLock = new ReaderWriterLock();
            // The three-minute wait applies to every caller, so a request that hangs inside the
            // transport can block others for up to this long before they give up with a synthetic
            // "904".
            _deviceReaderWriterLockTimeout = 180000;
        }


        /// <summary>
        /// Gets or sets the HttpCommunication enitity object for comminicating with https interface.
        /// </summary>
        /// <value>
        /// HttpCommunication enitity.
        /// </value>
        public IHttpCommunication HttpCommunication
        {
            // The getter is private and unlocked. Outside code can assign a transport but cannot
            // read it back, and the wrappers read it while already holding the writer lock.
            private get
            {
                return _httpCommunication;
            }

            
            // The swap happens under the writer lock, so a new transport cannot replace the old
            // one while a request or failover pass is using it.
            set
            {
                try
                {
                    // If another thread holds the lock for the full timeout, this throws
                    // ApplicationException. The catch below then only logs, and the previous
                    // transport stays in place.
                    _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);
                    // Assigning null is ignored rather than clearing the transport, so the
                    // previous transport (if any) stays active.
                    if (value != null)
                    {
                        _httpCommunication = value;
                        // Every transport assigned here gets its TcpPort forced to 8080,
                        // overwriting whatever the caller configured before handing it over.
                        _httpCommunication.TcpPort = 8080;
                    }
                        
                }
                catch (ApplicationException)
                {
                    // The timeout is only logged. The caller gets no exception and cannot tell
                    // that the assignment did not happen.
                    _logger.LogError("HttpCommunication, Device ReaderWriterLock timed out", LogMessageType.Important);
                }
                finally
                {
                    // The release is guarded because the finally block also runs after a timed-out
                    // acquire, when no lock is held and releasing would throw.
                    if (_deviceReaderWriterLock.IsWriterLockHeld)
                    {
                        _deviceReaderWriterLock.ReleaseWriterLock();
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether [use secure connection].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use secure connection]; otherwise, <c>false</c>.
        /// </value>
        public bool UseSecureConnection { get; set; }

        /// <summary>
        /// Sets the exclusive usb lock.  This will underneath create a USB file handler and request an exclusive lock on that file handler.  That will prevent any other
        /// application on the system from creating a file handler to that USB resource.
        /// </summary>
        /// <param name="usbDuration">UsbDuration is the amount of time that you wish to keep this "exclusive" lock for.</param>
        /// <returns>True if the lock was obtained. False on timeout (basically someone else has a lock)</returns>
        public bool SetExclusiveUsbLock(ulong usbDuration)
        {
            // Reads the field rather than the private getter and takes no device lock, so the call
            // can run while an HTTP request is in progress.
            if (_httpCommunication == null)
                throw new NotSupportedException(
                    "You must set the HttpCommunication Property before calling this method!");
            // Whether the lock was obtained is decided entirely by the transport; this method only
            // forwards the duration and the result.
            return _httpCommunication.SetExclusiveUSBLock(usbDuration);
        }

        /// <summary>
        /// Releases the exclusive usb lock.  This will remove the application file handle, which will allow any other application to obtain a USB resource handle.
        /// </summary>
        /// <returns></returns>
        public bool ReleaseExclusiveUsbLock()
        {
            // Same precondition as SetExclusiveUsbLock: an unset transport raises
            // NotSupportedException, not a null reference error.
            if (_httpCommunication == null)
                throw new NotSupportedException(
                    "You must set the HttpCommunication Property before calling this method!");
            return _httpCommunication.ReleaseExclusiveUSBLock();
        }

        #region Device Table Interface

        /// <summary>
        /// Gets a value indicating the datamodel type.
        /// The value will only be available after TryDevicePassword is called.
        /// </summary>
        /// <value>
        /// The type of the data model.
        /// </value>
        public DeviceDataModelType DataModelType => throw new NotImplementedException();

        /// <summary>
        /// Return the network status of the device.
        /// echcheck provides additional info on instrumentation
        /// </summary>
        public bool IsNetworkConnected
        {
            get
            {
                bool connectionStatus = true;

                // Any connection type other than NONE counts as connected. HttpCommunication is
                // dereferenced without a null check, so reading this before a transport is
                // assigned throws NullReferenceException.
                if (HttpCommunication.ConnectionType == DeviceConnectionType.NONE)
                    connectionStatus = false;
                return connectionStatus;
            }
        }

        /// <summary>
        /// A friendly name for the device
        /// </summary>
        public string PrinterFriendlyName => HttpCommunication.PrintQueueFriendlyName;

        /// <summary>
        /// The Printer driver name
        /// </summary>
        public string PrinterDriverName => HttpCommunication.PrintQueueDriverName;

        /// <summary>
        /// Gets the name of the port.
        /// </summary>
        /// <value>
        /// The name of the port.
        /// </value>
        public string PortName => HttpCommunication.PortName;

        /// <summary>
        /// The Device IP address
        /// </summary>
        public string Address
        {
            get
            {
                string address = null;

                // Always reports the first list entry. TryConnect changes the transport's Address
                // during failover but not the list, so after a failover this can differ from the
                // address actually in use.
                if (HttpCommunication.AddressList != null && HttpCommunication.AddressList.Count > 0)
                {
                    // Use the First Address in HttpCommunication.AddressList[0]
                    address = HttpCommunication.AddressList[0];
                }
                return address;
            }
        }

        /// <summary>
        /// The MAC address of the device.
        /// </summary>
        public string MacAddress => throw new NotImplementedException();

        /// <summary>
        /// Stores the mac address if it isn't already stored.
        /// </summary>
        /// <returns>true if the MAC address is available, false otherwise</returns>
        public bool StoreMacAddress()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The Make and Model
        /// </summary>
        public string MakeAndModelBase => throw new NotImplementedException();

        /// <summary>
        /// The Make and Model with any "productConfigDyn" options appended
        /// </summary>
        public string MakeAndModel => throw new NotImplementedException();

        /// <summary>
        /// The Make and Model with the the colors that should be used for Firmware downloads
        /// </summary>
        public string MakeAndModelFirmwareDownload => throw new NotImplementedException();

        /// <summary>
        /// The Serial Number
        /// </summary>
        public string SerialNumber => throw new NotImplementedException();

        /// <summary>
        /// The Firmware Revision
        /// </summary>
        public DateTime? FwRevision => throw new NotImplementedException();

        /// <summary>
        /// Gets the product number.
        /// </summary>
        public string ProductNumber => throw new NotImplementedException();

        /// <summary>
        /// Gets the service id.
        /// </summary>
        public string ServiceId => throw new NotImplementedException();

        /// <summary>
        /// Gets the state of the device
        /// </summary>
        public DeviceState DeviceState => throw new NotImplementedException();

        /// <summary>
        /// Gets the if a fw update is ready
        /// </summary>
        public bool IsDeviceFwUpdateReady => throw new NotImplementedException();

        /// <summary>
        /// Is ePrint Capable
        /// </summary>
        public bool IsEPrintCapable => throw new NotImplementedException();

        /// <summary>
        /// Retrieves the localized EPrint opt in URL.
        /// produed by language dev team and added to the product when it is built
        /// </summary>
        public string EPrintOptInUrl => throw new NotImplementedException();

        #endregion

        #region PcCert/DeviceAuthentication interface


        /// <summary>
        /// This is the device authorization response code or auth token.
        /// </summary>
        /// <value> The current device authorization response code.  This will be an empty string if unset. </value>
        public string DeviceAuthResponseCode
        {
            get
            {
                return m_deviceAuthResponseCode;
            }
            set
            {
                m_deviceAuthResponseCode = value;
            }
        }

        /// <summary>
        /// This is the device authorization username.
        /// </summary>
        /// <value> The current device authorization username.  This will be an empty string if unset. </value>
        public string DeviceUserName
        {
            get
            {
                return m_deviceUserName;
            }
            set
            {
                m_deviceUserName = value;
            }
        }

        /// <summary>
        /// Sets the NVRam password.
        /// </summary>
        /// <value> The NVRam password to set.  This will be an empty string if the password is unset. </value>
        public string DevicePassword
        {
            // Private read so the password can only flow into requests via SetPassword. Like the
            // transport getter, it is read without taking the lock.
            private get
            {
                return _devicePassword;
            }
            set
            {
                 
                try
                {
                    // Writing under the writer lock means a password change waits until any
                    // in-flight request, with its possible retry, has finished. That request
                    // therefore keeps using the password it started with.
                    _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);
                    _devicePassword = value;
                }
                catch (ApplicationException)
                {
                    // On timeout the new password is silently not stored, so a following request
                    // still carries the old one.
                    _logger.LogError("DevicePassword, Device ReaderWriterLock timed out", LogMessageType.Important);
                }
                finally
                {
                    if (_deviceReaderWriterLock.IsWriterLockHeld)
                    {
                        _deviceReaderWriterLock.ReleaseWriterLock();
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether [is device password set].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is device password set]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDevicePasswordSet => throw new NotImplementedException();

        /// <summary>
        /// Test the given password.
        /// This equates to a call to HttpCommunication.HttpPutRequest with a zero length data buffer,
        /// emulating the check done by  HP-SCAN/SendData, or to a sacrificial get.
        /// (Check the asserted password set state in ESCPHTTPCommunication for verification)
        /// </summary>
        /// <param name="passwd"> The value of the test password. </param>
        /// <returns> True on successful set, false on error. </returns>
        public bool TryDevicePassword(string passwd)
        {
            throw new NotImplementedException(); // Not needed here, but on Device Manager. Using PWC instead
        }

        #endregion PcCert/DeviceAuthentication interface
 
        #region Wifi Direct
        /// <summary>
        /// Gets the unique printer id string.
        /// </summary>
        public string PrinterId => throw new NotImplementedException();

        /// <summary>
        /// Sends the RAW data to device on the specified TCP port.
        /// </summary>
        /// <param name="data"> The data (e.g. Status discovery broadcast) to be sent. </param>
        /// <param name="tcpPort"> The TCP port on which data is to be sent. </param>
        public void SendRawDataToDevice(byte[] data, int tcpPort)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enable Wifi Direct Opt In, for printer to listen for wifi direct status discovery broadcast packets.
        /// </summary>
        public void EnableWsOptIn()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Disable WiFi Direct Opt In.
        /// </summary>
        public void DisableWsOptIn()
        {
            throw new NotImplementedException();
        }
        #endregion Wifi Direct

        #region ReflowInterface

        /// <summary>
        /// Determines whether [is direct print supported].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is direct print supported]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDirectPrintSupported => throw new NotImplementedException();

        /// <summary>
        /// Get/Sets whether Direct is Enabled. Use this to check if direct is enabled.<br/>
        /// This property will only return "true" if the Reflow feature is supported
        /// for this device and the specific devices feature settings are enabled.
        /// </summary>
        public bool IsDirectPrintEnabled
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        #endregion

        #region IHTTPProxy interface

        /// <summary>
        /// Sends a GET under the device lock. If the transport reports "904", it tries to reach the
        /// device at another address and repeats the GET once; the second response is returned
        /// whatever its code. Only ApplicationException is caught here, so other exceptions from
        /// the transport or from TryConnect reach the caller after the lock is released.
        /// </summary>
        public HttpResponse HttpGetRequest(HttpRequest request)
        {

            HttpResponse response;

            try
            {
                // The lock covers the password copy, the first attempt, the failover and the retry
                // as one unit, so another thread cannot change the address or password between the
                // attempts.
                _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);
                // The password must be attached before the first send, and the same request object
                // is reused for the retry. A request that already carries its own password keeps
                // it.
                SetPassword(request);
                response = HttpCommunication.HttpGetRequest(request, UseSecureConnection);
                // Only "904" triggers a retry; any other failure code, such as an HTTP error
                // status, is returned as is.
                if (response.ResponseCode.Equals("904"))
                {
                    // If TryConnect finds no other reachable address, the original "904" response
                    // is returned unchanged.
                    if (TryConnect())
                        response = HttpCommunication.HttpGetRequest(request, UseSecureConnection);
                }
            }
            catch (ApplicationException)
            {
                _logger.LogError("HttpGetRequest(), Device ReaderWriterLock timed out", LogMessageType.Important);
                // A lock timeout is reported as a synthetic connection-error response, so callers
                // handle it like an unreachable device and never see the exception.
                response = new HttpResponse("904");//connection error - String constant found in Utility.ReturnCodes interface.
            }
            finally
            {
                if (_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    _deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
            return response;
        }


        /// <summary>
        /// Batch form of HttpGetRequest: every request gets the stored password and the whole list
        /// goes to the transport in one call under the device lock.
        /// </summary>
        public List<HttpResponse> MultipleHttpGetRequests(List<HttpRequest> requests)
        {
            List<HttpResponse> responses;

            try
            {
                _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);

                // A null list is passed through to the transport unchanged. Only the password step
                // is skipped, so the transport's handling of null decides the result.
                if (requests != null)
                {
                    requests.ForEach(request => SetPassword(request));
                }

                responses = HttpCommunication.MultipleHttpGetRequests(requests, UseSecureConnection);

                // Failover runs only when the transport returned exactly one response and it is
                // "904". For example, two requests answered with ["904", "904"] are returned
                // without a retry, while a single ["904"] triggers TryConnect and one repeat of
                // the whole batch.
                if (responses != null && responses.Count == 1 && (responses[0].ResponseCode.Equals("904")))
                {
                    if (TryConnect())
                        responses = HttpCommunication.MultipleHttpGetRequests(requests, UseSecureConnection);
                }
            }
            catch (ApplicationException)
            {
                _logger.LogError("MultipleHttpGetRequests(), Device ReaderWriterLock timed out", LogMessageType.Important);

                // On lock timeout the result is a one-element list holding a synthetic "904", the
                // same shape the retry check above treats as a connection failure.
                responses = new List<HttpResponse>
                {
                    new HttpResponse("904") //connection error - String constant found in Utility.ReturnCodes interface.
                };
            }
            finally
            {
                if (_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    _deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
            return responses;
        }

        /// <summary>
        /// HTTPs the post request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>HttpResponse</returns>
        public HttpResponse HttpPostRequest(HttpRequest request)
        {

            HttpResponse response;

            try
            {
                // Same lock, password and single-retry pattern as HttpGetRequest. A POST whose
                // first attempt returned "904" is sent again after failover, so the body may reach
                // the device twice if the first send arrived but its reply did not.
                _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);
                SetPassword(request);
                response = HttpCommunication.HttpPostRequest(request, UseSecureConnection);
                if (response.ResponseCode.Equals("904"))
                {
                    if (TryConnect())
                        response = HttpCommunication.HttpPostRequest(request, UseSecureConnection);
                }
            }
            catch (ApplicationException)
            {
                _logger.LogError("HttpPostRequest(), Device ReaderWriterLock timed out", LogMessageType.Important);
                response = new HttpResponse("904");
            }
            finally
            {
                if (_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    _deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
            return response;
        }

        /// <summary>
        /// HTTPs the put request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>HttpResponse</returns>
        public HttpResponse HttpPutRequest(HttpRequest request)
        {

            HttpResponse response;

            try
            {
                // Same lock, password and single-retry pattern as HttpGetRequest, applied to PUT.
                _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);
                SetPassword(request);
                response = HttpCommunication.HttpPutRequest(request, UseSecureConnection);

                // The retry resends the identical request object, including its body, to whichever
                // address TryConnect left on the transport.
                if (response.ResponseCode.Equals("904"))
                {
                    if (TryConnect())
                        response = HttpCommunication.HttpPutRequest(request, UseSecureConnection);
                }
            }
            catch (ApplicationException)
            {
                _logger.LogError("HttpPutRequest(), Device ReaderWriterLock timed out", LogMessageType.Important);
                response = new HttpResponse("904");
            }
            finally
            {
                if (_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    _deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
            return response;
        }

        /// <summary>
        /// HTTPs the delete request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>HttpResponse</returns>
        public HttpResponse HttpDeleteRequest(HttpRequest request)
        {

            HttpResponse response;

            try
            {

                // Same lock, password and single-retry pattern as HttpGetRequest, applied to
                // DELETE.
                _deviceReaderWriterLock.AcquireWriterLock(_deviceReaderWriterLockTimeout);
                SetPassword(request);
                response = HttpCommunication.HttpDeleteRequest(request, UseSecureConnection);
                if (response.ResponseCode.Equals("904"))
                {
                    if (TryConnect())
                        response = HttpCommunication.HttpDeleteRequest(request, UseSecureConnection);
                }
            }
            catch (ApplicationException)
            {
                _logger.LogError("HttpDeleteRequest(), Device ReaderWriterLock timed out", LogMessageType.Important);
                response = new HttpResponse("904");
            }
            finally
            {
                if (_deviceReaderWriterLock.IsWriterLockHeld)
                {
                    _deviceReaderWriterLock.ReleaseWriterLock();
                }
            }
            return response;
        }

        #endregion IHTTPProxy interface

        #region IDeviceTable interface


        /// <summary>
        /// Gets the device data.
        /// </summary>
        /// <typeparam name="T"> The type of Device Settings to return. </typeparam>
        /// <returns> An T with the given Device Settings. </returns>
        /// <exception cref="T:Com.HP.App.Device.Exceptions.UnsupportedPropertyException">Thrown when Property not supported. </exception>
        public T GetDeviceData<T>() where T : IDeviceSettings
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the device data.
        /// </summary>
        /// <param name="settings"> The settings to set in the device. </param>
        /// <exception cref="T:Com.HP.App.Device.Exceptions.UnsupportedPropertyException">Thrown when PropertyValue not supported. </exception>
        public void SetDeviceData(IDeviceSettings settings)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Applies all settings that are set with "SetDeviceData()".
        /// There is no need to call ApplySettings() for any changes to take effect.
        /// However, it allows users to gather all data changes into one batch to be send at once.
        /// </summary>
        /// <exception cref="T:Com.HP.Util.Exceptions.ExecuteException">Thrown when error happened during execution. </exception>
        /// <exception cref="T:Com.HP.Util.Exceptions.ConnectionException">Thrown when error happened during http connection connectivity. </exception>
        public void ApplySettings()
        {
            throw new NotImplementedException();
        }
        #endregion IDeviceTable interface
        #endregion

        /// <summary>
        /// Called only while the writer lock is held. It fills in the password only when the
        /// request has none, so an explicit per-request password wins; if no password was ever
        /// assigned, the field's default null is copied.
        /// </summary>
        private void SetPassword(HttpRequest request)
        {
            if (!request.PasswordSet)
                request.Password = DevicePassword;
        }

        /// <summary>
        /// Looks for another address that answers the capabilities endpoint and leaves the
        /// transport pointed at it. Returns true when the caller should retry and false when no
        /// alternative worked or the transport is not an HttpWebCommunication. For example, with
        /// AddressList ["a", "b"] and current Address "a", only "b" is probed: a 200 gives true,
        /// while a "904" or a probe non-200 gives false once the list is exhausted. Address is left
        /// at the last address tried.
        /// </summary>
        private bool TryConnect()
        {
            bool res = false;

            // Runs inside the wrappers' lock; with no transport there is nothing to probe, so no
            // retry happens.
            if (HttpCommunication == null)
            {
                return false;
            }

            // Clearing the cache forces a real probe against each new address instead of reusing a
            // success from an earlier address.
            _capabilityRetireved = false;

            // Failover needs a settable Address, so only HttpWebCommunication transports take
            // part. Any other transport type gets false and no retry.
            HttpWebCommunication webHttpComm = HttpCommunication as HttpWebCommunication;

            if (webHttpComm != null)
            {
                if (webHttpComm.AddressList != null && webHttpComm.AddressList.Count > 0)
                {
                    // With a single-entry list equal to the current Address, the loop probes
                    // nothing and the method returns false.
                    foreach (string address in webHttpComm.AddressList)
                    {
                        //If the address we try first is same as that in the comm.Address, then no need to try that again
                        if (!address.Equals(webHttpComm.Address))
                        {
                            _logger.LogInfo($"Attempting to use address: {address}", LogMessageType.Important);
                            // Changing Address here redirects all later requests on this
                            // transport, not just the retry, and it is not restored if the probe
                            // fails.
                            webHttpComm.Address = address;

                            try
                            {
                                // The probe goes straight to the transport, bypassing SetPassword
                                // and the wrappers, so it carries no device password and cannot
                                // start a nested failover.
                                if (GetCapabilitiesWithoutRetry())
                                {
                                    _logger.LogInfo($"Retrieved Capability: {address}", LogMessageType.Important);
                                    res = true;
                                }
                                else
                                {
                                    _logger.LogError($"Could not retrieve capability with address: {address}", LogMessageType.Important);
                                }
                                // The loop stops after the first alternative address that answers
                                // 200, so later entries are not tried.
                                break;
                            }
                            catch (HttpCommunicationException e)
                            {
                                // A probe that fails with a code other than "904" still proves the
                                // address is reachable, so the method reports success and the
                                // caller retries there. A "904" is logged and the loop moves on to
                                // the next address.
                                HttpResponse inetresp = e.Response;
                                if (inetresp != null)
                                {
                                    // if no port answered - try reconnecting only for web, all other errors - return
                                    if (!inetresp.ResponseCode.Equals("904"))//connection error - String constant found in Utility.ReturnCodes interface.
                                    {
                                        // Any non-"904" code counts as reachable; the retry may
                                        // then return that same error to the caller.
                                        res = true;
                                        break;
                                    }

                                    _logger.LogError($"HttpCommunicationException using address: {address}", LogMessageType.Important);
                                    _logger.LogError($"Response code: {inetresp.ResponseCode}", LogMessageType.Important);
                                }
                            }
                        }
                    }
                }
                else
                {
                    _logger.LogError("No address(es) to use to attempt connection", LogMessageType.Important);
                }
            }
            // False here means the caller keeps its original "904" response.
            return res;
        }

        /// <summary>
        /// Gets the capabilities json
        /// </summary>
        /// <returns></returns>
        private bool GetCapabilitiesWithoutRetry()
        {
            // Within one failover pass, only the first call sends a request; later calls return
            // the cached true.
            if (!_capabilityRetireved)
            {
                // The probe path is the same capabilities endpoint GetCDMResources reads, used
                // here only for its status code; the body is ignored.
                HttpRequest httpRequest = new HttpRequest(@"/cdm/awc/v1/capabilities", HttpRequest.MethodFilter.GET);
                // A fixed Host header value is sent whichever address is being probed, so the
                // device sees the same Host for every candidate.
                httpRequest.AddHeader("HOST", "10.0.0.10");
                httpRequest.AddHeader("ACCEPT", "application/json");
                // Unlike GetCDMResources, which takes its timeout from the caller, the probe
                // always uses a fixed -1.
                httpRequest.ConnectionTimeout = -1;

                HttpResponse httpResponse = HttpCommunication.HttpGetRequest(httpRequest, UseSecureConnection);

                // Only an exact "200" marks the address as working; any other code, including 401,
                // ends in the exception below.
                if (httpResponse.ResponseCode.Equals("200"))
                {
                    _capabilityRetireved = true;
                }
                else
                {
                    _logger.LogInfo($"Received response code: {httpResponse.ResponseCode}", LogMessageType.Important);
                    // Any non-200 code is converted into a "904" exception. TryConnect's non-"904"
                    // branch therefore sees only exception codes produced elsewhere in the
                    // transport, and a probe that returned an HTTP error makes TryConnect move on
                    // to the next address.
                    throw new HttpCommunicationException(new HttpResponse("904"));
                }
            }

            // Always true when reached after a request, because the failure path throws instead of
            // returning.
            return _capabilityRetireved;
        }


        /// <summary>
        /// Determines whether the device is CDM writable device.
        /// </summary>
        /// <param name="url">string url</param>
        /// <returns>true or false</returns>
        public bool IsDeviceSupportsCDM(string url)
        {
            // The flag stays false on every path; a match returns true directly from inside the
            // loop.
            bool bCdmDevice = false;

            try
            {
                // Goes through HttpGetRequest, so the stored password is attached and a "904"
                // triggers failover and one retry. No timeout is set here, so the request's
                // default applies.
                HttpRequest httpRequest = new HttpRequest("/cdm/servicesDiscovery", string.Empty, HttpRequest.MethodFilter.GET);

                HttpResponse httpResponse = HttpGetRequest(httpRequest);

                // Only an exact "200" leads to parsing; every other code logs and returns false.
                if (httpResponse.ResponseCode == "200")
                {
                    _logger.LogInfo("/cdm/servicesDiscovery API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);

                    try
                    {
                        JsonSerializerSettings ser = new JsonSerializerSettings()
                        {
                            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                        };

                        // A response body of "null" yields a null object, and a null services list
                        // fails in the loop below. Both end in the inner catch and a false result.
                        var serviceDiscoveryObject = JsonConvert.DeserializeObject<CDMServiceDiscovery>(httpResponse.ResponseStringData, ser);
                        foreach (CDMServices item in serviceDiscoveryObject.services)
                        {
                            // The comparison is exact and case-sensitive against the url argument;
                            // an entry whose serviceGun is null throws and is caught as a
                            // conversion failure.
                            if (item.serviceGun.Equals(url))
                            {
                                _logger.LogInfo("url - " + url + " is present in this ServiceDiscovery", LogMessageType.Important);
                                // Returns at the first match, so duplicate entries in the list
                                // make no difference.
                                return true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                    }
                }
                else
                {
                    _logger.LogInfo("/cdm/servicesDiscovery API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to check iscdmdevice. Exception - {e.Message}", LogMessageType.Important);
            }

            // Reached for every non-match: no 200, a parse failure, an empty services list or no
            // entry equal to url.
            return bCdmDevice;
        }


        /// <summary>
        /// Gets the CDM resources.
        /// </summary>
        /// <param name="resourceName">string ResourceName</param>
        /// <param name="timeOut">int TimeOut</param>
        /// <param name="input">string input</param>
        /// <returns>true or false</returns>
        public bool GetCDMResources(ResourceName resourceName, int timeOut, string input)
        {
            // Fetches one CDM resource chosen by resourceName and stores its parsed body in the
            // matching public property. The result is true whenever the device answered "200",
            // even if the body could not be parsed, in which case the property keeps its previous
            // value. CdmApiStatus records the code for every handled resource.
            _logger.LogInfo("Calling GetCDMResources methods with resourcename - " + resourceName, LogMessageType.Important);

            // Starts as "904" so that a resourceName not handled by the switch leaves the method
            // returning false without sending anything. CdmApiStatus also stays unchanged in that
            // case.
            HttpResponse httpResponse = new HttpResponse("904");
            HttpRequest httpRequest = null;
            bool bret = false;
            
            try
            {
                // Every case follows the same steps: GET with the caller's timeout through
                // HttpGetRequest (password plus failover), a strict "200" check, a guarded
                // deserialize into the property, then CdmApiStatus.
                switch (resourceName)
                {
                    case ResourceName.AWC_CAPABILITIES:
                        {
                            httpRequest = new HttpRequest(@"/cdm/awc/v1/capabilities", HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                _logger.LogInfo("CDM AWC Capabilities API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);
                                // Success is set before parsing, so a malformed body still returns
                                // true; callers must check the property for a fresh value.
                                bret = true;
                                try
                                {
                                    JsonSerializerSettings ser = new JsonSerializerSettings()
                                    {
                                        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
                                    };

                                    // Assignment happens only after DeserializeObject returns, so
                                    // a parse exception leaves AwcCapabilities as it was; a body
                                    // of "null" sets it to null.
                                    AwcCapabilities = JsonConvert.DeserializeObject<CDMAWCCapabilities>(httpResponse.ResponseStringData, ser);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM AWC Capabilities API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            // Set for every handled case, success or not, so CdmApiStatus always
                            // reflects the most recent CDM call made on this instance.
                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;

                    case ResourceName.AWC_SIGNEDPUBLICKEY:
                        {
                            httpRequest = new HttpRequest(@"/cdm/awc/v1/signedPublicKey", HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                _logger.LogInfo("CDM AWC SignedPublicKey API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);
                                bret = true;

                                try
                                {
                                    // Stored as parsed. ValidateCertificate works from a
                                    // separately supplied token string, not from this property.
                                    AwcSignedPublicKey = JsonConvert.DeserializeObject<CDMAWCSignedPublicKey>(httpResponse.ResponseStringData);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM AWC SignedPublicKey API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;
                    

                    // Same pattern as the capabilities case; the parsed discovery data goes to
                    // AwcPrinterDiscovery.
                    case ResourceName.AWC_PRINTERDISCOVERY:
                        {
                            httpRequest = new HttpRequest(@"/cdm/awc/v1/printerDiscovery", HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                _logger.LogInfo("CDM AWC PrinterDiscovery API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);
                                bret = true;

                                try
                                {
                                    AwcPrinterDiscovery = JsonConvert.DeserializeObject<CDMAWCPrinterDiscovery>(httpResponse.ResponseStringData);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM AWC PrinterDiscovery API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;

                    // Same pattern; the device's AWC state goes to AwcState and is overwritten on
                    // every successful read.
                    case ResourceName.AWC_STATE:
                        {
                            httpRequest = new HttpRequest(@"/cdm/awc/v1/state", HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                _logger.LogInfo("CDM AWC State API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);
                                bret = true;

                                try
                                {
                                    AwcState = JsonConvert.DeserializeObject<CDMAWCState>(httpResponse.ResponseStringData);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM AWC State API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;
                    // Same pattern for the remote-authentication side; the result goes to
                    // RemoteCapabilities.
                    case ResourceName.REMOTEAUTHENTICATION_CAPABILITIES:
                        {
                            httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/capabilities", HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                _logger.LogInfo("CDM RemoteAuth Capabilities API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);
                                bret = true;

                                try
                                {
                                    RemoteCapabilities = JsonConvert.DeserializeObject<CDMRemoteAuthenticationCapabilities>(httpResponse.ResponseStringData);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM RemoteAuth Capabilities API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;
                    // Reads the configuration that SetCDMRemoteAuthenticationConfig writes with
                    // PUT to the same path; the result goes to RemoteConfig.
                    case ResourceName.REMOTEAUTHENTICATION_CONFIG:
                        {
                            httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/config", HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                _logger.LogInfo("CDM RemoteAuth Config API call is success and returns 200OK response. ResponseString = " + httpResponse.ResponseStringData, LogMessageType.Important);
                                bret = true;

                                try
                                {
                                    RemoteConfig = JsonConvert.DeserializeObject<CDMRemoteAuthenticationConfig>(httpResponse.ResponseStringData);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM RemoteAuth Config API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;
                    case ResourceName.REMOTEAUTHENTICATION_PUSHBUTTONS_SESSIONID:
                        {
                            // The input string is appended to the path as is, with no encoding; a
                            // null input yields a path ending in "/pushbuttons/". The session id
                            // normally comes from the object returned by SetCDMPushButton.
                            httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/pushbuttons/" + input, HttpRequest.MethodFilter.GET) { ConnectionTimeout = timeOut };

                            httpResponse = HttpGetRequest(httpRequest);

                            if ("200".Equals(httpResponse.ResponseCode))
                            {
                                // Unlike the other cases, the body is not written to the log here.
                                _logger.LogInfo("CDM RemoteAuth Pushbutton API call is success and returns 200OK response.", LogMessageType.Important);
                                bret = true;

                                try
                                {
                                    // The status goes to RemotePushbuttonStatus, not
                                    // RemotePushButton, which this method never sets.
                                    RemotePushbuttonStatus = JsonConvert.DeserializeObject<CDMRemoteAuthenticationPushbuttonStatus>(httpResponse.ResponseStringData);
                                }
                                catch (Exception e)
                                {
                                    _logger.LogError($"Failed to convert response. Exception - {e.Message}", LogMessageType.Important);
                                }
                            }
                            else
                            {
                                _logger.LogInfo("CDM RemoteAuth Pushbutton API call is failed and response. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                            }

                            CdmApiStatus = httpResponse.ResponseCode;
                        }
                        break;
                }
            }
            catch (HttpCommunicationException e)
            {
                // Exceptions thrown by the wrappers or by failover end here; bret is still false
                // unless a 200 was already seen, and CdmApiStatus is not updated on this path.
                _logger.LogError("Caught communication exception. Message - " + e.Message, LogMessageType.Important);
            }
            catch (Exception e)
            {
                _logger.LogError("Caught exception. Message - " + e.Message, LogMessageType.Important);
            }

            // False covers an unhandled resourceName, a non-200 code and an exception before the
            // status check; true means only that the device answered 200.
            return bret;

        }

        /// <summary>
        /// Sets the CDM wireless configuration.
        /// </summary>
        /// <param name="signedPublicKey">jwt token</param>
        /// <param name="ssid">string ssid</param>
        /// <param name="password">string password</param>
        /// <param name="uuid">string uuid</param>
        /// <param name="pin">string pin</param>
        /// <param name="pbTimeOut">integer pbTimeOut</param>
        /// <param name="configTimeOut">integer configTimeOut</param>
        /// <param name="language">string language</param>
        /// <returns>true or false</returns>
        public bool SetCDMWirelessConfiguration(string signedPublicKey, string ssid, string password, Guid uuid, string pin, int pbTimeOut, int configTimeOut, string language)
        {
            // Builds the wireless-configuration payload, wraps it with version "1.0.0" and PUTs it
            // to the device. Returns true only on a 200; every exception, including a null
            // signedPublicKey on the unvalidated path, is logged and turned into false.
            try
            {
                _logger.LogInfo("Calling CDM AWC SetCDMWirelessConfiguration", LogMessageType.Important);

                // Holds the string produced by Utils.PrepareWirelessSettings, which becomes the
                // wirelessConfiguration field of the request body.
                string wirelessConfigured = string.Empty;

                // Check if the device certificate validation is attempted.
                // Only when device certifcate validation is ignored, the published public key is checked against device certificate (Phase 3).
                // Normal flow (Phase 1 and Phase 2) should not be checking.
                if (_certificateValidationAttempted)
                {
                    // Validated path: uses the key extracted by ValidateCertificate, so the
                    // signedPublicKey argument is ignored. If validation threw before storing a
                    // key, the field's empty-string default is used.
                    wirelessConfigured = Utils.PrepareWirelessSettings(_publicKeyForWirelessPayload, ssid, password, uuid, pin,
                    pbTimeOut, configTimeOut, language);
                }
                else
                {
                    //Payload gets an issue for spaces in jwt token, also to test memory overflow exceptions
                    signedPublicKey = signedPublicKey.Replace(" ", "");

                    // Unvalidated path: spaces are stripped from the token before it is handed on
                    // with the extra true argument, which the validated call above does not pass.
                    wirelessConfigured = Utils.PrepareWirelessSettings(signedPublicKey, ssid, password, uuid, pin,
                       pbTimeOut, configTimeOut, language, true);
                }

                // Replaces the public AwcWirelessConfig on every call, so after a failed PUT the
                // property still shows the payload that was attempted.
                AwcWirelessConfig = new CDMAWCWirelessConfiguration();
                AwcWirelessConfig.version = "1.0.0";
                AwcWirelessConfig.wirelessConfiguration = wirelessConfigured;


                // Null members are left out of the JSON rather than written as null.
                string fnlStr = JsonConvert.SerializeObject(AwcWirelessConfig, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                // Only the payload length is logged; the payload itself, built from ssid, password
                // and pin, is not.
                _logger.LogInfo("WirelessConfiguration final payload prepared. Length - " + fnlStr.Length, LogMessageType.Important);


                // Always sent with ConnectionTimeout -1; neither pbTimeOut nor configTimeOut is
                // used for the HTTP request, both only go into the payload.
                HttpRequest httpRequest = new HttpRequest(@"/cdm/awc/v1/wirelessConfiguration", fnlStr,
                    HttpRequest.MethodFilter.PUT) { ConnectionTimeout = -1 };

                // Goes through the PUT wrapper, so the stored device password is attached and a
                // "904" leads to failover and a resend of the same body.
                HttpResponse httpResponse = HttpPutRequest(httpRequest);

                // Recorded before the success check, so callers can read the exact code after a
                // false result.
                CdmApiStatus = httpResponse.ResponseCode;

                if (httpResponse.ResponseCode.Equals("200"))
                {
                    _logger.LogInfo("CDM AWC WirelessConfiguration API call is success and got 200OK response.", LogMessageType.Important);
                    return true;
                }
                else
                {
                    _logger.LogInfo("Failed to get the success response from CDM AWC WirelessConfiguartion API call. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling SetWirelessConfig Api. Message- {e.Message}", LogMessageType.Important);
                return false;
            }
        }


        /// <summary>
        /// Sets the CDM push button with timeout.
        /// </summary>
        /// <param name="pushbuttonTimeOut">integer pushbuttonTimeOut</param>
        /// <param name="timeOut">integer requestTimeout</param>
        /// <returns>CDMRemoteAuthenticationPushButton object</returns>
        public CDMRemoteAuthenticationPushButton SetCDMPushButton(int pushbuttonTimeOut, int timeOut)
        {
            // POSTs a push-button session request carrying only a timeout. Success requires "201";
            // any other code, a parse failure or an exception returns null, leaving CdmApiStatus
            // to tell these apart when a response arrived.
            try
            {
                _logger.LogInfo("Calling CDM RemoteAuth SetCDMPushButton API call By TimeOUt parameter", LogMessageType.Important);

                // The request type carries pushbuttonTimeout. Nulls are omitted, and the overload
                // below sends pushbuttonSessionId to the same endpoint instead.
                string strJson = JsonConvert.SerializeObject(new CDMRemoteAuthenticationPushButtonRequestByTimeOut
                {
                    version = "1.0.0",
                    pushbuttonTimeout = pushbuttonTimeOut
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                _logger.LogInfo("CDM RemoteAuth SetCDMPushButton API call final payload - " + strJson, LogMessageType.Important);

                HttpRequest httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/pushbuttons", strJson,
                    HttpRequest.MethodFilter.POST)
                { ConnectionTimeout = timeOut };

                HttpResponse httpResponse = HttpPostRequest(httpRequest);

                CdmApiStatus = httpResponse.ResponseCode;

                // The check is an exact string comparison with "201"; a "200" from the device
                // counts as failure.
                if (httpResponse.ResponseCode == "201")
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMPushButton API call is sucess and responsecode is 201 Created. ResponseStringData -  " + httpResponse.ResponseStringData, LogMessageType.Important);

                    try
                    {

                        // The returned object is not stored in RemotePushButton; only the caller
                        // receives it.
                        return JsonConvert.DeserializeObject<CDMRemoteAuthenticationPushButton>(httpResponse.ResponseStringData);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError($"Exception - {e.Message}", LogMessageType.Important);
                        return null;
                    }
                }
                else
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMPushButton API call failed. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                    return null;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling SetCDMPushButton by timeout Api. Message- {e.Message}", LogMessageType.Important);
                return null;
            }
        }

        /// <summary>
        /// Sets the CDM push button by push button sessionId.
        /// </summary>
        /// <param name="pushbuttonSessionId">string pushbuttonSessionId</param>
        /// <param name="timeOut">integer timeout</param>
        /// <returns>CDMRemoteAuthenticationPushButton object</returns>
        public CDMRemoteAuthenticationPushButton SetCDMPushButton(string pushbuttonSessionId, int timeOut)
        {
            // Same POST endpoint and "201" rule as the timeout overload, but the body names an
            // existing session by pushbuttonSessionId. The C# overload is picked by the first
            // argument's type, string or int.
            try
            {
                _logger.LogInfo("Calling CDM RemoteAuth SetCDMPushButton API call By pushbuttonSessionId parameter", LogMessageType.Important);


                // A null session id is dropped from the JSON by NullValueHandling.Ignore, leaving
                // only version in the body.
                string strJson = JsonConvert.SerializeObject(new CDMRemoteAuthenticationPushButtonRequestBySessionId
                {
                    version = "1.0.0",
                    pushbuttonSessionId = pushbuttonSessionId
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                _logger.LogInfo("CDM RemoteAuth SetCDMPushButton API call final payload - " + strJson, LogMessageType.Important);

                HttpRequest httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/pushbuttons", strJson,
                    HttpRequest.MethodFilter.POST)
                { ConnectionTimeout = timeOut };

                HttpResponse httpResponse = HttpPostRequest(httpRequest);

                CdmApiStatus = httpResponse.ResponseCode;

                // Non-201 codes, including success codes like 200, return null.
                if (httpResponse.ResponseCode == "201")
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMPushButton API call is sucess and responsecode is 201 Created. ResponseStringData -  " + httpResponse.ResponseStringData, LogMessageType.Important);

                    try
                    {
                        return JsonConvert.DeserializeObject<CDMRemoteAuthenticationPushButton>(httpResponse.ResponseStringData);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError($"Exception - {e.Message}", LogMessageType.Important);
                        return null;
                    }
                }
                else
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMPushButton API call failed. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                    return null;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling SetCDMPushButton by session id Api. Message- {e.Message}", LogMessageType.Important);
                return null;
            }
        }

        /// <summary>
        /// Sets the CDM token.
        /// </summary>
        /// <param name="grantType">CDM grant type</param>
        /// <param name="code">code to be validate</param>
        /// <param name="timeOut">integer timeout</param>
        /// <returns>CDMTokenResponse object</returns>
        public CDMTokenResponse SetCDMToken(CDMGrantType grantType, string code, int timeOut)
        {
            // POSTs a token request built from the grant type's enum member name and the given
            // code. Returns the parsed token on "201", otherwise null; the code itself is not
            // logged.
            try
            {
                _logger.LogInfo("Calling CDM RemoteAuth SetCDMToken API call", LogMessageType.Important);

                // grantType.ToString() sends the enum member's name, so renaming a CDMGrantType
                // member changes what the device receives.
                string strJson = JsonConvert.SerializeObject(new CDMTokenRequest
                {
                    version = "1.0.0",
                    grantType = grantType.ToString(),
                    code = code
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                _logger.LogInfo("CDM RemoteAuth SetCDMToken API call final payload prepared. GrantType - " + grantType, LogMessageType.Important);

                HttpRequest httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/tokens", strJson,
                    HttpRequest.MethodFilter.POST)
                { ConnectionTimeout = timeOut };

                HttpResponse httpResponse = HttpPostRequest(httpRequest);

                CdmApiStatus = httpResponse.ResponseCode;

                if (httpResponse.ResponseCode == "201")
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMToken API call is sucess and responsecode is 201 Created.", LogMessageType.Important);
                    // Stays null if parsing throws, so on a 201 the caller can still get null;
                    // CdmApiStatus then reads "201".
                    CDMTokenResponse res = null;
                    try
                    {
                        res = JsonConvert.DeserializeObject<CDMTokenResponse>(httpResponse.ResponseStringData);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError($"Exception - {e.Message}", LogMessageType.Important);
                    }
                    return res;
                }
                else
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMToken API call failed. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                    return null;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling SetCDMToken. Message- {e.Message}", LogMessageType.Important);
                return null;
            }
        }

        /// <summary>
        /// Sets the CDM remote authentication configuration.
        /// </summary>
        /// <param name="pushbuttonEnabled">bool value for PushbuttonEnabled</param>
        /// <param name="pin">string pin value for DevicePassword</param>
        /// <param name="timeOut">interger timeOut value for ConnectionTimeout</param>
        /// <returns>true or false</returns>
        public bool SetCDMRemoteAuthenticationConfig(bool pushbuttonEnabled, string pin, int timeOut)
        {
            try
            {
                _logger.LogInfo("Calling CDM RemoteAuth SetCDMRemoteAuthenticationConfig API call", LogMessageType.Important);

                // Stores the pin as the device password before sending, so SetPassword attaches it
                // to this PUT and to every later request on the instance. If the lock times out,
                // the old password stays and is sent instead.
                DevicePassword = pin;

                // pushbuttonEnabled is sent as the strings "true" or "false", not as a JSON
                // boolean.
                string strJson = JsonConvert.SerializeObject(new CDMremoteAuthenticationConfigRequest
                {
                    pushbuttonEnabled = pushbuttonEnabled ? "true" : "false",
                    version = "1.0.0"
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });


                _logger.LogInfo("CDM RemoteAuth SetCDMRemoteAuthenticationConfig API call final payload - " + strJson, LogMessageType.Important);

                // PUTs to the same config path that GetCDMResources reads with
                // REMOTEAUTHENTICATION_CONFIG.
                HttpRequest httpRequest = new HttpRequest(@"/cdm/remoteAuthentication/v1/config", strJson,
                   HttpRequest.MethodFilter.PUT)
                { ConnectionTimeout = timeOut };

                HttpResponse httpResponse = HttpPutRequest(httpRequest);

                CdmApiStatus = httpResponse.ResponseCode;

                // Only "200" counts as success here, unlike the push-button and token POSTs, which
                // expect "201".
                if (httpResponse.ResponseCode.Equals("200"))
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMRemoteAuthenticationConfig API call is sucess and responsecode is 200OK. ResponseStringData -  " + httpResponse.ResponseStringData, LogMessageType.Important);
                    return true;
                }
                else
                {
                    _logger.LogInfo("CDM RemoteAuth SetCDMRemoteAuthenticationConfig API call failed. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling SetCDMRemoteAuthenticationConfig Api. Message- {e.Message}", LogMessageType.Important);
                return false;
            }
        }


        /// <summary>
        /// Deletes the CDM token.
        /// </summary>
        /// <param name="singleToken">True for single Token URL and False for all tokens URL</param>
        /// <param name="pin">string pin value for DevicePassword</param>
        /// <param name="timeOut">interger timeOut value for ConnectionTimeout</param>
        /// <returns>true or false</returns>
        public bool DeleteCDMToken(bool singleToken, string pin, int timeOut)
        {
            try
            {
                _logger.LogInfo("Calling CDM RemoteAuth DeleteCDMToken API call", LogMessageType.Important);

                // As in SetCDMRemoteAuthenticationConfig, the pin becomes the stored password for
                // this and all later requests.
                DevicePassword = pin;

                // singleToken true targets the fixed ".../tokens/0" path; false targets the
                // collection path ".../tokens".
                HttpRequest httpRequest = new HttpRequest(!singleToken ? @"/cdm/remoteAuthentication/v1/tokens" :
                     @"/cdm/remoteAuthentication/v1/tokens/0", HttpRequest.MethodFilter.DELETE)
                { ConnectionTimeout = timeOut };

                HttpResponse httpResponse = HttpDeleteRequest(httpRequest);

                CdmApiStatus = httpResponse.ResponseCode;

                // Success requires "200"; CdmApiStatus, set just above, holds the actual code for
                // any other result.
                if (httpResponse.ResponseCode.Equals("200"))
                {
                    _logger.LogInfo("CDM RemoteAuth DeleteCDMToken API call is sucess and responsecode is 200OK. ResponseStringData -  " + httpResponse.ResponseStringData, LogMessageType.Important);
                    return true;
                }
                else
                {
                    _logger.LogInfo("CDM RemoteAuth DeleteCDMToken API call failed. ResponseCode - " + httpResponse.ResponseCode, LogMessageType.Important);
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling SetCDMRemoteAuthenticationConfig Api. Message- {e.Message}", LogMessageType.Important);
                return false;
            }
        }


        /// <summary>
        /// Validates the certificate.
        /// </summary>
        /// <param name="signedPublicKey">jwt token</param>
        /// <returns>true or false</returns>
        public bool ValidateCertificate(string signedPublicKey)
        {
            // Replaces the process-wide root-certificate register with two fixed certificates,
            // then extracts the "public_key" claim from the token and stores it for
            // SetCDMWirelessConfiguration. Returns false when the first extraction fails with
            // ValidationFailed; the key is then extracted again by the second call and stored
            // anyway. Any exception also returns false.
            try
            {
                
                bool validationSucceses = true;
                // Set before anything can throw, so even a failed call switches
                // SetCDMWirelessConfiguration to the stored-key path for the life of this
                // instance.
                _certificateValidationAttempted = true;
                _logger.LogInfo("Calling CDM AWC Validate certificate", LogMessageType.Important);

                //Payload gets an issue for spaces in jwt token, also to test memory overflow exceptions
                signedPublicKey = signedPublicKey.Replace(" ", "");

                // The register is a shared singleton, so clearing it affects every user in the
                // process, not just this device. Calls on different instances are not serialized
                // against each other.
                HpDeviceRootCertRegister.Singleton.ClearCerts();
	            // Each argument is a base64 string built by concatenation; the two are registered
	            // as the only roots for the validating extraction below.
	            HpDeviceRootCertRegister.Singleton.AddCerts( 
		            //PCL-P020-SigningCA
		            (
			            "MIIC8zCCAdugAwIBAgIOAVOfB9lMMaJdCzh+jZ0wDQYJKoZIhvcNAQEL" + 
			            "BQAwJDEiMCAGA1UEAxMZcGNsLUQwMjAtc2VjdXJlLWNhLmhwLmNvbTAe" + 
			            "Fw0xNjAzMjIwMDAwMDBaFw0zNjAzMjIwMDAwMDBaMCQxIjAgBgNVBAMT" + 
			            "GXBjbC1EMDIwLXNlY3VyZS1jYS5ocC5jb20wggEiMA0GCSqGSIb3DQEB" + 
			            "AQUAA4IBDwAwggEKAoIBAQDeELb2RWGys/dwK3Noh199JvsuuF/1M2qa" + 
			            "u20ZgYT981yG4tqMrMHYkMgMOjBaOyR4Rwc8wG8eImjmurK60up7CSwr" + 
			            "MSFNcN5wm2aggB9e5/najMpLYGDnCC4AyLdECCdx1jNVeUozN7rqbHgt" + 
			            "JDmnfFYOACUjIIbpKTK4L5OooamMJDEOMFzL4khwePFE16gkmn3VW5jn" + 
			            "hrKdcOMwQ9nCf+AYUWZC6iLkWUvIxusMF3uZqSgivOQp8vGhvPxLSqYf" + 
			            "OW4ebEzRM/Sv+IuGr0BEq5cv6sXoI9pe9l09zLMVjO1hUYztBgelqURS" + 
			            "DFiL51T0bRk9v9oNCJHd96tjqN6/AgMBAAGjIzAhMA8GA1UdEwEB/wQF" + 
			            "MAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4IBAQAJ" + 
			            "0k/R8azpoIP0UuqrpvtpKIWmNn5QEUNOvwwU10THTtD8zwHATOuKx5TT" + 
			            "+8M+yKH7GLr1buftFSMJd+PY2b6jL1NdsDhLxArcQyThYbeiOtfjyzik" + 
			            "RXBXoQ0QqJp+sldTYwe6+m/nP1X4APE7GeIZ7RIgHkkxs249ym05EeZ3" + 
			            "ZZOqeKpj87fZ8cubtSAPfIdj0+1PaZ8TgBFx+wxOK8SW4Jdvj/Nun8pU" + 
			            "s2KghyXHogYLEYSPGXsOcGJ0mTKecbnvuWNZHJy/lWhUS/qwHTAyi98f" + 
			            "KAyWDn2WTWbQuttLpV06RU2qE0WQMslTV7q2360NosVC6Ejc2wAb7H/d" + 
			            "RKwI"
		            ),
		            //PCL-D021-SigningCA
		            (
			            "MIIC8zCCAdugAwIBAgIOAVhs+qye5rlVM4HKGjgwDQYJKoZIhvcNAQEL" + 
			            "BQAwJDEiMCAGA1UEAxMZcGNsLUQwMjEtc2VjdXJlLWNhLmhwLmNvbTAe" + 
			            "Fw0xNjExMTYwMDAwMDBaFw0yNjExMTYwMDAwMDBaMCQxIjAgBgNVBAMT" + 
			            "GXBjbC1EMDIxLXNlY3VyZS1jYS5ocC5jb20wggEiMA0GCSqGSIb3DQEB" + 
			            "AQUAA4IBDwAwggEKAoIBAQCvUvj0Nk7kd+Gt5bhxomgu9qBj1RLMR2+z" + 
			            "fP+5CpQD2VIKHfo2X13DaSzivz2sPEzoMaVjdZqh+joPOcNH/6roHaC2" + 
			            "vGuF5ZkwrM5I8TbedITAXqy54cZyQuOtnG0NK/Jo5IQmorL8lruax0s2" + 
			            "gP1jlOBLjtZu8GG3PHHhhg1Q9qIfoGabj6+JDlHR4Mxk11jDmoHlUo7J" + 
			            "ovmdewOU7wK+BUMIehwK09pPrP9vjVbA5CYTfCdk3Ab5Vbuij8Yd7j6Y" + 
			            "0XRe1qOSLZxLi0u7u8klU8gZZ5EE6AIRpunjSFyEM7LflvWWH6g2aSCM" + 
			            "5+8B+vWNPmdj4CLozgBxY3Go7SjtAgMBAAGjIzAhMA8GA1UdEwEB/wQF" + 
			            "MAMBAf8wDgYDVR0PAQH/BAQDAgIEMA0GCSqGSIb3DQEBCwUAA4IBAQBl" + 
			            "Lr39+7NF302fWzOYZWgUhUPMJHY8vD8yrt3t+QfWynEnLhpuNTOlFuc/" + 
			            "N8qc+iINvyTqq50+bvthHYAHvd7ymSsqpjD9rzNQlvKHJK5Ll/alkMNv" + 
			            "/TMsHHqP3z+CUR3hb7AEmq4ZlXPvuDFjDstcn3oCV7CWvGPQK2lkpswZ" + 
			            "hMNhMQXVXl1KXb2o9uaUVZTy7nhakJ0gG0nMpja0CNMl9FHygSkF+mbW" + 
			            "qtm8gKfC/aHDma42j/5hc4A6HoT07aKzCeRV3+ZuaevOHMnhHKnRKkwN" + 
			            "U9BrC58gC1YU0W6KxkT0OH+AxxZP9iY4vClZ733zQWB0z34mehBDan3O" + 
			            "ssNG"
		            )
	            );

	            // A fresh helper per call, so the CryptoError read below reflects only this call's
	            // extraction.
	            CryptoGraphicUtils helper = new CryptoGraphicUtils();

                //Get the public key claim from the jwt
                string publicKeyForTheWireless = helper.GetClaimFromJwt(signedPublicKey, "public_key", true);

                // Stored immediately, even if null, so the wireless payload uses whatever the
                // validating extraction produced unless the retry below replaces it.
                _publicKeyForWirelessPayload = publicKeyForTheWireless;

                // If we get a null result from the cryptoHelper, determine if it is
                // a result of a validation error
                if(publicKeyForTheWireless == null && helper.CryptoError == CryptoStatus.ValidationFailed )
                {
                    // The second call uses false as its last argument, which is the only
                    // difference from the first call.
                    validationSucceses = false;
                    publicKeyForTheWireless = helper.GetClaimFromJwt(signedPublicKey, "public_key", false);

                    // Overwrites the stored key with the second result, so a later
                    // SetCDMWirelessConfiguration can still build a payload after a validation
                    // failure.
                    _publicKeyForWirelessPayload = publicKeyForTheWireless;
                }

                

                // True also covers a first extraction that gave a non-null key; the caller gets no
                // key back, only this flag.
                return validationSucceses;
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling Validate certificate Api. Message- {e.Message}", LogMessageType.Important);
                // _certificateValidationAttempted stays true here, and the stored key keeps
                // whatever value it had before the exception.
                return false;
            }
        }

        /// <summary>
        /// Gets the CDM data.
        /// </summary>
        /// <param name="url">CDM endpoint url</param>
        /// <returns>string response</returns>
        public string GetCDMData(string url)
        {
            // Returns the raw body for a "200" and an empty string for any other code or an
            // exception, so an empty body and a failure look the same; CdmApiStatus separates them
            // when a response arrived.
            string response = string.Empty;

            try
            {
                // The url is used as the request path as given, with an empty body and no timeout
                // set. The GET wrapper adds the password and the failover retry.
                HttpRequest httpRequest = new HttpRequest(url, string.Empty, HttpRequest.MethodFilter.GET);

                HttpResponse httpResponse = HttpGetRequest(httpRequest);

                // Set before the success check, so it records every code this method receives,
                // including synthetic "904" results from lock timeouts.
                CdmApiStatus = httpResponse.ResponseCode;
                
                if (httpResponse.ResponseCode == "200")
                {
                    string logMsg = $"{url} API call is success and returns 200OK response. ResponseString = {httpResponse.ResponseStringData}";
                    _logger.LogInfo(logMsg, LogMessageType.Important);
                    response = httpResponse.ResponseStringData;
                }
                else
                {
                    string logMsg = $"{url} API call is failed and returns response code as {httpResponse.ResponseCode}";
                    _logger.LogInfo(logMsg, LogMessageType.Important);
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Exception while calling GetCDMData Api. Message- " + e.Message, LogMessageType.Important);
            }

            // On 200 the body is returned unparsed, so the caller must deserialize it.
            return response;

        }
    }
}
