using DirectShowLib;

namespace VCC100
{
	/// <summary>
	/// The camera's range for one picture property, as IAMVideoProcAmp.GetRange gives it.
	/// </summary>
	public class ProcAmpSettings
	{
		public int min;
		public int max;
		public int step;
		public int def;
		public VideoProcAmpFlags flags;
	}
}
