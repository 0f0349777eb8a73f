// Stand-in for the other half of NativeMMS's TVServer, the bridge to the TV server that drives the
// tuners; temporary: signatures only.
using System;

using MivoLin.Core;

namespace NativeMMS
{
	public partial class TVServer
	{
		private TVServiceThread m_TVServiceThread;

		public void InitMivoLin()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public bool CheckAvailableBoards()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string GetBoardStatus(Board board)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string GetServerStatus()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void CancelRecording(uint model, uint serial, uint source)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void CancelRecording(ScheduledRecording scheduledRecording)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void ProcessRecurring(RecurringRecording recurringRecording)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void ReloadSchedule()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string RenewLease()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void StartRecordingStreamToFile(int channelNumber, string filename, string profile)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void StopRecordingStream()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string StartSlipStream(int channelID, string profileName, string p3)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void StartScanningTransponder(Board board, int serviceID)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public void StopScanningTransponder()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public string GetServiceDescription()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public int GetSignalQuality()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}
	}
}
