/*
 * Two interfaces of accessors: one gives a board's friendly name as an IntPtr and, as ints, its
 * supported signal types and presence; the other gives a channel's preferred number and name.
 */
using System;

namespace MivoLin.Core
{
	public interface IBoard
	{
		IntPtr GetFriendlyName_C();
		int SupportsDVBT_C();
		int SupportsDVBC_C();
		int SupportsDVBS_C();
		int SupportsATSC_C();
		int SupportsATSCMH_C();
		int SupportsQAM_C();
		int SupportsAnalogTuner_C();
		int SupportsFMRadio_C();
		int SupportsAnalog_C();
		int SupportsDCR_C();
		int IsPresent_C();
	}

	public interface IChannel
	{
		int GetPreferredNumber_C();
		IntPtr GetPreferredNumber_Alloc_C();
		IntPtr GetPreferredName_Alloc_C();
		IntPtr GetPreferredNumberName_Alloc_C();
	}
}
