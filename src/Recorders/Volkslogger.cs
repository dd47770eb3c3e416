namespace SoaringDotNET.Recorders
{
	/// <summary>
	/// The Volkslogger recorder on a serial port.
	/// </summary>
	public class Volkslogger : SerialConnectionRecorder
	{
		/// <summary>
		/// Observation zone kinds as a declared task point stores them.
		/// </summary>
		public enum VLSectorTypes
		{
			LINE = 1
		}

		public Volkslogger()
		{
			this.preferedLineSpeed = 115200;
			this.supportedLineSpeeds = new object[] { 9600, 19200, 38400, 57600, 115200 };
		}
	}
}
