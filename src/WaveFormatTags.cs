namespace CoreAudioApi
{
    /// <summary>
    /// Format tags of the WAVE fmt chunk. The writer stores the value as a 16-bit field.
    /// </summary>
    public enum WaveFormatTags
    {
        PCM = 1,
        IEEE_FLOAT = 3,
        EXTENSIBLE = 0xFFFE
    }
}
