// Stand-in for the other half of NativeMMS's UtilityHelper (DirectShow filters, files, devices);
// temporary: signatures only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace NativeMMS
{
	public partial class UtilityHelper
	{
		static unsafe IDictionary GetMetadataForFile(char* filename)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public static bool IsFilterPresent(string filterName)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public static string IsFilterPresent2(string filterName)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public static string LoadSatelliteDat(string filename)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public static bool WinTVCIIsPresent()
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public static string IpAddressFromDeviceIdentifier(uint serialNo)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}

		public static List<string> GetDecodersForMediaType(Guid majorType, Guid subType)
		{
			throw new NotImplementedException("NativeMMS stand-in");
		}
	}
}
