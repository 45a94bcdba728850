using System.Collections.Generic;

namespace CDMBaseObjects
{
    /// <summary>
    /// CDM resources read by GetCDMResources
    /// </summary>
    public enum ResourceName
    {
        AWC_CAPABILITIES,
        AWC_SIGNEDPUBLICKEY,
        AWC_PRINTERDISCOVERY,
        AWC_STATE,
        REMOTEAUTHENTICATION_CAPABILITIES,
        REMOTEAUTHENTICATION_CONFIG,
        REMOTEAUTHENTICATION_PUSHBUTTONS_SESSIONID
    }

    /// <summary>
    /// cdm token grant type
    /// </summary>
    public enum CDMGrantType
    {
        pushbutton,
        pin
    }

    /// <summary>
    /// cdm object, versioned
    /// </summary>
    public class CDMBaseObject
    {
        /// <summary>
        /// cdm version
        /// </summary>
        public string version { get; set; }
    }

    /// <summary>
    /// cdm service
    /// </summary>
    public class CDMServices : CDMBaseObject
    {
        /// <summary>
        /// service url
        /// </summary>
        public string serviceGun { get; set; }
    }

    /// <summary>
    /// cdm services discovery
    /// </summary>
    public class CDMServiceDiscovery : CDMBaseObject
    {
        /// <summary>
        /// services of the device
        /// </summary>
        public List<CDMServices> services { get; set; }
    }

    /// <summary>
    /// cdm awc capabilities
    /// </summary>
    public class CDMAWCCapabilities : CDMBaseObject
    {
    }

    /// <summary>
    /// cdm awc printer discovery
    /// </summary>
    public class CDMAWCPrinterDiscovery : CDMBaseObject
    {
    }

    /// <summary>
    /// cdm awc signed public key
    /// </summary>
    public class CDMAWCSignedPublicKey : CDMBaseObject
    {
        /// <summary>
        /// jwt holding the device's public key
        /// </summary>
        public string signedPublicKey { get; set; }
    }

    /// <summary>
    /// cdm awc state
    /// </summary>
    public class CDMAWCState : CDMBaseObject
    {
        /// <summary>
        /// wireless configuration state
        /// </summary>
        public string state { get; set; }
    }

    /// <summary>
    /// cdm awc wireless configuration
    /// </summary>
    public class CDMAWCWirelessConfiguration : CDMBaseObject
    {
        /// <summary>
        /// wireless settings encrypted for the device
        /// </summary>
        public string wirelessConfiguration { get; set; }
    }

    /// <summary>
    /// cdm remote authentication capabilities
    /// </summary>
    public class CDMRemoteAuthenticationCapabilities : CDMBaseObject
    {
    }

    /// <summary>
    /// cdm remote authentication token
    /// </summary>
    public class CDMRemoteAuthenticationToken : CDMBaseObject
    {
    }

    /// <summary>
    /// cdm remote authentication config
    /// </summary>
    public class CDMRemoteAuthenticationConfig : CDMBaseObject
    {
        /// <summary>
        /// "true" or "false"
        /// </summary>
        public string pushbuttonEnabled { get; set; }
    }

    /// <summary>
    /// cdm remote authentication config request
    /// </summary>
    public class CDMremoteAuthenticationConfigRequest : CDMBaseObject
    {
        /// <summary>
        /// "true" or "false"
        /// </summary>
        public string pushbuttonEnabled { get; set; }
    }

    /// <summary>
    /// cdm push button request for a new session
    /// </summary>
    public class CDMRemoteAuthenticationPushButtonRequestByTimeOut : CDMBaseObject
    {
        /// <summary>
        /// seconds the session waits for the button
        /// </summary>
        public int pushbuttonTimeout { get; set; }
    }

    /// <summary>
    /// cdm push button request for an existing session
    /// </summary>
    public class CDMRemoteAuthenticationPushButtonRequestBySessionId : CDMBaseObject
    {
        /// <summary>
        /// push button session id
        /// </summary>
        public string pushbuttonSessionId { get; set; }
    }

    /// <summary>
    /// cdm remote authentication push button
    /// </summary>
    public class CDMRemoteAuthenticationPushButton : CDMBaseObject
    {
        /// <summary>
        /// push button session id
        /// </summary>
        public string pushbuttonSessionId { get; set; }
    }

    /// <summary>
    /// cdm remote authentication push button status
    /// </summary>
    public class CDMRemoteAuthenticationPushbuttonStatus : CDMBaseObject
    {
        /// <summary>
        /// pending, pressed or expired
        /// </summary>
        public string status { get; set; }
    }

    /// <summary>
    /// cdm token request
    /// </summary>
    public class CDMTokenRequest : CDMBaseObject
    {
        /// <summary>
        /// pushbutton or pin
        /// </summary>
        public string grantType { get; set; }

        /// <summary>
        /// pin, or pressed push button session id
        /// </summary>
        public string code { get; set; }
    }

    /// <summary>
    /// cdm token response
    /// </summary>
    public class CDMTokenResponse : CDMBaseObject
    {
        /// <summary>
        /// remote authentication token
        /// </summary>
        public string token { get; set; }
    }
}
