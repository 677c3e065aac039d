// Stand-in for DirectShowLib, the .NET interop for Windows' DirectShow (no NuGet package of that name is
// served): the types and members that VCC102's Form1 calls, written from those calls. Behind them stand the
// plain stand-ins of Devices.cs (the video devices), Camera.cs (the VCC-102) and Graph.cs (graph and VMR-9).
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	/// <summary>
	/// IBaseFilter has no members here, unlike the library's, which declares methods such as Stop,
	/// Run, EnumPins and QueryFilterInfo.
	/// </summary>
	[Guid("56A86895-0AD4-11CE-B03A-0020AF0BA770")]
	public interface IBaseFilter { }

	public interface IGraphBuilder
	{
		int AddFilter(IBaseFilter filter, string name);
	}

	public interface IMediaControl
	{
		int Run();
		int Stop();
	}

	public interface ICaptureGraphBuilder2
	{
		int SetFiltergraph(IGraphBuilder graph);
		int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid iid, out object found);
		int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer);
	}

	public interface IVMRFilterConfig9
	{
		int SetRenderingMode(VMR9Mode mode);
		int SetNumberOfStreams(int count);
	}

	public interface IVMRWindowlessControl9
	{
		int SetVideoPosition(DsRect source, DsRect destination);
		int SetVideoClippingWindow(IntPtr window);
		int RepaintVideo(IntPtr window, IntPtr hdc);
	}

	public interface IVMRMixerControl9
	{
		int SetOutputRect(int stream, ref NormalizedRect rect);
	}

	[Guid("C6E13360-30AC-11D0-A18C-00A0C9118956")]
	public interface IAMVideoProcAmp
	{
		int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int def, out VideoProcAmpFlags flags);
		int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags);
	}

	[Guid("C6E13340-30AC-11D0-A18C-00A0C9118956")]
	public interface IAMStreamConfig
	{
		int GetNumberOfCapabilities(out int count, out int size);
		int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr caps);
		int SetFormat(AMMediaType mediaType);
		int GetFormat(out AMMediaType mediaType);
	}

	public interface ICreateDevEnum
	{
		int CreateClassEnumerator(Guid category, out IEnumMoniker monikers, CDef flags);
	}

	[Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
	public interface IPropertyBag
	{
		int Read(string propName, out object pVar, object errorLog);
	}

	public enum CDef { None = 0 }

	public enum VMR9Mode { Windowless = 2 }

	/// <summary>
	/// The library's enum also has WhiteBalance (7) and Gain (9).
	/// </summary>
	public enum VideoProcAmpProperty { Brightness, Contrast, Hue, Saturation, Sharpness, Gamma, ColorEnable, BacklightCompensation = 8 }

	/// <summary>
	/// The library's flags also have Auto (1).
	/// </summary>
	[Flags]
	public enum VideoProcAmpFlags { Manual = 2 }

	public static class PinCategory
	{
		public static readonly Guid Capture = new Guid("FB6C4281-0353-11D1-905F-0000C0CC16BA");
	}

	public static class MediaType
	{
		public static readonly Guid Video = MediaSubType.FourCC("vids");
	}

	public static class MediaSubType
	{
		public static readonly Guid YUY2 = FourCC("YUY2");

		// The media type of a four-character code: its characters, then DirectShow's fixed tail
		internal static Guid FourCC(string code) => new Guid(BitConverter.ToInt32(code.Select(c => (byte)c).ToArray(), 0), 0, 0x10, 0x80, 0, 0, 0xAA, 0, 0x38, 0x9B, 0x71);
	}

	public static class FormatType
	{
		public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
	}

	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
	}

	/// <summary>
	/// The library's AMMediaType also carries fields such as majorType and formatSize.
	/// </summary>
	public class AMMediaType
	{
		public Guid subType;
		public Guid formatType;
		public int sampleSize;
		public IntPtr formatPtr;
	}

	/// <summary>
	/// The library's VideoInfoHeader holds SrcRect, TargetRect, BitRate and BitErrorRate ahead of
	/// AvgTimePerFrame and BmiHeader after it, so its layout differs from this one-field class.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		public long AvgTimePerFrame;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class VideoStreamConfigCaps
	{
		public Size MinOutputSize;
	}

	public class DsRect
	{
		public int left, top, right, bottom;

		public DsRect(Rectangle rect)
		{
			left = rect.Left;
			top = rect.Top;
			right = rect.Right;
			bottom = rect.Bottom;
		}
	}

	public struct NormalizedRect
	{
		public float left, top, right, bottom;

		public NormalizedRect(float left, float top, float right, float bottom)
		{
			this.left = left;
			this.top = top;
			this.right = right;
			this.bottom = bottom;
		}
	}

	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
			{
				Marshal.ThrowExceptionForHR(hr);
			}
		}
	}

	static class HResult
	{
		public const int S_OK = 0, S_FALSE = 1, E_NOTIMPL = unchecked((int)0x80004001), E_NOINTERFACE = unchecked((int)0x80004002), E_INVALIDARG = unchecked((int)0x80070057);

		// QueryInterface: the object itself when it has the interface of that id
		public static int Query(object obj, Guid iid, out object found)
		{
			found = obj.GetType().GetInterfaces().Any(i => i.GUID == iid) ? obj : null;
			return found == null ? E_NOINTERFACE : S_OK;
		}
	}
}
