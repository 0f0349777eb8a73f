namespace MivoLin.Core
{
	/// <summary>
	/// One input of a board ("DVB-T", "Analog Tuner", "Composite1"...), numbered by the device.
	/// </summary>
	public class BoardSource
	{
		protected readonly int boardID;
		private readonly int deviceSourceID;
		private readonly string sourceType;

		public BoardSource(int boardID, int deviceSourceID, string sourceType)
		{
			this.boardID = boardID;
			this.deviceSourceID = deviceSourceID;
			this.sourceType = sourceType;
		}

		public int DeviceSourceID { get { return deviceSourceID; } }
		public string SourceType { get { return sourceType; } }
	}
}
