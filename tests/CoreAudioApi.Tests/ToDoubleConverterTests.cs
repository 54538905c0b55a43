using System;
using CoreAudioApi;
using Xunit;

namespace CoreAudioApi.Tests
{
    public class ToDoubleConverterTests
    {
        internal static WaveFormatExtensible Format(WaveFormatTags tag, int channels, int bits, Guid subFormat)
        {
            return new WaveFormatExtensible(tag, channels, 48000, bits, ChannelMasks.SPEAKER_FRONT_LEFT | ChannelMasks.SPEAKER_FRONT_RIGHT, subFormat);
        }

        // One stereo frame per format; the second channel checks the channel offset.
        [Theory]
        [InlineData(WaveFormatTags.PCM, false, 8, new byte[] { 0, 128 }, -1.0, 0.0)]
        [InlineData(WaveFormatTags.PCM, false, 16, new byte[] { 0x00, 0x80, 0x00, 0x40 }, -1.0, 0.5)]
        [InlineData(WaveFormatTags.EXTENSIBLE, false, 24, new byte[] { 0x00, 0x00, 0x80, 0x00, 0x00, 0x40 }, -1.0, 0.5)]
        [InlineData(WaveFormatTags.PCM, false, 32, new byte[] { 0, 0, 0, 0x80, 0, 0, 0, 0x40 }, -1.0, 0.5)]
        [InlineData(WaveFormatTags.IEEE_FLOAT, true, 32, new byte[] { 0, 0, 0x80, 0xBE, 0, 0, 0x40, 0x3F }, -0.25, 0.75)]
        [InlineData(WaveFormatTags.EXTENSIBLE, true, 64, new byte[] { 0, 0, 0, 0, 0, 0, 0xC0, 0xBF, 0, 0, 0, 0, 0, 0, 0x04, 0x40 }, -0.125, 2.5)]
        public void ConvertToDouble_GivesTheSampleValues(WaveFormatTags tag, bool fließKomma, int bits, byte[] data, double links, double rechts)
        {
            ToDoubleConverter converter = new ToDoubleConverter(Format(tag, 2, bits, fließKomma ? MediaSubFormate.IEEEFloat : MediaSubFormate.PCM));

            double[,] frames = converter.ConvertToDouble(data);

            Assert.Equal(1, frames.GetLength(0));
            Assert.Equal(links, frames[0, 0]);
            Assert.Equal(rechts, frames[0, 1]);
        }

        [Fact]
        public void PartialFrameAndUnsupportedFormats_Throw()
        {
            ToDoubleConverter converter = new ToDoubleConverter(Format(WaveFormatTags.PCM, 2, 16, MediaSubFormate.PCM));
            Assert.Throws<CoreAudioException>(() => converter.ConvertToDouble(new byte[3]));

            Assert.Throws<CoreAudioException>(() => new ToDoubleConverter(Format((WaveFormatTags)2, 2, 16, MediaSubFormate.PCM)));
            Assert.Throws<CoreAudioException>(() => new ToDoubleConverter(Format(WaveFormatTags.EXTENSIBLE, 2, 16, Guid.NewGuid())));
        }
    }
}
