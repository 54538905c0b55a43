using System;
using System.Text;
using System.IO;

namespace CoreAudioApi
{
    /// <summary>
    /// Writes a RIFF/WAVE file in this order: an fmt chunk that always uses the 40-byte extensible
    /// layout, a PAD chunk of zeros, then the data chunk. The header sizes are placeholders until
    /// Close writes them, so the file is only complete after Close.
    /// </summary>
    public class WaveFileWriter : IDisposable
    {
        bool disposed = false;

        private WaveFormatTags waveFormatTag;
        private int channels;
        private int samplesPerSecond;
        private int bytesPerSecond;
        private int blockAlign;
        private int bitsPerSample;
        private int extraSize;
        private int bitsPerSamplesPerBlock;
        private ChannelMasks channelMask;
        private Guid mediaSubFormat = Guid.Empty;
        private string fileName = "";
        private int padSize;
        /// <summary>
        /// While writing, this counts frames: the bytes written past the data start divided by
        /// blockAlign. Close overwrites it with the file length in bytes.
        /// </summary>
        private long writePosition;
        /// <summary>
        /// Largest frame count that keeps the file within the limit chosen in the constructor.
        /// </summary>
        private long maxAudioFrames;
        /// <summary>
        /// Stream offset of the first audio byte. The data chunk size field is in the 4 bytes just
        /// before it.
        /// </summary>
        private long positionWaveStart;

        /// <summary>
        /// The limits are kept as double so rounded sample values can be compared and clamped
        /// before any integer cast, which would otherwise wrap around.
        /// </summary>
        private double byteMinValue = byte.MinValue;
        private double byteMaxValue = byte.MaxValue;

        private double int16MinValue = Int16.MinValue;
        private double int16MaxValue = Int16.MaxValue;

        /// <summary>
        /// Signed 24-bit range, -2^23 to 2^23-1.
        /// </summary>
        private double int24MinValue = -8388608;
        private double int24MaxValue = 8388607;

        private double int32MinValue = Int32.MinValue;
        private double int32MaxValue = Int32.MaxValue;

        private double floatMinValue = float.MinValue;
        private double floatMaxValue = float.MaxValue;

        private bool fließKomma;
        /// <summary>
        /// Makes the write methods and Close take turns, since they all move the same stream
        /// position.
        /// </summary>
        private object lockObject;
        private BinaryWriter binaryWriter;

        public bool Disposed
        {
            get { return disposed; }
        }

        public WaveFormatTags WaveFormatTag
        {
            get { return waveFormatTag; }
        }

        /// <summary>
        /// Setting this after construction changes the column check and loop count in
        /// WriteNextBlockFromDouble. The header and blockAlign keep the value read in the
        /// constructor.
        /// </summary>
        public int Channels
        {
            get { return channels; }
            set { channels = value; }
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

        public string FileName
        {
            get { return fileName; }
        }

        public int PadSize
        {
            get { return padSize; }
        }

        public long WritePosition
        {
            get { return writePosition; }
        }

        public long MaxAudioFrames
        {
            get { return maxAudioFrames; }
        }

        /// <summary>
        /// DateTime ticks are 100 ns, so frames times 10^7 / rate gives the elapsed time. For
        /// example, 96000 frames at 48000 Hz is 20,000,000 ticks, or 2 s. After Close,
        /// writePosition holds bytes, not frames.
        /// </summary>
        public DateTime WriteTime
        {
            get { return new DateTime((long)(writePosition * ((double)TimeSpan.TicksPerSecond / samplesPerSecond))); }
        }

        /// <summary>
        /// Defaults to a buffer holding four seconds of audio and a PAD chunk of 4 bytes.
        /// </summary>
        public WaveFileWriter(string FileName, WaveFormatExtensible waveFormatExtensible)
            : this(FileName, 0, waveFormatExtensible, 4)
        {
        }

        public WaveFileWriter(string FileName, WaveFormatExtensible waveFormatExtensible, int PadSize)
            : this(FileName, 0, waveFormatExtensible, PadSize)
        {
        }

        public WaveFileWriter(string FileName, int BufferSize, WaveFormatExtensible waveFormatExtensible)
            : this(FileName, BufferSize, waveFormatExtensible, 4)
        { }

        /// <summary>
        /// Validates the format, creates or overwrites the file and writes the whole header at
        /// once. FileShare.None keeps the file locked until Close or Dispose.
        /// </summary>
        public WaveFileWriter(string FileName, int BufferSize, WaveFormatExtensible waveFormatExtensible, int PadSize)
        {
            if (FileName == null || FileName == "")
                throw new CoreAudioException("WaveFileWriter  -  FileName darf nicht null oder leer sein!");
            if (Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(FileName))) == false)
                throw new CoreAudioException("WaveFileWriter  -  Der angeforderte Pfad existiert nicht!");
            fileName = FileName;

            if (waveFormatExtensible == null)
                throw new CoreAudioException("WaveFileWriter  -  waveFormatExtensible darf nicht null sein!");

            // The PAD chunk size is clamped to 4..65536 bytes and then made even. For example, 1
            // becomes 4, 7 becomes 6 and 70000 becomes 65536.
            if (PadSize < 4)
                padSize = 4;
            else if (PadSize > 65536)
                padSize = 65536;
            else
                padSize = PadSize;

            // RIFF chunks keep an even size so the chunk that follows starts on a word boundary.
            if (padSize % 2 != 0)     // Falls eine ungerade Zahl übergeben wurde, wird die nächst kleinere verwendet
                padSize--;

            waveFormatTag = waveFormatExtensible.WaveFormatTag;
            channels = waveFormatExtensible.Channels;
            samplesPerSecond = waveFormatExtensible.SamplesPerSecond;
            bytesPerSecond = waveFormatExtensible.BytesPerSecond;
            blockAlign = waveFormatExtensible.BlockAlign;
            bitsPerSample = waveFormatExtensible.BitsPerSample;
            extraSize = waveFormatExtensible.ExtraSize;
            bitsPerSamplesPerBlock = waveFormatExtensible.BitsPerSamplesPerBlock;
            channelMask = waveFormatExtensible.ChannelMask;
            mediaSubFormat = waveFormatExtensible.MediaSubFormat;

            // PCM and IEEE_FLOAT tags are promoted to EXTENSIBLE with the matching subformat GUID,
            // so the header always uses the extensible layout. Any other plain tag is rejected.
            if (waveFormatTag != WaveFormatTags.EXTENSIBLE)
            {
                if (waveFormatTag == WaveFormatTags.PCM)
                {
                    waveFormatTag = WaveFormatTags.EXTENSIBLE;
                    mediaSubFormat = MediaSubFormate.PCM;
                }
                else if (waveFormatTag == WaveFormatTags.IEEE_FLOAT)
                {
                    waveFormatTag = WaveFormatTags.EXTENSIBLE;
                    mediaSubFormat = MediaSubFormate.IEEEFloat;
                }
                else
                    throw new CoreAudioException
                               ("WaveFileWriter  -  Das WaveFormatTag " + waveFormatTag.ToString() + " wird nicht unterstützt!");
            }
            // An EXTENSIBLE input also reaches this check, and its subformat must itself be PCM or
            // IEEE float.
            if (mediaSubFormat != MediaSubFormate.PCM && mediaSubFormat != MediaSubFormate.IEEEFloat)
                throw new CoreAudioException
                                ("WaveFileWriter  -  Das MediaSubFormat " + MediaSubFormate.GetName(mediaSubFormat) + " wird nicht unterstützt!");
            if (mediaSubFormat == MediaSubFormate.PCM &&
                bitsPerSample != 8 && bitsPerSample != 16 && bitsPerSample != 24 && bitsPerSample != 32)
                throw new CoreAudioException
                               ("WaveFileWriter  -  Im PCM Format werden die Auflösungen 8, 16, 24 und 32 Bit unterstützt! Es wurde " + bitsPerSample.ToString() + " Bit gewählt!");
            if (mediaSubFormat == MediaSubFormate.IEEEFloat &&
                bitsPerSample != 32 && bitsPerSample != 64)
                throw new CoreAudioException
                               ("WaveFileWriter  -  Im IEEEFloat Format werden die Auflösungen 32 und 64 Bit unterstützt! Es wurde " + bitsPerSample.ToString() + " Bit gewählt!");
            if (bitsPerSamplesPerBlock != bitsPerSample)       // Im Kopf wird bitsPerSample als bitsPerSamplesPerBlock eingetragen, alle Blöcke müssen die selbe bitsPerSample Anzahl verwenden
                bitsPerSamplesPerBlock = bitsPerSample;
            // For example, 2 channels at 24 bits give 6 bytes per frame. Every frame count in this
            // class is derived by dividing by this value.
            if (blockAlign != channels * bitsPerSample / 8)     // Im PCM und FLOAT Format immer Cannels * bits/Sample / 8
                blockAlign = channels * bitsPerSample / 8;
            if (mediaSubFormat == MediaSubFormate.IEEEFloat)    // Umgang mit den Float Werten unterscheidet sich deutlich
                fließKomma = true;

            int fileBufferSize = 0;
            // BufferSize is counted in frames. At 48000 Hz stereo 32-bit (blockAlign 8), the
            // default is 4*48000*8 = 1,536,000 bytes. BufferSize 1 with mono 8-bit gives 1 byte,
            // which is raised to 8.
            if (BufferSize < 1) // Standardwert für Puffer, falls kein Wert oder ein zu kleiner Wert übergeben wurde
                fileBufferSize = 4 * samplesPerSecond * blockAlign; // Puffer für vier Sekunden Wave
            else
            {
                fileBufferSize = BufferSize * blockAlign;
                if (fileBufferSize < 8)     // Puffer können minimal 8 Bytes groß sein
                    fileBufferSize = 8;     // 8 Bytes sind hier das kleinste zusammenhängende Signal zwischen Speicher und Festplatte
            }

            // A failure to open the file is rethrown as CoreAudioException carrying only the
            // original message.
            try
            {
                binaryWriter = new BinaryWriter(new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None, fileBufferSize,false));
            }
            catch (Exception e)
            {
                if (binaryWriter != null)
                {
                    binaryWriter.Close();
                    binaryWriter = null;
                }
                throw new CoreAudioException("WaveFileWriter  -  " + e.Message);
            }

            // Beginn des RIFF Chunks
            binaryWriter.Write(Encoding.ASCII.GetBytes("RIFF"));    // ChunkID
            // Placeholder. Close replaces it with the file length minus 8.
            binaryWriter.Write(68);                                 // ChunkSize
            binaryWriter.Write(Encoding.ASCII.GetBytes("WAVE"));    // Format
            // Beginn des Sub Chunk 1_FMT
            binaryWriter.Write(Encoding.ASCII.GetBytes("fmt "));    // Subchunk1_FMT_ID
            // Size of the fmt body written below: 2+2+4+4+2+2+2+2+4+16 = 40 bytes.
            binaryWriter.Write(40);                                 // ChunkSize

            // Field order and widths follow the WAVEFORMATEXTENSIBLE layout. Changing a cast here
            // shifts every later field and breaks the 40 above.
            binaryWriter.Write((Int16)waveFormatTag);
	        binaryWriter.Write((Int16)channels);
	        binaryWriter.Write(samplesPerSecond);
	        binaryWriter.Write(bytesPerSecond);
	        binaryWriter.Write((Int16)blockAlign);
            binaryWriter.Write((Int16)bitsPerSample);
            binaryWriter.Write((Int16)extraSize);
            binaryWriter.Write((Int16)bitsPerSamplesPerBlock);
	        binaryWriter.Write((UInt32)channelMask);
	        binaryWriter.Write(mediaSubFormat.ToByteArray());

            // Beginn des Sub Chunk 2_PAD
            binaryWriter.Write(Encoding.ASCII.GetBytes("PAD "));
            // The chunk size counts only the zero bytes, not the 8-byte chunk header.
            binaryWriter.Write(padSize);
            for (int i = 0; i < padSize; i++)        // Füllbytes zu 0 setzen, passend zu gewünschter Größe
                binaryWriter.Write((byte)0);

            // Beginn des Sub Chunk 3_DATA
            binaryWriter.Write(Encoding.ASCII.GetBytes("data"));
            // Data size placeholder. Close writes the real value to these 4 bytes at
            // positionWaveStart - 4.
            binaryWriter.Write(0);                  // 0 Platzhalter für Anzahl der Bytes im Datensubchunk

            // The header is 76 + padSize bytes long, so with the default pad of 4 the audio starts
            // at byte 80.
            positionWaveStart = binaryWriter.BaseStream.Position;

            // Abfrage des Dateisystems, da die Granze für FAT32 bei 4 GB - 4 Bytes, für NTFS/ET. bei 16 EB - 4 Bytes jeweils für 
            // 1 Soundframe liegt (bezieht sich auf den oben geschriebenen WAVE Header), falls die abgefragten Laufwerke vorhanden sind
            string fileSystem = "";
            try
            {
                fileSystem = (new DriveInfo(Path.GetPathRoot(Path.GetFullPath(fileName)))).DriveFormat;
            }
            catch (Exception)   // e.g. network paths that DriveInfo cannot query
            {
            }
            // For the listed file systems, the limit is the 32-bit RIFF size field. With pad 4
            // (data start 80) and blockAlign 8 this allows (4294967295 - 80) / 8 = 536,870,901
            // frames, about 3.1 hours at 48000 Hz. Other file systems, and drives that cannot be
            // queried, get the smaller int.MaxValue bound.
            if (fileSystem == "NTFS" || fileSystem == "FAT32" || fileSystem == "exFAT" || fileSystem == "UDF")
                maxAudioFrames = (uint.MaxValue - positionWaveStart) / blockAlign;
            else
                maxAudioFrames = (int.MaxValue - positionWaveStart) / blockAlign; // sonst ein vollkommen willkürlich gewählter Wert

            lockObject = new object();
        }

        /// <summary>Überführt das übergebene Array mit Sample Werten in einem aktzeptablen Bereich, schreibt die Samples dann im als bits/Sample vorgegebenen 
        /// Format in die Datei. Durch die unterschiedlichen Sample Encodingprinzipien der verschiedenen Formate kommen auf das Array bezogen andere Werte auf Spalte 0, 
        /// pro vorhandenem Kanal 1 bis n-1 sowie für die Zeilen 0 bis m, pro vorhandenem Frame, vor.</summary>
        /// <param name="AudioData">Das übergebene Array muß 2-dimensional sein. Die Anzahl der Spalten ist auf die Anzahl der Kanäle bezogen abzustimmen.</param>
        public void WriteNextBlockFromDouble(double[,] AudioData)
        {
            // AudioData is indexed [frame, channel]. Rows are written one after another, so
            // channels interleave within each frame. Integer formats treat -1.0..1.0 as full
            // scale.
            if (channels != AudioData.GetLength(1))
                throw new CoreAudioException("WaveFileWriter  -  Die Zahl der in AudioData gespeicherten Kanäle muß " + channels.ToString() + " betragen!");

            int samplesPerChannel = AudioData.GetLength(0);

            // The bound is checked as a subtraction so writePosition is never added to. The file
            // is finished and closed before throwing, so the audio written so far stays a readable
            // WAVE file.
            if (writePosition > maxAudioFrames - samplesPerChannel)     // Schutz vor übermäßigem Dateiwachstum, das WAVE Format erlaubt nur maximal UINT.MaxValue große Dateien
            {
                Close();
                throw new CoreAudioException("WaveFileWriter  -  Die Datei wurde geschlossen, da sie sonst die maximale Größe überschreiten würde!");
            }

            double sampleWert = 0;

            try
            {
                lock (lockObject)
                {
                    switch (bitsPerSample)
                    {
                        case 8:
                            for (int n = 0; n < samplesPerChannel; n++)
                                for (int i = 0; i < channels; i++)
                                {
                                    // 8-bit samples are unsigned with 128 as silence. -1.0 gives
                                    // 0, 0.0 gives 128, 0.5 gives 192, and 1.0 gives 256, which is
                                    // clamped to 255.
                                    sampleWert = Math.Floor((AudioData[n, i] + 1) * 128 + 0.5);
                                    if (sampleWert > byteMaxValue)
                                        sampleWert = byteMaxValue;
                                    if (sampleWert < byteMinValue)
                                        sampleWert = byteMinValue;

                                    binaryWriter.Write((byte)sampleWert);
                                }
                            break;
                        case 16:
                            for (int n = 0; n < samplesPerChannel; n++)
                                for (int i = 0; i < channels; i++)
                                {
                                    // Floor(x + 0.5) rounds halves upward, so 0.5 gives 16384.
                                    // -1.0 gives -32767, so -32768 is reached only by inputs below
                                    // -1.0.
                                    sampleWert = Math.Floor(AudioData[n, i] * int16MaxValue + 0.5);
                                    if (sampleWert > int16MaxValue)
                                        sampleWert = int16MaxValue;
                                    if (sampleWert < int16MinValue)
                                        sampleWert = int16MinValue;

                                    binaryWriter.Write((Int16)sampleWert);
                                }
                            break;
                        case 24:
                            byte[] int32Bytes;                   // Byte Array für Bitwandlung des Int32 Wertes
                            byte[] int24Bytes = new byte[3];     // Byte Array für Bitcodierung des 24 Bit Signals

                            for (int n = 0; n < samplesPerChannel; n++)
                                for (int i = 0; i < channels; i++)
                                {
                                    sampleWert = Math.Floor(AudioData[n, i] * int24MaxValue + 0.5);
                                    if (sampleWert > int24MaxValue)
                                        sampleWert = int24MaxValue;
                                    if (sampleWert < int24MinValue)
                                        sampleWert = int24MinValue;

                                    // The clamped value fits in 24 bits. On little-endian machines
                                    // the first three bytes are its low bytes in file order and
                                    // keep the two's-complement sign. For example, -1.0 gives
                                    // -8388607, written as 01 00 80.
                                    int32Bytes = BitConverter.GetBytes((int)sampleWert);

                                    int24Bytes[0] = int32Bytes[0];
                                    int24Bytes[1] = int32Bytes[1];
                                    int24Bytes[2] = int32Bytes[2];
                                    binaryWriter.Write(int24Bytes);
                                }
                            break;
                        case 32:

                            if (fließKomma == true)
                            {
                                for (int n = 0; n < samplesPerChannel; n++)
                                    for (int i = 0; i < channels; i++)
                                    {
                                        // Float samples are stored unscaled. Clamping only keeps
                                        // the cast to float finite. NaN fails both comparisons and
                                        // is written as NaN.
                                        sampleWert = AudioData[n, i];       // Bei Fließkommawerten nur absolute Werte berücksichtigt
                                        if (sampleWert > floatMaxValue)
                                            sampleWert = floatMaxValue;
                                        if (sampleWert < floatMinValue)
                                            sampleWert = floatMinValue;

                                        binaryWriter.Write((float)sampleWert);
                                    }
                            }
                            else
                            {
                                for (int n = 0; n < samplesPerChannel; n++)
                                    for (int i = 0; i < channels; i++)
                                    {
                                        // Scaling and clamping in double keep the int cast in
                                        // range, so 1.0 gives 2147483647.
                                        sampleWert = Math.Floor(AudioData[n, i] * int32MaxValue + 0.5);
                                        if (sampleWert > int32MaxValue)
                                            sampleWert = int32MaxValue;
                                        if (sampleWert < int32MinValue)
                                            sampleWert = int32MinValue;

                                        binaryWriter.Write((int)sampleWert);
                                    }
                            }
                            break;

                        case 64:

                            // The constructor accepts 64 bits only for IEEE float, so this flag is
                            // always set here. Values are written without clamping.
                            if (fließKomma == true)
                            {
                                for (int n = 0; n < samplesPerChannel; n++)
                                    for (int i = 0; i < channels; i++)
                                    {
                                        binaryWriter.Write(AudioData[n, i]);
                                    }
                            }
                            break;
                    }
                    // The frame count is recomputed from the stream position. Integer division
                    // drops any partial frame.
                    writePosition = (binaryWriter.BaseStream.Position - positionWaveStart) / blockAlign;
                }
           }
           catch (Exception e)
           {
               throw new CoreAudioException("WaveFileWriter  -  " + e.Message);
           }
        }

        /// <summary>Die Funktion schreibt den übergebenenen AudioDatenBlock direkt in die Datei. Dabei wird keine Überprüfung auf die Zugehörigkeit der Daten zu den Kanälen vorgenommen. 
        /// Die Daten werden unverändert in die Datei geschrieben. In der Datei werden Bytes der Kanäle blockweise aufeinander folgend geschrieben.</summary>
        public void WriteNextBlock(byte[] AudioData)
        {
            // Bytes are written unchanged. The length should be a whole number of frames (a
            // multiple of blockAlign), because the size guard and writePosition both round down.
            if (writePosition > maxAudioFrames - AudioData.Length / blockAlign)     // Schutz vor übermäßigem Dateiwachstum, das WAVE Format erlaubt nur maximal UINT.MaxValue große Dateien
            {
                Close();
                throw new CoreAudioException("WaveFileWriter  -  Die Datei wurde geschlossen, da sie sonst die maximale Größe überschreiten würde!");
            }

            try
            {
                lock (lockObject)
                {
                    binaryWriter.Write(AudioData);
                    writePosition = (binaryWriter.BaseStream.Position - positionWaveStart) / blockAlign;
                }
            }
            catch (Exception e)
            {
                throw new CoreAudioException("WaveFileWriter  -  " + e.Message);
            }
        }

        /// <summary>Die Funktion schreibt den übergebenenen AudioDatenBlock direkt in die Datei. Dabei wird keine Überprüfung auf die Zugehörigkeit der Daten zu den Kanälen vorgenommen. 
        /// Die Daten werden unverändert in die Datei geschrieben. In der Datei werden 16 Bit Signalwerte der Kanäle blockweise aufeinander folgend geschrieben.</summary>
        public void WriteNextBlock(Int16[] AudioData)
        {
            // Each value becomes 2 little-endian bytes regardless of bitsPerSample, so the data
            // matches the header only for 16-bit formats. The guard uses Length * 2 as the byte
            // count.
            if (writePosition > maxAudioFrames - AudioData.Length * 2 / blockAlign)     // Schutz vor übermäßigem Dateiwachstum, das WAVE Format erlaubt nur maximal UINT.MaxValue große Dateien
            {
                Close();
                throw new CoreAudioException("WaveFileWriter  -  Die Datei wurde geschlossen, da sie sonst die maximale Größe überschreiten würde!");
            }

            try
            {
                lock (lockObject)
                {
                    byte[] convBuffer = new byte[AudioData.Length * 2];
                    byte[] sampleData = null;

                    for (int i = 0; i < AudioData.Length; i++)  // Konvertierung von 16 Bit Packages in Byteströme
                    {
                        sampleData = BitConverter.GetBytes(AudioData[i]);
                        convBuffer[2 * i] = sampleData[0];
                        convBuffer[2 * i + 1] = sampleData[1];
                    }

                    binaryWriter.Write(convBuffer);
                    writePosition = (binaryWriter.BaseStream.Position - positionWaveStart) / blockAlign;
                }
            }
            catch (Exception e)
            {
                throw new CoreAudioException("WaveFileWriter  -  " + e.Message);
            }
        }

        /// <summary>
        /// Finishes the header in order. It pads an empty data chunk to one frame, writes the data
        /// size, adds a pad byte for odd data, then writes the RIFF size. Once the writer is null,
        /// further calls do nothing.
        /// </summary>
        public void Close()
        {
            try
            {
                lock (lockObject)
                {
                    if (binaryWriter != null)
                    {
                        writePosition = binaryWriter.BaseStream.Position;
                        // An empty data chunk gets one frame of zeros, so the file always holds at
                        // least one frame.
                        if (writePosition - positionWaveStart == 0)     // Im Falle einer leeren Datei soll ein Blockalign große leere Datenliste erzeugt werden
                            for (int i = 0; i < blockAlign; i++)
                                binaryWriter.Write((byte)0);

                        writePosition = binaryWriter.BaseStream.Position;
                        // The value written counts only the audio bytes, before the pad byte
                        // below. For example, 3 mono 8-bit frames give 3.
                        binaryWriter.BaseStream.Seek(positionWaveStart - 4, SeekOrigin.Begin);
                        binaryWriter.Write((uint)(writePosition - positionWaveStart));  // Schreibe die alignte Anzahl geschriebener Datenwerte an die Zeigerposition positionWaveStart -4
                        binaryWriter.BaseStream.Seek(0, SeekOrigin.End);

                        // RIFF requires even chunk lengths. The pad byte follows the data but is
                        // not counted in the data size.
                        if ((writePosition - positionWaveStart) % 2 != 0)   // falls in der Datei eine ungerade Zahl von Datenbytes vorhanden ist,
                            binaryWriter.Write((byte)0);                    // ein ungeradzahliges Datenbyte ergänzen

                        writePosition = binaryWriter.BaseStream.Position;               // erneutes Update der Dateigröße
                        // Example: with pad 4 (data at 80) and 4000 data bytes, the file is 4080
                        // bytes and the RIFF size is 4072.
                        binaryWriter.BaseStream.Seek(4, SeekOrigin.Begin);              // RIFF ChunkSize Platz im Wave Header mit der Gesamtgröße der Datei abzügl. 8 Platzhalterbytes gefüllt
                        binaryWriter.Write((uint)(writePosition - 8));
                        binaryWriter.BaseStream.Seek(0, SeekOrigin.End);

                        writePosition = binaryWriter.BaseStream.Position;               // abschließendes Update der Dateigröße
                        
                        binaryWriter.Flush();
                        binaryWriter.Close();
                        binaryWriter = null;
                    }
                }
            }
            catch (Exception e)
            {
                throw new CoreAudioException("WaveFileWriter  -  " + e.Message);
            }
        }

        public override string ToString()
        {
            // Falls die Dateivariable noch gelockt ist, aktuelle Details in die Ausgabevariable packen, sonst Lockstatus/Fehlermeldungstext ausgeben
            if (binaryWriter != null)
                return "WaveFileWriter - " + samplesPerSecond.ToString() + " - " + bitsPerSample.ToString() + " - "
                        + channels.ToString() + " - " + fileName;
            else
                return "WaveFileWriter - " + fileName + " wurde geschlossen!";
        }

        /// <summary>
        /// Only the first call disposes. Later calls see disposed and return.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        ~WaveFileWriter()
        {
            Dispose(false);
        }
        
        /// <summary>
        /// Closes the stream without writing the size fields. Only Close fills in the header, so
        /// Close must run first for correct sizes.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (binaryWriter != null)
                binaryWriter.Close();

            if (disposing)
                if (binaryWriter != null)
                    binaryWriter = null;

            disposed = true;
        }
    }
}
