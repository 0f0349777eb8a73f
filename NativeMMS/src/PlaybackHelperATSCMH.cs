/*
 * Reads the read and write offsets of a shared ring buffer to find how many bytes are waiting to
 * be sent.
 */
using NetworkStreaming;
using MivoLin.Core;

namespace NativeMMS
{
	public class PlaybackHelperATSCMH
	{
		/// <summary>
		/// Example: with size 1000, read offset 900 and write offset 100, the result is 1000 - 900
		/// + 100 = 200. Equal offsets mean the buffer is empty.
		/// </summary>
		unsafe private uint GetStreamAvailableBytes()
		{
			uint dwBytesToRead = 0;

			// *Recheck wether there's enough data to transmit
			uint dwWp;
			uint dwRp;

			dwRp = m_pShared->dwRp;
			dwWp = m_pShared->dwWp;

			if (dwWp == dwRp)
			{
				dwBytesToRead = 0;
			}
			else if (dwWp > dwRp)
			{
				dwBytesToRead = dwWp - dwRp;
			}
			else if (dwWp < dwRp)
			{
				dwBytesToRead = m_pShared->dwSize - dwRp + dwWp;
			}

			return dwBytesToRead;
		}

		private volatile bool running;

		unsafe private void *m_hMap;
		unsafe private void *m_hSharedMutex;
		unsafe private SHARED_IP *m_pShared;
		unsafe private IPushRTPSrc *m_pPushRTPSrc;
	}
}
