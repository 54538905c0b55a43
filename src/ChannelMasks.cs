using System;

namespace CoreAudioApi
{
    /// <summary>
    /// Speaker positions of the channel mask in the extensible fmt chunk, stored as a 32-bit field.
    /// </summary>
    [Flags]
    public enum ChannelMasks : uint
    {
        SPEAKER_FRONT_LEFT = 0x1,
        SPEAKER_FRONT_RIGHT = 0x2,
        SPEAKER_FRONT_CENTER = 0x4,
        SPEAKER_LOW_FREQUENCY = 0x8,
        SPEAKER_BACK_LEFT = 0x10,
        SPEAKER_BACK_RIGHT = 0x20
    }
}
