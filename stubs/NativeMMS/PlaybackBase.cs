// Stand-in for the other half of NativeMMS's PlaybackBase, playback through a DirectShow graph,
// which does not exist here. The stand-in keeps the state a player has: playing, paused or
// stopped, a position that advances with the clock times the rate, volume, balance, mute and the
// audio stream, and reads what callers parse from the played MPEG-TS file (TransportStream in
// PlaybackVideoFile.cs): the service description of its PMT and its audio streams. The EPG
// helpers answer from the guide events that the air file sends on the tuned mux (EPGCallback
// holds its TSID, ONID and the service's SID; see TVServiceThread.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class PlaybackBase
	{
		internal TransportStream stream;
		protected double position;
		protected DateTime clockStarted = DateTime.Now;
		protected double playRate = 1;
		protected bool stopped;
		protected int balance;

		/// <summary>
		/// Seconds from the start of the stream, clamped to its duration when that is known.
		/// </summary>
		protected double CurrentPosition()
		{
			double now = position;
			if (!isPaused && !stopped)
				now += (DateTime.Now - clockStarted).TotalSeconds * playRate;
			double duration = stream == null ? 0 : stream.Duration();
			if (duration > 0 && now > duration)
				now = duration;
			return Math.Max(0, now);
		}

		public virtual Hashtable GetMetadata()
		{
			Hashtable metadata = new Hashtable();
			if (stream != null)
				metadata["Duration"] = stream.Duration().ToString("0.###", CultureInfo.InvariantCulture);
			return metadata;
		}

		public void SetVolume(int percent)
		{
			lastVolumePercentage = Math.Max(0, Math.Min(100, percent));
		}

		public int GetVolume()
		{
			return lastVolumePercentage;
		}

		public void SetBalance(int balance)
		{
			this.balance = balance;
		}

		public void SetMute(bool mute)
		{
			isMuted = mute;
		}

		public void Pause()
		{
			position = CurrentPosition();
			isPaused = true;
			if (videoRenderer != null)
				videoRenderer.Pause();
		}

		public void Play()
		{
			position = CurrentPosition();
			clockStarted = DateTime.Now;
			isPaused = false;
			stopped = false;
			if (videoRenderer != null)
				videoRenderer.Play();
		}

		public void Stop()
		{
			stopped = true;
			position = 0;
			StopStream();
		}

		/// <summary>
		/// What a kind of playback ends besides the clock.
		/// </summary>
		protected virtual void StopStream()
		{
		}

		public void HidePlayback()
		{
			if (videoRenderer != null)
				videoRenderer.HideVideo();
		}

		unsafe public void CaptureFrame(string filename)
		{
			if (videoRenderer != null)
			{
				fixed (char* file = filename)
					videoRenderer.CaptureFrame(file);
			}
		}

		/// <summary>
		/// The played service's PMT: each stream's PID and type, with its subtitling and teletext
		/// descriptors. Null before a stream with a PMT plays.
		/// </summary>
		public string GetServiceDescription()
		{
			return stream == null ? null : stream.Describe();
		}

		List<TransportStream.Stream> AudioStreams()
		{
			return stream == null ? new List<TransportStream.Stream>() : stream.Streams.FindAll(s => s.Kind == "audio");
		}

		public int GetAudioStream()
		{
			return AudioStreams().FindIndex(s => s.Pid == activeAudioPID);
		}

		public string[] GetAudioStreamDescriptions()
		{
			return AudioStreams().ConvertAll(s => s.Description()).ToArray();
		}

		public void SetAudioStream(int index)
		{
			List<TransportStream.Stream> audio = AudioStreams();
			if (index >= 0 && index < audio.Count)
				activeAudioPID = audio[index].Pid;
		}

		unsafe static XmlElement Mux(EPGCallback* cb)
		{
			return TVServiceThread.FindMux(cb->tsid, cb->onid);
		}

		/// <summary>
		/// The rating region table sent on the mux, or null.
		/// </summary>
		protected unsafe string GetRRTXml(EPGCallback* cb)
		{
			XmlElement mux = Mux(cb);
			XmlNode rrt = mux == null ? null : mux.SelectSingleNode("RRT");
			return rrt == null ? null : rrt.OuterXml;
		}

		/// <summary>
		/// The events of every service of the mux, as its EIT sends them.
		/// </summary>
		protected unsafe EPGEvent[] GetEPGEvents(EPGCallback* cb)
		{
			return TVServiceThread.Events(Mux(cb)).ToArray();
		}

		protected unsafe EPGEvent GetNow(EPGCallback* cb)
		{
			int sid = cb->sid;
			DateTime now = DateTime.UtcNow;
			return TVServiceThread.Events(Mux(cb)).Find(e => e.sid == sid && e.startTime <= now && now < e.endTime);
		}

		protected unsafe EPGEvent GetNext(EPGCallback* cb)
		{
			int sid = cb->sid;
			DateTime now = DateTime.UtcNow;
			return TVServiceThread.Events(Mux(cb)).Find(e => e.sid == sid && e.startTime > now);
		}
	}
}
