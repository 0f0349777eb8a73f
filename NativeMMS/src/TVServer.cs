/*
 * Entry point that creates file playback objects, stops the TV service thread and starts slip
 * streams. It holds a stream pointer and device and lease fields, which the constructor clears to
 * null and zero.
 */
using System;
using System.Resources;

using TVDatabaseEntities;
using MivoLin;
using MivoLin.Core;
using TVLibrary.Interfaces;
using TVControl.Interfaces.Services;
using TVService;

namespace NativeMMS
{
	public partial class TVServer
	{
		string renewFailureMessage;
		unsafe IHCWStream* m_iStream;
		uint currentDeviceModel;
		uint currentDeviceSerial;
		uint leaseKey;

		unsafe public TVServer()
		{
			m_iStream = null;
			currentDeviceSerial = 0;
			currentDeviceModel = 0;
			leaseKey = 0;
		}

		/// <summary>
		/// Each call builds a new PlaybackVideoFile, starts it on the given window and returns it
		/// to the caller.
		/// </summary>
		public PlaybackVideoFile PlayFile( IntPtr hwndIntPtr, String filename)
		{
			PlaybackVideoFile playbackObject = new PlaybackVideoFile();
			playbackObject.PlayFile(hwndIntPtr, filename);
			return playbackObject;
		}

		unsafe public void ShutdownMivoLin()
		{
			m_TVServiceThread.Stop2();
		}

		/// <summary>
		/// Both overloads pass null for the arguments they omit from the three-argument form.
		/// </summary>
		public string StartSlipStream(int channelID, string profileName)
		{
			return StartSlipStream(channelID, profileName, null);
		}
		public string StartSlipStream(int channelID)
		{
			return StartSlipStream(channelID, null, null);
		}
	}

}
