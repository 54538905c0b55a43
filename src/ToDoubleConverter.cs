/*
 * Converts interleaved raw audio bytes into a double array indexed by frame and channel. The
 * constructor reads the channel count and block alignment, and maps the plain PCM and IEEE float
 * tags onto their sub-formats. It rejects unsupported formats and bit depths, then keeps the
 * sample width and a float flag. ConvertToDouble uses those fields to choose a decoding branch for
 * each bit depth. It scales integer samples by a power of two and copies float samples unscaled.
 */
using System;

namespace CoreAudioApi
{
	/// <summary>
	/// überführt die Bits am Sample in Real-Double-Zahlen
	/// </summary>
	public class ToDoubleConverter {
		/// <summary>
		/// Divisors that map signed integer ranges onto about [-1, 1); for example, a 16-bit value
		/// of -32768 divided by 32768 gives -1.0.
		/// </summary>
		private double normfaktor8 = Math.Pow(2, 7);
		private double normfaktor16 = Math.Pow(2, 15);
		private double normfaktor32 = Math.Pow(2, 31);
		private int channels;
		private int blockAlign;
		private int bitsPerSample;
		private bool fließKomma;

		/// <summary>
		/// waveFormat muß mit Int-Abtastung oder Fließkomma-Abtastung arbeiten.
		/// </summary>
		public ToDoubleConverter(WaveFormatExtensible waveFormatExtensible) {
						
			channels = waveFormatExtensible.Channels;
			blockAlign = waveFormatExtensible.BlockAlign;
			// The sample width comes from blockAlign, not from a bit-depth field. For example,
			// blockAlign 4 with 2 channels gives 4 / 2 * 8 = 16, and integer division means
			// blockAlign 5 also gives 16.
			bitsPerSample = blockAlign / channels * 8;

			WaveFormatTags waveFormatTag = waveFormatExtensible.WaveFormatTag;
			Guid mediaSubFormat = waveFormatExtensible.MediaSubFormat;

			// Non-extensible PCM and float tags are turned into sub-format GUIDs, so the checks
			// below only need to test the GUID; any other tag throws.
			if (waveFormatTag != WaveFormatTags.EXTENSIBLE) {
				if (waveFormatTag == WaveFormatTags.PCM) {
					waveFormatTag = WaveFormatTags.EXTENSIBLE;
					mediaSubFormat = MediaSubFormate.PCM;
				}
				else if (waveFormatTag == WaveFormatTags.IEEE_FLOAT) {
					waveFormatTag = WaveFormatTags.EXTENSIBLE;
					mediaSubFormat = MediaSubFormate.IEEEFloat;
				}
				else {
					throw new CoreAudioException("ToDoubleConverter  -  Das WaveFormatTag " + waveFormatTag.ToString() + " wird nicht unterstützt!");
				}
			}
			if (mediaSubFormat != MediaSubFormate.PCM && mediaSubFormat != MediaSubFormate.IEEEFloat) {
				throw new CoreAudioException("ToDoubleConverter  -  Das MediaSubFormat " + MediaSubFormate.GetName(mediaSubFormat) + " wird nicht unterstützt!");
			}
			if (mediaSubFormat == MediaSubFormate.PCM && bitsPerSample != 8 && bitsPerSample != 16 && bitsPerSample != 24 && bitsPerSample != 32) {
				throw new CoreAudioException("ToDoubleConverter  -  Im PCM Format werden die Auflösungen 8, 16, 24 und 32 Bit unterstützt! Es wurde " + bitsPerSample.ToString() + " Bit gewählt!");
			}
			if (mediaSubFormat == MediaSubFormate.IEEEFloat && bitsPerSample != 32 && bitsPerSample != 64) {
				throw new CoreAudioException("ToDoubleConverter  -  Im IEEEFloat Format werden die Auflösungen 32 und 64 Bit unterstützt! Es wurde " + bitsPerSample.ToString() + " Bit gewählt!");
			}
			// Resets blockAlign to the derived width: blockAlign 5 with 2 channels at 16 bits
			// becomes 4, and frames are then read 4 bytes apart.
			if (blockAlign != channels * bitsPerSample / 8) {
				blockAlign = channels * bitsPerSample / 8;
			}
			if (mediaSubFormat == MediaSubFormate.IEEEFloat) fließKomma = true;
		}
		/// <summary>
		/// wandelt eine Datenrahmen (=Byte-Array AudioData) in ein Double Zahlen
		/// Objekt um.
		/// </summary>
		public double[,] ConvertToDouble(byte[] AudioData) {
			int lenAudioData = AudioData.Length;
			// The input must hold whole frames; an empty array passes and returns a result with
			// zero rows.
			if (lenAudioData % blockAlign != 0) {
				throw new CoreAudioException("ToDoubleConverter  -  Die Anzahl der Bytes im übergebenen Array muß einVielfaches von BlockAlign (" + blockAlign.ToString() + ") betragen!");
			}
			int lenDatenRahmen = lenAudioData / blockAlign;

			double[,] datenRahmen = new double[lenDatenRahmen, channels];
			int pos = 0;

			switch (bitsPerSample) {
				case 8:
					for (int i = 0; i < lenDatenRahmen; i++) {
						pos = i * blockAlign;
						// 8-bit PCM is unsigned, so subtracting 128 centres it: byte 0 gives -1.0,
						// 128 gives 0.0 and 255 gives about 0.992.
						datenRahmen[i, 0] = (AudioData[pos] - normfaktor8) / normfaktor8;
						for (int j = 1; j < channels; j++) {

							datenRahmen[i, j] = (AudioData[pos + j] - normfaktor8) / normfaktor8;
						}
					}
					break;
				case 16:
					for (int i = 0; i < lenDatenRahmen; i++) {
						pos = i * blockAlign;
						datenRahmen[i, 0] = BitConverter.ToInt16(AudioData, pos) / normfaktor16;
						for (int j = 1; j < channels; j++) {
							datenRahmen[i, j] = BitConverter.ToInt16(AudioData, pos + 2 * j) / normfaktor16;
						}
					}
					break;
				case 24:
					// Each 24-bit sample's three bytes go into the upper three bytes of a 4-byte
					// buffer whose low byte is zero. On a little-endian machine this puts the sign
					// bit at bit 31, so dividing by 2^31 gives the same scale as 32-bit; bytes 00
					// 00 80 give -1.0.
					byte[] temp = new byte[4];
					int posInnen = 0;
					for (int i = 0; i < lenDatenRahmen; i++) {
						pos = i * blockAlign;
						for (int j = 0; j < channels; j++) {
							posInnen = pos + 3 * j;
							temp[0] = 0x00;
							temp[1] = AudioData[posInnen];
							temp[2] = AudioData[posInnen + 1];
							temp[3] = AudioData[posInnen + 2];

							datenRahmen[i, j] = BitConverter.ToInt32(temp, 0) / normfaktor32;
						}
					}
					break;
				case 32:
					// Float samples are already in their final range and are copied without
					// scaling.
					if (fließKomma) {
						for (int i = 0; i < lenDatenRahmen; i++) {
							pos = i * blockAlign;
							datenRahmen[i, 0] = BitConverter.ToSingle(AudioData, pos);
							for (int j = 1; j < channels; j++) {
								datenRahmen[i, j] = BitConverter.ToSingle(AudioData, pos + 4 * j);
							}
						}
					}
					else {
						for (int i = 0; i < lenDatenRahmen; i++) {
							pos = i * blockAlign;
							datenRahmen[i, 0] = BitConverter.ToInt32(AudioData, pos) / normfaktor32;
							for (int j = 1; j < channels; j++) {
								datenRahmen[i, j] = BitConverter.ToInt32(AudioData, pos + 4 * j) / normfaktor32;
							}
						}
					}
					break;
				// Only float data reaches this branch, because the constructor rejects 64-bit PCM.
				case 64:
					if (fließKomma) {
						for (int i = 0; i < lenDatenRahmen; i++) {
							pos = i * blockAlign;
							datenRahmen[i, 0] = BitConverter.ToDouble(AudioData, pos);
							for (int j = 1; j < channels; j++) {
								datenRahmen[i, j] = BitConverter.ToDouble(AudioData, pos + 8 * j);
							}
						}
					}
					break;
			}
			return datenRahmen;
		}
		public override string ToString() {
			// Reports the derived bits per sample and the channel count.
			return  "ToDoubleConverter - " + bitsPerSample.ToString() + " - " + channels.ToString() ;
		}

	}
}
