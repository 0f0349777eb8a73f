namespace MivoLin.Core
{
	/// <summary>
	/// Service types stored on channels made without a scan. Analogue channels keep the channel's
	/// default type 0; capture devices that deliver a transport stream use 4121.
	/// </summary>
	public enum ServiceType
	{
		ANALOG_TV = 0,
		MULTIMEDIA = 4121
	}
}
