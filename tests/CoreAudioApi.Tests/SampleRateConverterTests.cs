using System;
using System.Collections.Generic;
using CoreAudioApi;
using Xunit;

namespace CoreAudioApi.Tests
{
    public class SampleRateConverterTests
    {
        private const int Frames = 4800;

        // Feeds a 1 kHz sine of amplitude 0.5 through the delegate and gives back the output
        // from LatenzSamples on.
        private static List<double> Sinus(int rateIn, int rateOut, int blöcke, out SampleRateConverter converter)
        {
            SampleRateConverter conv = null;
            long n = 0;
            conv = new SampleRateConverter(rateIn, rateOut, Frames, 1, false, new Action(() =>
            {
                double[,] block = new double[Frames, 1];
                for (int i = 0; i < Frames; i++, n++)
                    block[i, 0] = 0.5 * Math.Sin(2 * Math.PI * 1000 * n / rateIn);
                conv.SetAudioData(block);
            }));

            List<double> ausgang = new List<double>();
            for (int b = 0; b < blöcke; b++)
            {
                double[,] block = conv.GetAudioData();
                for (int i = 0; i < Frames; i++)
                    ausgang.Add(block[i, 0]);
            }
            converter = conv;
            return ausgang.GetRange(conv.LatenzSamples, ausgang.Count - conv.LatenzSamples);
        }

        // Amplitude of the 1 kHz component; a signal at another frequency averages out to ~0.
        private static double Amplitude(List<double> signal, int rate)
        {
            double s = 0, c = 0;
            for (int m = 0; m < signal.Count; m++)
            {
                s += signal[m] * Math.Sin(2 * Math.PI * 1000 * m / rate);
                c += signal[m] * Math.Cos(2 * Math.PI * 1000 * m / rate);
            }
            return 2 * Math.Sqrt(s * s + c * c) / signal.Count;
        }

        [Theory]
        [InlineData(44100, 48000, 7, false)]
        [InlineData(11025, 48000, 13, true)]
        public void Sine_KeepsFrequencyAndAmplitude(int rateIn, int rateOut, int blöcke, bool interpoliert)
        {
            List<double> ausgang = Sinus(rateIn, rateOut, blöcke, out SampleRateConverter converter);

            Assert.Equal(interpoliert, converter.Interpolieren);
            Assert.True(ausgang.Count > 20000);
            Assert.InRange(Amplitude(ausgang, rateOut), 0.495, 0.505);
        }

        [Fact]
        public void EqualRates_GiveTheBlockFedOneCallEarlier()
        {
            SampleRateConverter converter = null;
            double wert = 0;
            converter = new SampleRateConverter(48000, 48000, Frames, 2, false, new Action(() =>
            {
                wert += 1;
                double[,] block = new double[Frames, 2];
                for (int i = 0; i < Frames; i++)
                {
                    block[i, 0] = wert;
                    block[i, 1] = -wert;
                }
                converter.SetAudioData(block);
            }));

            Assert.Equal(0.0, converter.GetAudioData()[0, 0]);
            double[,] zweiter = converter.GetAudioData();
            Assert.Equal(1.0, zweiter[0, 0]);
            Assert.Equal(-1.0, zweiter[Frames - 1, 1]);
        }

        [Fact]
        public void BadRatesFramesAndBlocks_Throw()
        {
            Action nichts = () => { };
            Assert.Throws<CoreAudioException>(() => new SampleRateConverter(7999, 48000, Frames, 1, false, nichts));
            Assert.Throws<CoreAudioException>(() => new SampleRateConverter(44100, 192001, Frames, 1, false, nichts));
            Assert.Throws<CoreAudioException>(() => new SampleRateConverter(44100, 48000, 2304, 1, false, nichts));

            SampleRateConverter converter = new SampleRateConverter(44100, 48000, Frames, 2, false, nichts);
            Assert.Throws<CoreAudioException>(() => converter.SetAudioData(new double[Frames, 1]));
            Assert.Throws<CoreAudioException>(() => converter.SetAudioData(new double[Frames - 1, 2]));
        }
    }
}
