using CoreAudioApi;
using Xunit;

namespace CoreAudioApi.Tests
{
    public class CoreAudioErrorCodesTests
    {
        [Fact]
        public void GetMessage_GivesTheTextOrUndefined()
        {
            Assert.Equal("Access to a resource was denied.", CoreAudioErrorCodes.GetMessage(0x80070005));
            Assert.Equal("Undefined Error", CoreAudioErrorCodes.GetMessage(0x8889001A));
        }
    }
}
