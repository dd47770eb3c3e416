namespace SoaringDotNET.Recorders
{
	public enum RecorderConnectionType
	{
		Serial
	}

	/// <summary>
	/// A flight recorder and how it is reached.
	/// </summary>
	public abstract class RecorderBase
	{
		protected RecorderConnectionType connectionType;

		public RecorderBase()
		{
		}

		public abstract bool Open(string port, int speed);

		public virtual void Close()
		{
		}
	}
}
