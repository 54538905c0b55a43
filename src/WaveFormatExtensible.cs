using System;

namespace CoreAudioApi
{
    /// <summary>
    /// The fields of a WAVEFORMATEXTENSIBLE header. The derived fields follow from the ones given
    /// to the constructor.
    /// </summary>
    public class WaveFormatExtensible
    {
        private WaveFormatTags waveFormatTag;
        private int channels;
        private int samplesPerSecond;
        private int bytesPerSecond;
        private int blockAlign;
        private int bitsPerSample;
        private int extraSize;
        private int bitsPerSamplesPerBlock;
        private ChannelMasks channelMask;
        private Guid mediaSubFormat;

        /// <summary>
        /// For example, 2 channels at 16 bits and 48000 Hz give BlockAlign 4 and BytesPerSecond
        /// 192000. ExtraSize is 22, the extension that makes the fmt body 40 bytes.
        /// </summary>
        public WaveFormatExtensible(WaveFormatTags WaveFormatTag, int Channels, int SamplesPerSecond, int BitsPerSample, ChannelMasks ChannelMask, Guid MediaSubFormat)
        {
            waveFormatTag = WaveFormatTag;
            channels = Channels;
            samplesPerSecond = SamplesPerSecond;
            bitsPerSample = BitsPerSample;
            channelMask = ChannelMask;
            mediaSubFormat = MediaSubFormat;

            blockAlign = channels * bitsPerSample / 8;
            bytesPerSecond = samplesPerSecond * blockAlign;
            extraSize = 22;
            bitsPerSamplesPerBlock = bitsPerSample;     // the valid bits per sample
        }

        public WaveFormatTags WaveFormatTag
        {
            get { return waveFormatTag; }
        }

        public int Channels
        {
            get { return channels; }
        }

        public int SamplesPerSecond
        {
            get { return samplesPerSecond; }
        }

        public int BytesPerSecond
        {
            get { return bytesPerSecond; }
        }

        public int BlockAlign
        {
            get { return blockAlign; }
        }

        public int BitsPerSample
        {
            get { return bitsPerSample; }
        }

        public int ExtraSize
        {
            get { return extraSize; }
        }

        public int BitsPerSamplesPerBlock
        {
            get { return bitsPerSamplesPerBlock; }
        }

        public ChannelMasks ChannelMask
        {
            get { return channelMask; }
        }

        public Guid MediaSubFormat
        {
            get { return mediaSubFormat; }
        }
    }
}
