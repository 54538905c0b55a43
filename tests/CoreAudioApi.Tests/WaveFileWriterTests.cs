using System;
using System.IO;
using System.Text;
using CoreAudioApi;
using Xunit;

namespace CoreAudioApi.Tests
{
    public class WaveFileWriterTests : IDisposable
    {
        private readonly string datei = Path.Combine(Path.GetTempPath(), "wfw-" + Guid.NewGuid().ToString("N") + ".wav");

        public void Dispose()
        {
            File.Delete(datei);
        }

        private static WaveFormatExtensible Format(int channels, int bits, bool fließKomma)
        {
            return ToDoubleConverterTests.Format(fließKomma ? WaveFormatTags.IEEE_FLOAT : WaveFormatTags.PCM, channels, bits,
                                                 fließKomma ? MediaSubFormate.IEEEFloat : MediaSubFormate.PCM);
        }

        private static string Text(byte[] datei, int offset)
        {
            return Encoding.ASCII.GetString(datei, offset, 4);
        }

        [Fact]
        public void WriteNextBlockFromDouble_16BitStereo_WritesHeaderAndSamples()
        {
            WaveFileWriter writer = new WaveFileWriter(datei, Format(2, 16, false));
            writer.WriteNextBlockFromDouble(new double[,] { { 0.5, -1.0 }, { 1.5, -1.5 } });
            writer.Close();

            byte[] d = File.ReadAllBytes(datei);
            Assert.Equal(88, d.Length);
            Assert.Equal("RIFF", Text(d, 0));
            Assert.Equal(d.Length - 8, BitConverter.ToInt32(d, 4));
            Assert.Equal("WAVE", Text(d, 8));
            Assert.Equal("fmt ", Text(d, 12));
            Assert.Equal(40, BitConverter.ToInt32(d, 16));
            Assert.Equal(0xFFFE, BitConverter.ToUInt16(d, 20));
            Assert.Equal(2, BitConverter.ToInt16(d, 22));
            Assert.Equal(48000, BitConverter.ToInt32(d, 24));
            Assert.Equal(192000, BitConverter.ToInt32(d, 28));
            Assert.Equal(4, BitConverter.ToInt16(d, 32));
            Assert.Equal(16, BitConverter.ToInt16(d, 34));
            Assert.Equal(22, BitConverter.ToInt16(d, 36));
            Assert.Equal(16, BitConverter.ToInt16(d, 38));
            Assert.Equal(3u, BitConverter.ToUInt32(d, 40));
            Assert.Equal(MediaSubFormate.PCM, new Guid(new ReadOnlySpan<byte>(d, 44, 16)));
            Assert.Equal("PAD ", Text(d, 60));
            Assert.Equal(4, BitConverter.ToInt32(d, 64));
            Assert.Equal(0, BitConverter.ToInt32(d, 68));
            Assert.Equal("data", Text(d, 72));
            Assert.Equal(8, BitConverter.ToInt32(d, 76));
            Assert.Equal(new short[] { 16384, -32767, 32767, -32768 },
                         new short[] { BitConverter.ToInt16(d, 80), BitConverter.ToInt16(d, 82), BitConverter.ToInt16(d, 84), BitConverter.ToInt16(d, 86) });
        }

        [Theory]
        [InlineData(8, false)]
        [InlineData(24, false)]
        [InlineData(32, false)]
        [InlineData(32, true)]
        [InlineData(64, true)]
        public void WriteNextBlockFromDouble_OtherFormats_ReadBack(int bits, bool fließKomma)
        {
            WaveFormatExtensible format = Format(2, bits, fließKomma);
            WaveFileWriter writer = new WaveFileWriter(datei, format);
            writer.WriteNextBlockFromDouble(new double[,] { { 0.5, -0.25 } });
            writer.Close();

            byte[] d = File.ReadAllBytes(datei);
            Assert.Equal(format.BlockAlign, BitConverter.ToInt32(d, 76));
            double[,] frames = new ToDoubleConverter(format).ConvertToDouble(d[80..(80 + format.BlockAlign)]);
            Assert.Equal(0.5, frames[0, 0]);
            Assert.Equal(-0.25, frames[0, 1]);
        }

        [Fact]
        public void WriteNextBlock_BytesAndInt16_AreWrittenUnchanged()
        {
            WaveFileWriter writer = new WaveFileWriter(datei, Format(2, 16, false));
            writer.WriteNextBlock(new byte[] { 1, 2, 3, 4 });
            writer.WriteNextBlock(new short[] { -2, 0x0506 });
            writer.Close();

            byte[] d = File.ReadAllBytes(datei);
            Assert.Equal(8, BitConverter.ToInt32(d, 76));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0xFE, 0xFF, 6, 5 }, d[80..]);
        }

        [Fact]
        public void Close_EmptyDataGetsOneFrame()
        {
            new WaveFileWriter(datei, Format(2, 24, false)).Close();

            byte[] d = File.ReadAllBytes(datei);
            Assert.Equal(6, BitConverter.ToInt32(d, 76));
            Assert.Equal(new byte[6], d[80..]);
            Assert.Equal(d.Length - 8, BitConverter.ToInt32(d, 4));
        }

        [Fact]
        public void Close_OddDataGetsAnUncountedPadByte()
        {
            WaveFileWriter writer = new WaveFileWriter(datei, Format(1, 8, false));
            writer.WriteNextBlock(new byte[] { 7, 8, 9 });
            writer.Close();

            byte[] d = File.ReadAllBytes(datei);
            Assert.Equal(84, d.Length);
            Assert.Equal(3, BitConverter.ToInt32(d, 76));
            Assert.Equal(76, BitConverter.ToInt32(d, 4));
            Assert.Equal(0, d[83]);
        }

        [Theory]
        [InlineData(1, 4)]
        [InlineData(7, 6)]
        public void PadSize_IsClampedAndMadeEven(int padSize, int geschrieben)
        {
            new WaveFileWriter(datei, Format(1, 8, false), padSize).Close();

            byte[] d = File.ReadAllBytes(datei);
            Assert.Equal(geschrieben, BitConverter.ToInt32(d, 64));
            Assert.Equal("data", Text(d, 68 + geschrieben));
        }

        [Fact]
        public void FileNameWithoutDirectory_IsWrittenToTheCurrentDirectory()
        {
            string name = Path.GetFileName(datei);
            new WaveFileWriter(name, Format(1, 8, false)).Close();
            Assert.Equal(82, new FileInfo(name).Length);
            File.Delete(name);
        }

        [Fact]
        public void BadArguments_Throw()
        {
            string fehlt = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "x.wav");
            Assert.Throws<CoreAudioException>(() => new WaveFileWriter("", Format(2, 16, false)));
            Assert.Throws<CoreAudioException>(() => new WaveFileWriter(fehlt, Format(2, 16, false)));
            Assert.Throws<CoreAudioException>(() => new WaveFileWriter(datei, ToDoubleConverterTests.Format((WaveFormatTags)2, 2, 16, MediaSubFormate.PCM)));
            Assert.Throws<CoreAudioException>(() => new WaveFileWriter(datei, ToDoubleConverterTests.Format(WaveFormatTags.EXTENSIBLE, 2, 16, Guid.NewGuid())));
            Assert.Throws<CoreAudioException>(() => new WaveFileWriter(datei, Format(2, 12, false)));
            Assert.Throws<CoreAudioException>(() => new WaveFileWriter(datei, Format(2, 16, true)));

            WaveFileWriter writer = new WaveFileWriter(datei, Format(2, 16, false));
            Assert.Throws<CoreAudioException>(() => writer.WriteNextBlockFromDouble(new double[1, 1]));
            writer.Close();
        }
    }
}
