/*
 * Tests the remote-authentication calls of SELLERELDevice: the config, push-button sessions and
 * tokens. Changing the config or deleting tokens needs the PIN. A refused call returns false or
 * null and leaves the printer's status code in CdmApiStatus. The printer's state is also checked
 * directly, to show what a refused call left unchanged.
 */
using CDMBaseObjects;
using Xunit;

namespace Tests
{
    public class RemoteAuthenticationTests : PrinterTest
    {
        [Fact]
        public void SetCDMRemoteAuthenticationConfigNeedsThePin()
        {
            Assert.True(Device.SetCDMRemoteAuthenticationConfig(false, Pin, -1));
            Assert.True(Device.GetCDMResources(ResourceName.REMOTEAUTHENTICATION_CONFIG, -1, null));
            Assert.Equal("false", Device.RemoteConfig.pushbuttonEnabled);

            // A wrong PIN is refused, and pushbuttonEnabled keeps the false set by the call above.
            Assert.False(Device.SetCDMRemoteAuthenticationConfig(true, "0000", -1));
            Assert.Equal("401", Device.CdmApiStatus);
            Assert.Equal("false", Printer.PushbuttonEnabled);
        }

        [Fact]
        public void SetCDMPushButtonOpensAndFindsSessions()
        {
            // Passing a timeout opens a new session with that timeout; passing an id finds the
            // existing session and returns the same id.
            string id = Device.SetCDMPushButton(45, -1).pushbuttonSessionId;
            Assert.Equal(45, Printer.Sessions[id].Timeout);
            Assert.Equal(id, Device.SetCDMPushButton(id, -1).pushbuttonSessionId);

            Assert.Null(Device.SetCDMPushButton("unknown", -1));
            Assert.Equal("404", Device.CdmApiStatus);

            // Once push buttons are disabled, even opening a new session is refused, with 403.
            Assert.True(Device.SetCDMRemoteAuthenticationConfig(false, Pin, -1));
            Assert.Null(Device.SetCDMPushButton(45, -1));
            Assert.Equal("403", Device.CdmApiStatus);
        }

        [Fact]
        public void SetCDMTokenGrantsForThePinOrAPressedPushButton()
        {
            Assert.NotNull(Device.SetCDMToken(CDMGrantType.pin, Pin, -1).token);

            // Press marks only the sessions pending at that moment, so the session opened after it
            // stays pending.
            string pressed = Device.SetCDMPushButton(30, -1).pushbuttonSessionId;
            Printer.Press();
            string pending = Device.SetCDMPushButton(30, -1).pushbuttonSessionId;
            Assert.NotNull(Device.SetCDMToken(CDMGrantType.pushbutton, pressed, -1).token);
            Assert.Equal(2, Printer.Tokens.Count);

            // A pending session grants nothing, so SetCDMToken gives null instead of a token.
            Assert.Null(Device.SetCDMToken(CDMGrantType.pushbutton, pending, -1));
            Assert.Equal("401", Device.CdmApiStatus);
        }

        [Fact]
        public void DeleteCDMTokenRemovesOneOrAllWithThePin()
        {
            string first = Device.SetCDMToken(CDMGrantType.pin, Pin, -1).token;
            string second = Device.SetCDMToken(CDMGrantType.pin, Pin, -1).token;

            // True deletes a single token, here the first in the printer's list, while false
            // deletes all; a wrong PIN deletes nothing.
            Assert.False(Device.DeleteCDMToken(true, "0000", -1));
            Assert.Equal(new[] { first, second }, Printer.Tokens);

            Assert.True(Device.DeleteCDMToken(true, Pin, -1));
            Assert.Equal(new[] { second }, Printer.Tokens);

            Assert.True(Device.DeleteCDMToken(false, Pin, -1));
            Assert.Empty(Printer.Tokens);
        }
    }
}
