// Stand-in for the audio engine (its COM play/record controls and speaker enumeration) that the
// player drives. It plays a dictation's samples against a clock (nothing is heard), records
// silence at the file's sample rate, erases a selection, undoes and redoes, and saves the samples
// into the stand-in dictation file (DSS.DssFormat.DssFile). Its speaker list is a setting, and
// this product's own devices are told by a mark in their names.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DSS.DssFormat;

namespace DSS.PlayerLib
{
	/// <summary>
	/// Format of the audio of a control.
	/// </summary>
	public struct AUDIOFORMAT
	{
		public int SamplesPerSec;
	}

	/// <summary>
	/// Playback control over one recording. Positions and durations are milliseconds.
	/// </summary>
	public interface IPlayControl
	{
		void Play();
		void Stop();
		void FastForward();
		void Rewind();
		void GetPosition(out uint position);
		void SetPosition(uint position);
		void GetDuration(out uint duration);
		void GetAudioFormat(out AUDIOFORMAT format);
		void SetSpeakerDevice(string name);
		void SetVolume(int volume);
		void SetMute(bool mute);
		void SetSpeedControlValue(int value);
		void SetToneControlValue(int value, int max);
		void SetNoiseCancelValue(int value);
		void SetChannelSeparatorValue(int value);
	}

	/// <summary>
	/// Recording and editing control over one recording.
	/// </summary>
	public interface IRecControl
	{
		void Rec();
		void SetSelection(uint start, uint end);
		int PartialErase();
		int Undo();
		int Redo();
		void Save(string path);
		void SetMicrophoneDevice(string name);
		void SetMicrophoneLevel(int level);
	}

	/// <summary>
	/// List of speaker devices.
	/// </summary>
	public interface IEnumSpeakerDevice
	{
		int GetCount();
		void GetDeviceName(int index, out string name);
	}

	/// <summary>
	/// Helpers about audio devices.
	/// </summary>
	public static class AudioUtilities
	{
		/// <summary>
		/// The mark that this product's own audio devices carry in their names.
		/// </summary>
		private const string COMPANY_DEVICE_MARK = "DSS";

		/// <summary>
		/// True when the named device is one of this product's own devices.
		/// </summary>
		public static bool IsCompanyDevice(string name)
		{
			return name != null && name.IndexOf(COMPANY_DEVICE_MARK, System.StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}

	/// <summary>
	/// Entry points of the audio engine.
	/// </summary>
	public static class AudioProcWrapper
	{
		/// <summary>
		/// The speaker devices this machine has (a setting the caller gives; none by default).
		/// </summary>
		public static string[] SpeakerDevices = new string[0];

		public static IEnumSpeakerDevice GetEnumSpeakerDevice()
		{
			return new SpeakerDeviceList((string[])SpeakerDevices.Clone());
		}

		/// <summary>
		/// Opens the recording in a dictation file.
		/// </summary>
		public static IPlayControl OpenControl(string path)
		{
			DssFile file = DssFile.Load(path);
			return new AudioControl(file.SampleRate, file.Samples);
		}

		/// <summary>
		/// Starts an empty recording in the given format.
		/// </summary>
		public static IRecControl NewControl(AUDIOFORMAT format)
		{
			return new AudioControl(format.SamplesPerSec, new short[0]);
		}

		private sealed class SpeakerDeviceList : IEnumSpeakerDevice
		{
			private readonly string[] names;

			public SpeakerDeviceList(string[] names)
			{
				this.names = names;
			}

			public int GetCount()
			{
				return names.Length;
			}

			public void GetDeviceName(int index, out string name)
			{
				name = names[index];
			}
		}
	}

	/// <summary>
	/// One recording: its samples, a clock for the position, and the undo/redo snapshots of its
	/// edits.
	/// </summary>
	internal sealed class AudioControl : IPlayControl, IRecControl
	{
		/// <summary>
		/// Fast forward and rewind run this many times faster than playback.
		/// </summary>
		private const int SEEK_SPEED = 10;

		private readonly int sampleRate;
		private List<short> samples;
		private readonly Stack<List<short>> undoStack = new Stack<List<short>>();
		private readonly Stack<List<short>> redoStack = new Stack<List<short>>();
		private readonly Stopwatch clock = new Stopwatch();
		// Milliseconds of the dictation per millisecond of the clock: 0 stopped, 1 playing or
		// recording, +-SEEK_SPEED fast forward or rewind.
		private int speed;
		private bool recording;
		private int startPosition;
		private uint selectionStart = uint.MaxValue;
		private uint selectionEnd = uint.MaxValue;

		internal AudioControl(int sampleRate, short[] samples)
		{
			this.sampleRate = sampleRate;
			this.samples = new List<short>(samples);
		}

		private int StoredDuration
		{
			get { return (int)(samples.Count * 1000L / sampleRate); }
		}

		private int RecordedLength
		{
			get { return recording ? (int)clock.ElapsedMilliseconds : 0; }
		}

		public void Play()
		{
			Run(1);
		}

		public void FastForward()
		{
			Run(SEEK_SPEED);
		}

		public void Rewind()
		{
			Run(-SEEK_SPEED);
		}

		public void Rec()
		{
			Stop();
			recording = true;
			speed = 1;
			clock.Restart();
		}

		/// <summary>
		/// Stops the clock; a recording puts its silence into the samples at the place it started.
		/// </summary>
		public void Stop()
		{
			int position = CurrentPosition();
			if(recording)
			{
				int count = (int)(RecordedLength * (long)sampleRate / 1000);
				Keep();
				samples.InsertRange(SampleIndex(startPosition), new short[count]);
				recording = false;
			}
			clock.Reset();
			speed = 0;
			startPosition = position;
		}

		public void GetPosition(out uint position)
		{
			position = (uint)CurrentPosition();
		}

		public void SetPosition(uint position)
		{
			if(recording)
			{
				return;
			}
			startPosition = (int)System.Math.Min(position, (uint)StoredDuration);
			if(clock.IsRunning)
			{
				clock.Restart();
			}
		}

		public void GetDuration(out uint duration)
		{
			duration = (uint)(StoredDuration + RecordedLength);
		}

		public void GetAudioFormat(out AUDIOFORMAT format)
		{
			format = new AUDIOFORMAT();
			format.SamplesPerSec = sampleRate;
		}

		public void SetSelection(uint start, uint end)
		{
			selectionStart = start;
			selectionEnd = end;
		}

		/// <summary>
		/// Erases the selected span; -1 when there is no selection.
		/// </summary>
		public int PartialErase()
		{
			if(selectionStart == uint.MaxValue || selectionEnd == uint.MaxValue || selectionStart > selectionEnd)
			{
				return -1;
			}
			int start = SampleIndex((int)selectionStart);
			int end = SampleIndex((int)selectionEnd);
			Keep();
			samples.RemoveRange(start, end - start);
			startPosition = System.Math.Min(startPosition, StoredDuration);
			return 0;
		}

		/// <summary>
		/// Takes back the last edit; -1 when there is none.
		/// </summary>
		public int Undo()
		{
			if(undoStack.Count == 0)
			{
				return -1;
			}
			redoStack.Push(samples);
			samples = undoStack.Pop();
			startPosition = System.Math.Min(startPosition, StoredDuration);
			return 0;
		}

		/// <summary>
		/// Does again the last edit taken back; -1 when there is none.
		/// </summary>
		public int Redo()
		{
			if(redoStack.Count == 0)
			{
				return -1;
			}
			undoStack.Push(samples);
			samples = redoStack.Pop();
			startPosition = System.Math.Min(startPosition, StoredDuration);
			return 0;
		}

		/// <summary>
		/// Writes the samples into the dictation file at the path, keeping its header.
		/// </summary>
		public void Save(string path)
		{
			DssFile file = File.Exists(path) ? DssFile.Load(path) : DssFile.Create(sampleRate, new short[0]);
			file.Samples = samples.ToArray();
			file.Save(path);
		}

		// Output settings: there is no sound output here, so they change nothing.
		public void SetSpeakerDevice(string name) { }
		public void SetVolume(int volume) { }
		public void SetMute(bool mute) { }
		public void SetSpeedControlValue(int value) { }
		public void SetToneControlValue(int value, int max) { }
		public void SetNoiseCancelValue(int value) { }
		public void SetChannelSeparatorValue(int value) { }
		public void SetMicrophoneDevice(string name) { }
		public void SetMicrophoneLevel(int level) { }

		private void Run(int newSpeed)
		{
			if(recording)
			{
				Stop();
			}
			startPosition = CurrentPosition();
			speed = newSpeed;
			clock.Restart();
		}

		/// <summary>
		/// Position by the clock, held within the recording.
		/// </summary>
		private int CurrentPosition()
		{
			long position = startPosition + speed * clock.ElapsedMilliseconds;
			int duration = StoredDuration + RecordedLength;
			return (int)System.Math.Max(0, System.Math.Min(position, duration));
		}

		private int SampleIndex(int position)
		{
			return (int)System.Math.Min(samples.Count, (long)position * sampleRate / 1000);
		}

		private void Keep()
		{
			undoStack.Push(new List<short>(samples));
			redoStack.Clear();
		}
	}
}
