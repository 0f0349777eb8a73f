/*
 * Tells whether a transport stream file's metadata names H.264 as its video codec.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using TVLibrary;
using MivoLin.Core;

namespace NativeMMS
{
	public partial class UtilityHelper
	{
		[return: MarshalAs (UnmanagedType.U1)]
		unsafe public static bool TransportStreamFileIsH264(char *filename)
		{
			Hashtable thisTable = new Hashtable(GetMetadataForFile(filename));

			// The match is exact and case-sensitive, and a non-string value also gives false.
			if (thisTable.Contains("Video Codec") && "H.264".Equals(thisTable["Video Codec"]))
				return true;

			return false;
		}
	}
}
