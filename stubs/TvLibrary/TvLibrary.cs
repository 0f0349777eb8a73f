// Stand-in for the TV server libraries (TvLibrary, TvEngine, TvDatabase, TvControl, SetupTv) that the
// analog external-inputs page imports: the analog video standards, with DirectShow's flag values,
// and the other namespaces, which only have to exist.

namespace TvLibrary
{
	public enum AnalogVideoStandard
	{
		None = 0,
		NTSC_M = 0x1,
		NTSC_M_J = 0x2,
		NTSC_M_433 = 0x4,
		PAL_B = 0x10,
		PAL_M = 0x200,
		PAL_N = 0x400,
		PAL_60 = 0x800,
		SECAM_B = 0x1000,
		SECAM_D = 0x2000,
		SECAM_G = 0x4000,
		SECAM_H = 0x8000,
		SECAM_K = 0x10000,
		SECAM_K1 = 0x20000,
		SECAM_L = 0x40000,
		SECAM_L1 = 0x80000,
		SECAM_LC = 0x200000
	}
}

namespace TvLibrary.Log { internal static class NamespaceStandIn { } }
namespace TvLibrary.Interfaces { internal static class NamespaceStandIn { } }
namespace TvLibrary.Implementations { internal static class NamespaceStandIn { } }
namespace TvEngine { internal static class NamespaceStandIn { } }
namespace TvEngine.Events { internal static class NamespaceStandIn { } }
namespace TvDatabase { internal static class NamespaceStandIn { } }
namespace TvControl { internal static class NamespaceStandIn { } }
namespace SetupTv { internal static class NamespaceStandIn { } }
namespace SetupTv.Sections { internal static class NamespaceStandIn { } }
