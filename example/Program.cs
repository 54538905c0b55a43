using System;
using System.IO;
using CoreAudioApi;

// Changes the sample rate of raw 16-bit stereo PCM and writes it as a 16-bit stereo WAVE file.
if (args.Length != 4)
{
    Console.WriteLine("Usage: dotnet run --project example -- <in.raw> <rate in> <rate out> <out.wav>");
    return 2;
}

try
{
    int rateIn = int.Parse(args[1]);
    int rateOut = int.Parse(args[2]);
    ChannelMasks stereo = ChannelMasks.SPEAKER_FRONT_LEFT | ChannelMasks.SPEAKER_FRONT_RIGHT;
    double[,] eingang = new ToDoubleConverter(new WaveFormatExtensible(WaveFormatTags.PCM, 2, rateIn, 16, stereo, MediaSubFormate.PCM))
                            .ConvertToDouble(File.ReadAllBytes(args[0]));

    const int frames = 4800;
    int gelesen = 0;
    SampleRateConverter converter = null;
    // Hands on the next input block, silence after the end.
    converter = new SampleRateConverter(rateIn, rateOut, frames, 2, true, new Action(() =>
    {
        double[,] block = new double[frames, 2];
        for (int i = 0; i < frames && gelesen < eingang.GetLength(0); i++, gelesen++)
        {
            block[i, 0] = eingang[gelesen, 0];
            block[i, 1] = eingang[gelesen, 1];
        }
        converter.SetAudioData(block);
    }));

    // The first LatenzSamples frames are the converter's delay and are not written.
    long ausgabe = (long)eingang.GetLength(0) * rateOut / rateIn;
    long gesamt = ausgabe + converter.LatenzSamples;
    WaveFileWriter writer = new WaveFileWriter(args[3], new WaveFormatExtensible(WaveFormatTags.PCM, 2, rateOut, 16, stereo, MediaSubFormate.PCM));
    for (long pos = 0; pos < gesamt; pos += frames)
    {
        double[,] block = converter.GetAudioData();
        long von = Math.Max(0, converter.LatenzSamples - pos);
        long bis = Math.Min(frames, gesamt - pos);
        if (bis <= von)
            continue;
        double[,] teil = new double[bis - von, 2];
        Array.Copy(block, von * 2, teil, 0, teil.Length);
        writer.WriteNextBlockFromDouble(teil);
    }
    writer.Close();

    Console.WriteLine(ausgabe + " frames at " + rateOut + " Hz written to " + args[3]);
    return 0;
}
catch (CoreAudioException e)
{
    Console.WriteLine(e.Message);
    return 1;
}
