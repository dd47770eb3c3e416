namespace SoaringDotNET.Data
{
	/// <summary>
	/// A WGS 84 area (WgsArea); no caller goes through the interface yet.
	/// </summary>
	public interface IWgsArea
	{
	}
}
