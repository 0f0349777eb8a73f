// Stand-in for the other half of NativeMMS's UtilityHelper. There is no DirectShow here: the filters
// present are the stand-in renderers (VideoRenderer.cs) and no decoder. The devices are those of
// devices.xml (TVServiceThread.cs): a device's "ci" attribute tells of a CI module, its "address"
// (127.0.0.1 unless given) is where a network tuner answers. The .dat frequency lists are encoded
// data and are not decoded: LoadSatelliteDat throws, and the .xml lists are shipped instead.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NativeMMS
{
	public partial class UtilityHelper
	{
		static readonly string[] filters = { "Enhanced Video Renderer", "Video Mixing Renderer 9", "Video Mixing Renderer 7", "Overlay Mixer" };

		/// <summary>
		/// "Video Codec" and "Duration" (seconds) of an MPEG-TS file.
		/// </summary>
		static unsafe IDictionary GetMetadataForFile(char* filename)
		{
			TransportStream stream = new TransportStream(new string(filename));
			Hashtable metadata = new Hashtable();
			if (stream.VideoCodec() != null)
				metadata["Video Codec"] = stream.VideoCodec();
			metadata["Duration"] = stream.Duration();
			return metadata;
		}

		public static bool IsFilterPresent(string filterName)
		{
			return Array.IndexOf(filters, filterName) >= 0;
		}

		/// <summary>
		/// The filter's name when it is present, else null.
		/// </summary>
		public static string IsFilterPresent2(string filterName)
		{
			return IsFilterPresent(filterName) ? filterName : null;
		}

		public static string LoadSatelliteDat(string filename)
		{
			throw new NotSupportedException("The .dat lists are not decoded here; ship the .xml list instead of " + filename);
		}

		public static bool WinTVCIIsPresent()
		{
			return TVServiceThread.LoadDevices().Exists(d => d.CI);
		}

		public static string IpAddressFromDeviceIdentifier(uint serialNo)
		{
			TVServiceThread.Device device = TVServiceThread.LoadDevices().Find(d => d.Serial == serialNo);
			return device == null ? null : device.Address;
		}

		public static List<string> GetDecodersForMediaType(Guid majorType, Guid subType)
		{
			return new List<string>();
		}
	}
}
