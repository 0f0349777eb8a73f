// Stand-in for NativeMMS's native types: DirectShow and TV-server interfaces and Win32 handles,
// only held through pointers, and the BDA tuning enums (values as the callers' literals imply).
// EPGCallback and IHCWStream carry what the stand-in needs: the service whose guide is read, and
// the lease a stream runs under.

public struct IGraphBuilder
{
}

public struct HWND__
{
}

public struct HBITMAP__
{
}

public struct EPGCallback
{
	public int tsid;
	public int onid;
	public int sid;
}

public struct IHCWStream
{
	public uint leaseKey;
}

namespace NativeMMS
{
	public enum FECMethod
	{
		BINARY_CODE_RATE_12 = 1,
		BINARY_CODE_RATE_23 = 2,
		BINARY_CODE_RATE_34 = 3,
		BINARY_CODE_RATE_45 = 5,
		BINARY_CODE_RATE_56 = 6,
		BINARY_CODE_RATE_511 = 7,
		BINARY_CODE_RATE_78 = 8,
		BINARY_CODE_RATE_14 = 9,
		BINARY_CODE_RATE_13 = 10,
		BINARY_CODE_RATE_25 = 11,
		BINARY_CODE_RATE_67 = 12,
		BINARY_CODE_RATE_89 = 13,
		BINARY_CODE_RATE_910 = 14
	}

	public enum PolarizationType
	{
		POLARIZATION_HORIZONTAL = 1,
		POLARIZATION_VERTICAL = 2,
		POLARIZATION_CIRCULAR_LEFT = 3,
		POLARIZATION_CIRCULAR_RIGHT = 4
	}

	public enum ModulationType
	{
		BDA_MOD_8PSK = 27,
		BDA_MOD_16APSK = 29,
		BDA_MOD_32APSK = 30,
		BDA_MOD_NBC_QPSK = 31,
		BDA_MOD_NBC_8PSK = 32
	}

	/// <summary>
	/// Service types of capture channels, as MivoLin.Core.ServiceType numbers them: a set-top box
	/// captured to a transport stream is multimedia, the analogue picture is analogue TV.
	/// </summary>
	public enum BroadcastServiceType
	{
		NBIP_SERVICE_TYPE_ANALOGTV = 0,
		NBIP_STB_SERVICE = 4121
	}
}
