/*
 * Converts blocks of multichannel audio from one sample rate to another by filtering them with a
 * Kaiser-windowed sinc low-pass kernel. The constructor checks the rates and picks the filter size
 * from the quality flag. It then builds one half of the symmetric kernel, and when the full grid
 * is too fine it stores a shorter table plus neighbour differences for linear interpolation.
 * GetAudioData produces one output block per call. When it needs more input it sets a flag and
 * invokes the supplied delegate, and SetAudioData, accepted only while that flag is set, moves the
 * newer held block down and stores the new one behind it.
 */
using System;

namespace CoreAudioApi
{
		public class SampleRateConverter
	{
		/// <summary>
		/// Allowed range for both input and output rates; it also enters the AudioFrames minimum.
		/// </summary>
		private int samplerateMin = 8000;
		private int sampleRateMax = 192000;
		/// <summary>
		/// Set when the full kernel would need more than maxFilterwerteProNulldurchgang values per
		/// zero crossing, so a shorter table is stored and read with linear interpolation.
		/// </summary>
		private bool interpolieren;
		private int latenzSamples;
		/// <summary>
		/// Latency in TimeSpan ticks of 100 ns, derived from latenzSamples at the output rate.
		/// </summary>
		private int latenzTime;

		public bool Interpolieren => interpolieren;

		public int LatenzSamples => latenzSamples;

		public int LatenzTime => latenzTime;
	private int samplesPerSecondIn;
				private int samplesPerSecondOut;
				private int anzahlAudioFrames;
				private int channels;
		

		/// <summary>
		/// Kernel zero crossings per side: the used kernel spans this many input samples when
		/// upsampling, and more when downsampling.
		/// </summary>
		private int anzahlNulldurchgänge;
		private int maxFilterwerteProNulldurchgang;
		private int anzahlFilterWerteProEingangsSample;
		private int anzahlFilterWerteProAusgangsSample;
		private int längeTiefpassKern;
		private int längeTiefpassKernGespeichert;
		private int längeTiefpasskernGenutzt;
		private int indexPufferRechnen;

		/// <summary>
		/// Read position counted in kernel steps: one input sample is
		/// anzahlFilterWerteProEingangsSample steps, so the remainder selects the kernel phase.
		/// </summary>
		private long positionPufferRechnen;
		private double samplerateVerhältnis;
		private double kernGespeichetZuGesamt;
		private double dämpfungFenster = 110;
		private double grenzFrequenz = 1.0;
		private bool highQuality;
		/// <summary>
		/// True while SetAudioData may load a block; cleared after a load and set again by
		/// GetAudioData just before it invokes the delegate.
		/// </summary>
		private bool darfLaden = true;

		private double[] TiefpassKern;
		private double[] TiefpassDifferenzen;
		/// <summary>
		/// PufferRechnen holds two input blocks, the older one first; PufferAusgang holds one
		/// output block.
		/// </summary>
		private double[,] PufferRechnen;
		private double[,] PufferAusgang;

		private System.Delegate setAudioDataDelegate;

		public SampleRateConverter(int SamplesPerSecondIn, int SamplesPerSecondOut, int AudioFrames, int Channels, bool HighQuality, System.Delegate SetAudioDataDelegate)
			{
			if(SamplesPerSecondIn < samplerateMin || SamplesPerSecondIn > sampleRateMax)
				{ throw new CoreAudioException("SampleRateConverter  -  SamplesPerSecondIn darf Werte von "+samplerateMin.ToString()+" bis "+sampleRateMax.ToString()+" annehmen!");}
			if(SamplesPerSecondOut < samplerateMin || SamplesPerSecondOut > sampleRateMax)
				{ throw new CoreAudioException("SampleRateConverter  -  SamplesPerSecondOut darf Werte von "+samplerateMin.ToString()+" bis "+sampleRateMax.ToString()+" annehmen!");}
			if(Channels < 1)
				{ throw new CoreAudioException("SampleRateConverter  -  Channels muß größer als 0 sein!");}
			if(SetAudioDataDelegate == null)
				{ throw new CoreAudioException("SampleRateConverter  -  SetAudioDataDelegate hat keinen Verweis (ist null)!");}
			

			samplesPerSecondIn = SamplesPerSecondIn;
			samplesPerSecondOut = SamplesPerSecondOut;
			channels = Channels;
			highQuality = HighQuality;
			setAudioDataDelegate = SetAudioDataDelegate;

			if(highQuality)
						{
								anzahlNulldurchgänge = 48; //je mehr, umso besser. Aber: Rechenzeit!
								maxFilterwerteProNulldurchgang = 4096;
								grenzFrequenz = 0.9125; //vgl. Bode, ist aber irgendwie vom Tiefpasskern abhängig
						}
			else
						{
								anzahlNulldurchgänge = 20; //je mehr, umso besser. Aber: Rechenzeit!
								maxFilterwerteProNulldurchgang = 512;
								grenzFrequenz = 0.85; //vgl. Bode, ist aber irgendwie vom Tiefpasskern abhängig
						}

			// A ratio above 1 means downsampling, and the used kernel is stretched by the ratio:
			// 48000 to 8000 gives ratio 6, so 6*20 = 120 taps per side in low quality.
			samplerateVerhältnis = (double)samplesPerSecondIn/samplesPerSecondOut;

			if(samplerateVerhältnis > 1)
				{
				längeTiefpasskernGenutzt = (int)(samplerateVerhältnis * anzahlNulldurchgänge + 0.5);
				}
			else
				{
				längeTiefpasskernGenutzt = anzahlNulldurchgänge;
				}

			// Minimum is 96*192000/8000 = 2304. The widest used kernel is 24*48 = 1152 taps per
			// side, and the block must hold about twice that so all taps around a read position
			// stay inside the two-block buffer.
			if(AudioFrames <= (96 * sampleRateMax / samplerateMin))
				{ throw new CoreAudioException("SampleRateConverter  -  AudioFrames muß größer als "+(96 * sampleRateMax / samplerateMin).ToString()+" sein!");}

			anzahlAudioFrames = AudioFrames;

			// The reduced rate fraction sets the kernel grid: 44100 to 48000 has GGT 300, giving
			// 160 steps per input sample and 147 per output sample, so low quality needs 160*20 =
			// 3200 kernel values.
			anzahlFilterWerteProEingangsSample = samplesPerSecondOut / GGT(samplesPerSecondIn, samplesPerSecondOut);
			anzahlFilterWerteProAusgangsSample = samplesPerSecondIn / GGT(samplesPerSecondIn, samplesPerSecondOut);
			längeTiefpassKern = Math.Max(anzahlFilterWerteProEingangsSample, anzahlFilterWerteProAusgangsSample) * anzahlNulldurchgänge;

			// Starting one used kernel length into the buffer leaves room for every left-hand tap
			// of the first output sample.
			positionPufferRechnen = längeTiefpasskernGenutzt * anzahlFilterWerteProEingangsSample;

			if(Math.Max(anzahlFilterWerteProEingangsSample, anzahlFilterWerteProAusgangsSample) <= maxFilterwerteProNulldurchgang)
				{
					längeTiefpassKernGespeichert = längeTiefpassKern;
				}
			else
				{
					längeTiefpassKernGespeichert = maxFilterwerteProNulldurchgang * anzahlNulldurchgänge;
					interpolieren = true;
				}

			kernGespeichetZuGesamt = (double)längeTiefpassKernGespeichert/längeTiefpassKern;

			//Latenz: Wir nehmen die Samples länge x [s], die in 100 ns nach Bruchrechnung eingereiht werden können.
			//Wir teilen auf länge x [s] geteilt in 1 Sekunde (=1.000.000.000) und multiplizieren mit 10.000.000 (also Teilung+Multiplikation=100)
			//Da für 100 ns auf das kleinste Samples aufgerundet wird, muß in einem Abspielzyklus (AudioBlock minus Zeit der LatenzTime) mehr als
			//LatenzSamples durchlaufen worden sein.
			if(samplerateVerhältnis != 1.0)
				{
					// Example: 4096 frames, 44100 to 48000, low quality: 4096/0.91875 truncates to
					// 4458, minus 20 is 4438, so 2*4438+1 = 8877 samples, which at 48000 Hz is
					// 1849375 ticks.
					latenzSamples = (2*((int)(anzahlAudioFrames/samplerateVerhältnis)-anzahlNulldurchgänge)+1);
				}
			else
				{
					latenzSamples = anzahlAudioFrames;
				}

			latenzTime = (int)((double)latenzSamples/samplesPerSecondOut*TimeSpan.TicksPerSecond);

			TiefpassKern = new double[längeTiefpassKernGespeichert];
			if(interpolieren)
				{
					TiefpassDifferenzen = new double[längeTiefpassKernGespeichert];
				}
			
			double alpha = Alpha(dämpfungFenster);
			double besselNull = BesselNull(alpha);
			double arg = 0.0;
			// Sinc step so the stored half covers anzahlNulldurchgänge zero crossings scaled by
			// grenzFrequenz; index 0 is set directly because sin(x)/x tends to 1 at 0.
			double tiefpassX = (Math.PI / längeTiefpassKernGespeichert) * anzahlNulldurchgänge * grenzFrequenz;
			double summe = 1.0;
			double normierungsFaktor = 0.0;

			TiefpassKern[0] = 1.0;
			for(int i=1; i<längeTiefpassKernGespeichert; i++)
			{
				arg = tiefpassX * i;
				TiefpassKern[i] = Math.Sin(arg) / arg;
			}
			for(int i=1; i<längeTiefpassKernGespeichert; i++)
			{
				// Kaiser window I0(alpha*sqrt(1-(i/(N-1))^2))/I0(alpha); summe counts each
				// off-centre value twice because only one half of the kernel is stored.
				TiefpassKern[i] *= BesselNull(alpha * Math.Sqrt(1.0 - ((double)i/(längeTiefpassKernGespeichert-1) * i / (längeTiefpassKernGespeichert-1)))) / besselNull;
				summe += 2.0 * TiefpassKern[i];
			}

			if(samplerateVerhältnis > 1)
				{
					// Dividing by summe makes the whole kernel sum to 1. The multiplier equals the
					// tap spacing in stored values (stored/zeros when upsampling, that divided by
					// the ratio when downsampling), so the taps hit for one output sum to about 1.
					normierungsFaktor = längeTiefpassKernGespeichert / (samplerateVerhältnis * anzahlNulldurchgänge) / summe;
				}
			else
				{
					normierungsFaktor = längeTiefpassKernGespeichert / (anzahlNulldurchgänge) / summe;
				}

			TiefpassKern[0] *= normierungsFaktor;
			for(int i=1; i<längeTiefpassKernGespeichert; i++)
			{
				TiefpassKern[i] *= normierungsFaktor;
				if(interpolieren)
				{
					// Differences are taken after scaling so interpolation matches the stored
					// values; the last entry stays 0.
					TiefpassDifferenzen[i-1] = TiefpassKern[i] - TiefpassKern[i-1];
				}
			}

			// Two blocks let taps near the start of the newer block reach back into the previous
			// one.
			PufferRechnen = new double[2 * anzahlAudioFrames, channels];

			PufferAusgang = new double[anzahlAudioFrames, channels];
		}

		/// <summary>
		/// Power series of the modified Bessel function I0, summing ((X/2)^k/k!)^2 until a term
		/// falls below 1E-14 of the running sum.
		/// </summary>
		private static double BesselNull(double X)
		{
			int k = 1;
			double dif = 1.0;
			double s = 1.0;
			double x2 = X/2.0;
			double xPot = 1.0;
			double kFakultät = 1.0;
			double quotient = 0.0;

			//Solange der neue Summand betragsmäßig größer als das Akzeptiertes Fehler*Summe ist...
			while(dif >= (1E-14 * s))
			{
				dif = s;								//... merke die alte Summe
				xPot *= x2;						//xPot = (X/2) hoch k
				kFakultät *= k;				//kFakultät ist k Fakultät	
				quotient = xPot / kFakultät;	//Quotient ist xPot durch kFakultät, also (X/2)^k / k!
				quotient *= quotient;			//... wird quadriert
				k++;									//... der Exponent erhält einen neuen Wert
				s += quotient;					//der Quotient wird auf die alte Summe aufaddiert
				dif = s - dif;					//Differenz neue Summe - alte Summe
			}

			return s;
		}

		/// <summary>
		/// Steps alpha by 0.1 until the attenuation formula reaches Dämpfung, returning the first
		/// step that does; only values above 0 up to 150 are accepted.
		/// </summary>
		private static double Alpha(double Dämpfung)
		{
			if(Dämpfung <= 0 || Dämpfung > 150)
				{ throw new CoreAudioException("SampleRateConverter  -  Dämpfung muß positiv und kleiner als 150 sein!");}

			double arg = 0.0;
			double a = 0.0;

			while(a < Dämpfung)
				{ 
					arg += 0.1; 
					a = 20 * Math.Log10(Math.Sinh(arg) / (0.217234 * arg));
				} 

			return arg;
		}

		/// <summary>
		/// A greatest common divisor algorithm using Euclid's algorithm.
		/// </summary>
		private static int GGT(int a, int b)
		{
			// Euclid by repeated subtraction; if either input is 0 the other is returned.
			if (a == 0) return b;
			while (b != 0)
			{
				if (a > b)
					a -= b;
				else
					b -= a;
			}
			return a;
		}

		/// <summary>
		/// Ignored unless darfLaden is set, so one block is taken per request; the block must match
		/// the frame and channel counts exactly.
		/// </summary>
		public void SetAudioData(double[,] Eingang)
		{
			if(darfLaden)
				{
					if(anzahlAudioFrames != Eingang.GetLength(0) || channels != Eingang.GetLength(1))
						{ throw new CoreAudioException("SampleRateConverter  -  Der Eingang muß "+anzahlAudioFrames.ToString()+" Werte in "+channels.ToString()+" Kanälen haben!");}

					// Array.Copy treats the rectangular arrays as flat row-major data, so half the
					// length is exactly one block: the newer block moves down and the input is
					// written behind it.
					Array.Copy(PufferRechnen,(PufferRechnen.Length/2),PufferRechnen,0,(PufferRechnen.Length/2));
					Array.Copy(Eingang,0,PufferRechnen,(PufferRechnen.Length/2),(Eingang.Length));

					darfLaden = false;
				}
		}

		/// <summary>
		/// Returns the shared PufferAusgang array, which the next call overwrites; callers that
		/// keep data must copy it.
		/// </summary>
		public double[,] GetAudioData()
		{
			// Any exception below becomes a CoreAudioException; DynamicInvoke wraps errors from
			// the delegate, so the appended inner message carries the delegate's own error.
			try
			{
				//Wenn die Samplerates identisch sind, dann überspringe das "große" Programm (nicht wesentlich wegn Rechenzeiteinsparung)
				//oder die Latenz von 2 Audioblöcken
				if(samplerateVerhältnis == 1.0)
				{
					// darfLaden is set before the delegate runs, so a SetAudioData call made from
					// inside it is accepted.
					darfLaden = true;
					setAudioDataDelegate.DynamicInvoke(null);

					// Copies the older held block, giving the one-block delay reported as
					// LatenzSamples.
					Array.Copy(PufferRechnen,0,PufferAusgang,0,PufferAusgang.Length);

					return PufferAusgang;
				}

				if(interpolieren)
					{
						for(int i=0; i<anzahlAudioFrames; i++)
							{
								double wert = 0.0;
								int kernIndex = 0;
								double kernPosition = 0.0;
						
								// Nearest input sample: position 3200 with 160 steps per sample
								// gives index 20.
								indexPufferRechnen = (int)(((double)positionPufferRechnen / anzahlFilterWerteProEingangsSample) + 0.5);

								// After one block past the starting margin a new block is
								// requested; the buffer has moved down one block, so the position
								// moves back by the same amount.
								if(indexPufferRechnen >= (anzahlAudioFrames + längeTiefpasskernGenutzt))
									{
										darfLaden = true;
										setAudioDataDelegate.DynamicInvoke(null);
										positionPufferRechnen = positionPufferRechnen - anzahlAudioFrames * anzahlFilterWerteProEingangsSample;
										indexPufferRechnen = (int)(((double)positionPufferRechnen / anzahlFilterWerteProEingangsSample) + 0.5);
									}


								// Phase offset from the nearest sample, within about half an input
								// sample either way; a negative offset reads the kernel mirrored.
								int pos = (int)(positionPufferRechnen - (indexPufferRechnen * anzahlFilterWerteProEingangsSample));

								for(int j=0; j<channels; j++)
									{
										kernPosition = pos * kernGespeichetZuGesamt;
										kernIndex = (int)kernPosition;
										wert = 0.0;

										// Positions are scaled onto the shorter table and filled
										// in linearly; for negative pos the truncated index is
										// negative, so -kernIndex is read and subtracting the
										// negative fraction moves outward.
										if(pos >= 0)
											{
												wert += PufferRechnen[indexPufferRechnen,j] * (TiefpassKern[kernIndex]+TiefpassDifferenzen[kernIndex]*(kernPosition-kernIndex));
											}
										else
											{
												wert += PufferRechnen[indexPufferRechnen,j] * (TiefpassKern[-kernIndex]-TiefpassDifferenzen[-kernIndex]*(kernPosition-kernIndex));															 
											}

										// Right-hand taps lie k samples ahead minus the phase,
										// left-hand ones k samples behind plus it.
										for(int k=1; k<längeTiefpasskernGenutzt; k++)
											{
												kernPosition = ((double)k * anzahlFilterWerteProEingangsSample - pos) * kernGespeichetZuGesamt;
												kernIndex = (int)kernPosition;
												wert += PufferRechnen[indexPufferRechnen+k,j] * (TiefpassKern[kernIndex]+TiefpassDifferenzen[kernIndex]*(kernPosition-kernIndex));

												kernPosition = ((double)k * anzahlFilterWerteProEingangsSample + pos) * kernGespeichetZuGesamt;
												kernIndex = (int)kernPosition;
												wert += PufferRechnen[indexPufferRechnen-k,j] * (TiefpassKern[kernIndex]+TiefpassDifferenzen[kernIndex]*(kernPosition-kernIndex));												
											}

										PufferAusgang[i,j] = wert;
									}

								// Each output sample advances 147 of 160 steps, just under one
								// input sample, for 44100 to 48000.
								positionPufferRechnen += anzahlFilterWerteProAusgangsSample;
							}
					}
				else
					{
						for(int i=0; i<anzahlAudioFrames; i++)
							{
								double wert = 0.0;

								indexPufferRechnen = (int)(((double)positionPufferRechnen / anzahlFilterWerteProEingangsSample) + 0.5);	//es muß auf- oder abgerundet werden, hier nur 0.5 addiert, ist das kleinste verrechenbare

								if(indexPufferRechnen >= (anzahlAudioFrames + längeTiefpasskernGenutzt))
									{
										darfLaden = true;
										setAudioDataDelegate.DynamicInvoke(null);
										positionPufferRechnen = positionPufferRechnen - anzahlAudioFrames * anzahlFilterWerteProEingangsSample;
										indexPufferRechnen = (int)(((double)positionPufferRechnen / anzahlFilterWerteProEingangsSample) + 0.5);
									}

								int pos = (int)(positionPufferRechnen - (indexPufferRechnen * anzahlFilterWerteProEingangsSample));

								for(int j=0; j<channels; j++)
									{
										wert = 0.0;

										if(pos >= 0)
											{
												wert += PufferRechnen[indexPufferRechnen,j] * TiefpassKern[pos];
											}
										else
											{
												wert += PufferRechnen[indexPufferRechnen,j] * TiefpassKern[-pos];
											}

										for(int k=1; k<längeTiefpasskernGenutzt; k++)
											{
												// Same tap layout as the interpolating branch, but
												// the full kernel has a value at every grid step and
												// is indexed directly.
												wert += PufferRechnen[indexPufferRechnen+k,j] * TiefpassKern[(k * anzahlFilterWerteProEingangsSample - pos)];
												wert += PufferRechnen[indexPufferRechnen-k,j] * TiefpassKern[(k * anzahlFilterWerteProEingangsSample + pos)];
											}

										PufferAusgang[i,j] = wert;
									}

								positionPufferRechnen += anzahlFilterWerteProAusgangsSample;
							}
					}

				return PufferAusgang;
			}
			catch(Exception exc)
				{ throw new CoreAudioException("SampleRateConverter  -  "+exc.Message+"\r\n"+(exc.InnerException != null ? exc.InnerException.Message : ""));}
	}

    public override string ToString()
			{
				return "SampleRateConverter - konvertiert von "+samplesPerSecondIn.ToString() + " nach "+samplesPerSecondOut.ToString()+".";
			}
	

	}
}
