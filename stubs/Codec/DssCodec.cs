// Stand-in for the audio format library's conversion codec: decodes a dictation file (DssFile
// layout, "DSS" or "DS2") or a PCM WAV file to 16-bit mono samples, and encodes samples to either.
// Compressed formats (WMA, MP3) are not supported.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DSS.DssFormat
{
    internal static class DssCodec
    {
        /// <summary>Decoded audio: samples at sampleRate and, for a dictation file, its header fields.</summary>
        internal sealed class Audio
        {
            internal int SampleRate;
            internal short[] Samples;
            internal Dictionary<string, string> Fields = new Dictionary<string, string>();
        }

        /// <summary>Whether the file can be decoded (an unencrypted dictation file or a PCM WAV).</summary>
        internal static bool CanDecode(string path)
        {
            return DssFile.IsDssFile(path) ? !DssFile.Load(path).Encrypted : IsWav(path);
        }

        /// <summary>Whether the format can be encoded.</summary>
        internal static bool CanEncode(DssFileFormat format)
        {
            return format == DssFileFormat.DSS || format == DssFileFormat.DS2 || format == DssFileFormat.WAV;
        }

        /// <summary>Decodes a file; throws InvalidDataException when it cannot.</summary>
        internal static Audio Decode(string path)
        {
            if (DssFile.IsDssFile(path))
            {
                DssFile file = DssFile.Load(path);
                if (file.Encrypted)
                {
                    throw new InvalidDataException("Encrypted: " + path);
                }
                Audio audio = new Audio { SampleRate = file.SampleRate, Samples = file.Samples };
                foreach (KeyValuePair<string, string> field in file.Fields)
                {
                    audio.Fields[field.Key] = field.Value;
                }
                return audio;
            }
            return ReadWav(path);
        }

        /// <summary>Encodes audio to path in format (a dictation file keeps the decoded header fields).</summary>
        internal static void Encode(string path, DssFileFormat format, Audio audio)
        {
            if (format == DssFileFormat.WAV)
            {
                WriteWav(path, audio.SampleRate, audio.Samples);
                return;
            }
            if (!CanEncode(format))
            {
                throw new NotSupportedException(format.ToString());
            }
            DssFile file = DssFile.Create(audio.SampleRate, audio.Samples);
            foreach (KeyValuePair<string, string> field in audio.Fields)
            {
                file.Fields[field.Key] = field.Value;
            }
            file.Fields["FileFormat"] = format.ToString();
            file.Save(path);
        }

        private static bool IsWav(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] head = new byte[12];
                return fs.Read(head, 0, 12) == 12 && Encoding.ASCII.GetString(head, 0, 4) == "RIFF" && Encoding.ASCII.GetString(head, 8, 4) == "WAVE";
            }
        }

        /// <summary>Reads a 16-bit PCM WAV; several channels are mixed down to one.</summary>
        private static Audio ReadWav(string path)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                {
                    throw new InvalidDataException("Not a WAV file: " + path);
                }
                reader.ReadInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                {
                    throw new InvalidDataException("Not a WAV file: " + path);
                }
                int channels = 0, rate = 0, bits = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        short tag = reader.ReadInt16();
                        channels = reader.ReadInt16();
                        rate = reader.ReadInt32();
                        reader.ReadInt32();
                        reader.ReadInt16();
                        bits = reader.ReadInt16();
                        reader.ReadBytes(size - 16);
                        if (tag != 1 || bits != 16 || channels < 1)
                        {
                            throw new InvalidDataException("Not 16-bit PCM: " + path);
                        }
                    }
                    else if (id == "data" && channels > 0)
                    {
                        short[] samples = new short[size / 2 / channels];
                        for (int i = 0; i < samples.Length; i++)
                        {
                            int sum = 0;
                            for (int c = 0; c < channels; c++)
                            {
                                sum += reader.ReadInt16();
                            }
                            samples[i] = (short)(sum / channels);
                        }
                        return new Audio { SampleRate = rate, Samples = samples };
                    }
                    else
                    {
                        reader.ReadBytes(size + (size & 1));
                    }
                }
                throw new InvalidDataException("No WAV data: " + path);
            }
        }

        private static void WriteWav(string path, int sampleRate, short[] samples)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples.Length * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                writer.Write(sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples.Length * 2);
                foreach (short sample in samples)
                {
                    writer.Write(sample);
                }
            }
        }
    }
}
