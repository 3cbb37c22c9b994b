// Stand-in for Mono.Android's Android.Media: a player that keeps time and records what it played, a microphone
// that records silence into a real WAV file, the media scanner (recorded) and EXIF orientation of JPEG files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.Content;

namespace Android.Media
{
    public partial class MediaPlayer : Java.Lang.Object
    {
        /// <summary>What was started, in order: "raw/NAME" for a raw resource, else the file path.</summary>
        public static List<string> Played { get; } = new();
        static MediaPlayer() { Host.Reset_ += Played.Clear; }

        string source;
        int position, generation;
        Stopwatch clock;
        Timer timer;
        IOnCompletionListener completionListener;

        public MediaPlayer() { }

        public static MediaPlayer Create(Context context, int resid)
        {
            try
            {
                var player = new MediaPlayer { source = "raw/" + context.Resources.GetResourceEntryName(resid) };
                using var stream = context.Resources.OpenRawResource(resid);
                player.Duration = Wav.DurationMs(stream);
                return player;
            }
            catch (Exception) { return null; }
        }

        public void SetDataSource(string path) { source = path; }
        public void Prepare() { using var stream = File.OpenRead(source); Duration = Wav.DurationMs(stream); }
        public void SetOnCompletionListener(IOnCompletionListener listener) => completionListener = listener;
        public event EventHandler Completion;

        public int Duration { get; private set; }
        public int CurrentPosition => Math.Min(Duration, position + (int)(clock?.ElapsedMilliseconds ?? 0));
        public bool IsPlaying => clock != null;

        /// <summary>
        /// There is no state check, so Start works without Prepare, after Stop and after Release,
        /// where Android's player reports an invalid state. Without Prepare, Duration stays 0, so
        /// completion follows at once.
        /// </summary>
        public void Start()
        {
            if (IsPlaying) return;
            if (position >= Duration) position = 0;
            Played.Add(source);
            clock = Stopwatch.StartNew();
            Schedule();
        }
        public void Pause() { position = CurrentPosition; Halt(); }
        public void Stop() { Halt(); position = 0; }
        public void Release() => Halt();
        public void SeekTo(int msec)
        {
            position = Math.Clamp(msec, 0, Duration);
            if (IsPlaying) { clock.Restart(); Schedule(); }
        }

        void Halt() { clock = null; generation++; timer?.Dispose(); timer = null; }

        /// <summary>Completion comes on the UI thread when the remaining time has passed.</summary>
        void Schedule()
        {
            int mine = ++generation;
            timer?.Dispose();
            timer = new Timer(_ => Host.Post(() =>
            {
                if (mine != generation) return;
                position = Duration; Halt();
                completionListener?.OnCompletion(this);
                Completion?.Invoke(this, EventArgs.Empty);
            }), null, Math.Max(0, Duration - position), Timeout.Infinite);
        }

        public interface IOnCompletionListener { void OnCompletion(MediaPlayer mp); }
    }

    public enum AudioSource { Default = 0, Mic = 1, VoiceCommunication = 7 }
    public enum OutputFormat { Default = 0, ThreeGpp = 1, Mpeg4 = 2, AacAdts = 6 }
    public enum AudioEncoder { Default = 0, AmrNb = 1, Aac = 3 }

    /// <summary>The microphone hears silence: Stop writes that much silence as a WAV file to the output path.</summary>
    public partial class MediaRecorder : Java.Lang.Object
    {
        /// <summary>Output files written, in order.</summary>
        public static List<string> Recorded { get; } = new();
        static MediaRecorder() { Host.Reset_ += Recorded.Clear; }

        string output;
        Stopwatch clock;

        public AudioSource AudioSource { get; private set; }
        public OutputFormat OutputFormat { get; private set; }
        public AudioEncoder AudioEncoder { get; private set; }
        public int EncodingBitRate { get; private set; }
        public int SamplingRate { get; private set; }

        public void SetAudioSource(AudioSource source) => AudioSource = source;
        public void SetOutputFormat(OutputFormat format) => OutputFormat = format;
        public void SetAudioEncoder(AudioEncoder encoder) => AudioEncoder = encoder;
        public void SetAudioEncodingBitRate(int bitRate) => EncodingBitRate = bitRate;
        public void SetAudioSamplingRate(int samplingRate) => SamplingRate = samplingRate;
        public void SetOutputFile(string path) => output = path;
        public void Prepare() { if (output == null) throw new InvalidOperationException("No output file set"); }
        /// <summary>
        /// Start does not require Prepare here, unlike Android, which throws IllegalStateException.
        /// </summary>
        public void Start() => clock = Stopwatch.StartNew();
        public void Stop()
        {
            if (clock == null) throw new InvalidOperationException("stop called in an invalid state");
            using (var file = File.Create(output)) Wav.WriteSilence(file, (int)clock.ElapsedMilliseconds);
            clock = null;
            Recorded.Add(output);
        }
        public void Release() => clock = null;
    }

    static class Wav
    {
        const int Rate = 8000;

        public static void WriteSilence(Stream s, int ms)
        {
            int data = Rate * ms / 1000 * 2;
            var w = new BinaryWriter(s);
            w.Write("RIFF"u8); w.Write(36 + data); w.Write("WAVEfmt "u8);
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(Rate); w.Write(Rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write("data"u8); w.Write(data); w.Write(new byte[data]);
            w.Flush();
        }

        /// <summary>Length of a WAV stream; 0 for anything else (the app's raw sounds are blank placeholders).</summary>
        public static int DurationMs(Stream s)
        {
            var r = new BinaryReader(s);
            try
            {
                if (new string(r.ReadChars(4)) != "RIFF") return 0;
                r.ReadInt32();
                if (new string(r.ReadChars(4)) != "WAVE") return 0;
                int byteRate = 0;
                while (true)
                {
                    string id = new string(r.ReadChars(4));
                    int size = r.ReadInt32();
                    if (id == "data") return byteRate == 0 ? 0 : (int)(size * 1000L / byteRate);
                    var chunk = r.ReadBytes(size);
                    if (id == "fmt ") byteRate = BitConverter.ToInt32(chunk, 8);
                }
            }
            catch (EndOfStreamException) { return 0; }
        }
    }

    public static partial class MediaScannerConnection
    {
        /// <summary>Files handed to the media scanner.</summary>
        public static List<string> Scanned { get; } = new();
        static MediaScannerConnection() { Host.Reset_ += Scanned.Clear; }

        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            Scanned.AddRange(paths);
            if (callback != null)
                foreach (var path in paths) Host.Post(() => callback.OnScanCompleted(path, Net.Uri.FromFile(new Java.IO.File(path))));
        }

        public interface IOnScanCompletedListener { void OnScanCompleted(string path, Net.Uri uri); }
    }

    /// <summary>Reads the numeric tags of a JPEG's EXIF block (first directory).</summary>
    public partial class ExifInterface : Java.Lang.Object
    {
        /// <summary>
        /// Only Orientation is mapped to a tag id, so every other tag name gives defaultValue,
        /// though Android's ExifInterface reads many tags.
        /// </summary>
        static readonly Dictionary<string, int> tags = new() { ["Orientation"] = 0x0112 };
        readonly Dictionary<int, int> values = new();

        public ExifInterface(string filename)
        {
            var b = File.ReadAllBytes(filename);
            if (b.Length < 4 || b[0] != 0xff || b[1] != 0xd8) return;
            for (int i = 2; i + 10 < b.Length && b[i] == 0xff && b[i + 1] != 0xda; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
                if (b[i + 1] == 0xe1 && System.Text.Encoding.ASCII.GetString(b, i + 4, 4) == "Exif") { ReadTiff(b, i + 10); return; }
        }

        void ReadTiff(byte[] b, int t)
        {
            bool le = b[t] == 'I';
            int U16(int o) => le ? b[t + o] | (b[t + o + 1] << 8) : (b[t + o] << 8) | b[t + o + 1];
            int U32(int o) => le ? U16(o) | (U16(o + 2) << 16) : (U16(o) << 16) | U16(o + 2);
            int ifd = U32(4);
            for (int k = 0, n = U16(ifd); k < n; k++)
            {
                int e = ifd + 2 + k * 12, type = U16(e + 2);
                if (type == 3) values[U16(e)] = U16(e + 8);
                else if (type == 4) values[U16(e)] = U32(e + 8);
            }
        }

        public int GetAttributeInt(string tag, int defaultValue) =>
            tags.TryGetValue(tag, out var id) && values.TryGetValue(id, out var v) ? v : defaultValue;
    }

    public partial class AudioManager : Java.Lang.Object
    {
        internal AudioManager() { }
    }
}
