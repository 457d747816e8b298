// Stand-in for the audio format library's file layer (dictation file reading and writing).
// Layout: ASCII "DSSSTUB1", int32 N, N bytes UTF-8 "key=value" header lines, then the payload:
// 16-bit little-endian mono PCM at SampleRate, or, when Encrypted, AES ciphertext of those bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DSS.DssFormat
{
    internal sealed class DssFile
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("DSSSTUB1");

        /// <summary>Header fields (key=value).</summary>
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        public int SampleRate { get; set; } = 8000;

        /// <summary>PCM samples; null while the file is encrypted.</summary>
        public short[] Samples { get; set; }

        /// <summary>Ciphertext of the payload while the file is encrypted.</summary>
        public byte[] Cipher { get; set; }

        public bool Encrypted
        {
            get { return this.Fields.TryGetValue("Encrypted", out string v) && v == "1"; }
            set { if (value) this.Fields["Encrypted"] = "1"; else this.Fields.Remove("Encrypted"); }
        }

        public long DurationMs
        {
            get
            {
                long count = this.Samples != null ? this.Samples.LongLength
                    : (this.Fields.TryGetValue("SampleCount", out string v) ? long.Parse(v) : 0);
                return count * 1000 / this.SampleRate;
            }
        }

        public static DssFile Create(int sampleRate, short[] samples)
        {
            return new DssFile { SampleRate = sampleRate, Samples = samples };
        }

        public static bool IsDssFile(string path)
        {
            if (!File.Exists(path)) return false;
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] head = new byte[Magic.Length];
                return fs.Read(head, 0, head.Length) == head.Length && Encoding.ASCII.GetString(head) == "DSSSTUB1";
            }
        }

        public static DssFile Load(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 8) != "DSSSTUB1") throw new InvalidDataException("Not a dictation file: " + path);
            int n = BitConverter.ToInt32(data, 8);
            if (n < 0 || 12 + n > data.Length) throw new InvalidDataException("Broken dictation header: " + path);
            DssFile f = new DssFile();
            foreach (string line in Encoding.UTF8.GetString(data, 12, n).Split('\n'))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) f.Fields[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            if (f.Fields.TryGetValue("SampleRate", out string rate)) f.SampleRate = int.Parse(rate);
            int start = 12 + n;
            byte[] payload = new byte[data.Length - start];
            Buffer.BlockCopy(data, start, payload, 0, payload.Length);
            if (f.Encrypted) f.Cipher = payload;
            else f.Samples = ToSamples(payload);
            return f;
        }

        public void Save(string path)
        {
            this.Fields["SampleRate"] = this.SampleRate.ToString();
            if (this.Samples != null) this.Fields["SampleCount"] = this.Samples.Length.ToString();
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in this.Fields) sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
            byte[] header = Encoding.UTF8.GetBytes(sb.ToString());
            byte[] payload = this.Encrypted ? this.Cipher : ToBytes(this.Samples ?? new short[0]);
            using (FileStream fs = File.Create(path))
            {
                fs.Write(Magic, 0, Magic.Length);
                fs.Write(BitConverter.GetBytes(header.Length), 0, 4);
                fs.Write(header, 0, header.Length);
                fs.Write(payload, 0, payload.Length);
            }
        }

        /// <summary>Payload bytes (16-bit little-endian) of samples.</summary>
        public static byte[] ToBytes(short[] samples)
        {
            byte[] b = new byte[samples.Length * 2];
            for (int i = 0; i < samples.Length; i++) { b[2 * i] = (byte)samples[i]; b[2 * i + 1] = (byte)(samples[i] >> 8); }
            return b;
        }

        /// <summary>Samples of payload bytes (16-bit little-endian).</summary>
        public static short[] ToSamples(byte[] b)
        {
            short[] s = new short[b.Length / 2];
            for (int i = 0; i < s.Length; i++) s[i] = (short)(b[2 * i] | (b[2 * i + 1] << 8));
            return s;
        }
    }
}
