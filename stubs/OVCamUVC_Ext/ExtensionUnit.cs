// Stand-in for ComInterop.OVCamUVC_Ext, the camera maker's interop for the VCC-102's USB extension unit,
// which reaches the image sensor's registers through the capture filter. Here it holds the sensor's register
// file itself: byte-wide registers that read back what was last written, 0 before.
using System;

namespace ComInterop.OVCamUVC_Ext
{
	public class ExtensionUnitClass
	{
		readonly byte[] registers = new byte[256];
		IntPtr captureFilter;

		public void Initialize(IntPtr captureFilter)
		{
			this.captureFilter = captureFilter;
		}

		// length bytes from address, the first of them the lowest
		public void ReadRegister(uint address, out uint value, uint length)
		{
			CheckInitialized();
			value = 0;
			for (int i = 0; i < length; i++)
			{
				value |= (uint)registers[address + i] << (8 * i);
			}
		}

		public void WriteRegister(uint address, uint value, uint length)
		{
			CheckInitialized();
			for (int i = 0; i < length; i++)
			{
				registers[address + i] = (byte)(value >> (8 * i));
			}
		}

		// The registers are reached only through a capture filter
		void CheckInitialized()
		{
			if (captureFilter == IntPtr.Zero)
			{
				throw new InvalidOperationException("The extension unit has no capture filter.");
			}
		}
	}
}
