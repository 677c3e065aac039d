// Stand-in for the Contoso VCC-102 camera's DirectShow capture filter: its picture adjustments
// (IAMVideoProcAmp), its video formats (IAMStreamConfig), and its picture, a plain test pattern at the
// current format's size that Brightness and Contrast make lighter or darker.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	public class CaptureFilter : IBaseFilter, IAMVideoProcAmp, IAMStreamConfig
	{
		// min, max, step and default of each adjustment
		static readonly Dictionary<VideoProcAmpProperty, int[]> ranges = new Dictionary<VideoProcAmpProperty, int[]>
		{
			{ VideoProcAmpProperty.Brightness, new[] { 0, 255, 1, 128 } },
			{ VideoProcAmpProperty.Contrast, new[] { 0, 200, 1, 100 } },
			{ VideoProcAmpProperty.Hue, new[] { -2, 2, 1, 0 } },
			{ VideoProcAmpProperty.Saturation, new[] { 0, 4, 1, 2 } },
			{ VideoProcAmpProperty.Gamma, new[] { 1, 3, 1, 1 } },
			{ VideoProcAmpProperty.Sharpness, new[] { 1, 7, 1, 3 } },
			{ VideoProcAmpProperty.ColorEnable, new[] { 0, 1, 1, 1 } },
			{ VideoProcAmpProperty.BacklightCompensation, new[] { 0, 1, 1, 0 } },
		};

		static readonly (Guid subType, Size size, int bytesPerPixel)[] formats =
		{
			(MediaSubType.YUY2, new Size(352, 288), 2), (MediaSubType.YUY2, new Size(640, 480), 2),
			(MediaSubType.YUY2, new Size(800, 600), 2), (MediaSubType.YUY2, new Size(1280, 1024), 2),
			(MediaSubType.FourCC("MJPG"), new Size(640, 480), 3), (MediaSubType.FourCC("MJPG"), new Size(1280, 1024), 3),
		};

		const long DefaultTimePerFrame = 10000000 / 30;

		public readonly string Name;
		public readonly Dictionary<VideoProcAmpProperty, int> Values;
		int current;
		long timePerFrame = DefaultTimePerFrame;

		public CaptureFilter(string name)
		{
			Name = name;
			Values = ranges.ToDictionary(range => range.Key, range => range.Value[3]);
		}

		public int GetRange(VideoProcAmpProperty property, out int min, out int max, out int step, out int def, out VideoProcAmpFlags flags)
		{
			// A property missing from this table throws KeyNotFoundException here, where a real
			// capture filter answers an unsupported property with a failing HRESULT.
			int[] range = ranges[property];
			min = range[0];
			max = range[1];
			step = range[2];
			def = range[3];
			flags = VideoProcAmpFlags.Manual;
			return HResult.S_OK;
		}

		public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags)
		{
			Values[property] = value;
			return HResult.S_OK;
		}

		public int GetNumberOfCapabilities(out int count, out int size)
		{
			count = formats.Length;
			size = Marshal.SizeOf(typeof(VideoStreamConfigCaps));
			return HResult.S_OK;
		}

		public int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr caps)
		{
			// An index at or past the count throws IndexOutOfRangeException here, while a real
			// filter answers it with an HRESULT.
			mediaType = MediaTypeOf(index, DefaultTimePerFrame);
			Marshal.StructureToPtr(new VideoStreamConfigCaps { MinOutputSize = formats[index].size }, caps, false);
			return HResult.S_OK;
		}

		public int SetFormat(AMMediaType mediaType)
		{
			int index = Array.FindIndex(formats, f => f.subType == mediaType.subType && SampleSize(f) == mediaType.sampleSize);
			if (index < 0)
			{
				return HResult.E_INVALIDARG;
			}
			VideoInfoHeader header = new VideoInfoHeader();
			Marshal.PtrToStructure(mediaType.formatPtr, header);
			current = index;
			timePerFrame = header.AvgTimePerFrame;
			return HResult.S_OK;
		}

		public int GetFormat(out AMMediaType mediaType)
		{
			mediaType = MediaTypeOf(current, timePerFrame);
			return HResult.S_OK;
		}

		static int SampleSize((Guid subType, Size size, int bytesPerPixel) format) => format.size.Width * format.size.Height * format.bytesPerPixel;

		static AMMediaType MediaTypeOf(int index, long timePerFrame)
		{
			VideoInfoHeader header = new VideoInfoHeader { AvgTimePerFrame = timePerFrame };
			AMMediaType mediaType = new AMMediaType
			{
				subType = formats[index].subType,
				formatType = FormatType.VideoInfo,
				sampleSize = SampleSize(formats[index]),
				formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(header)),
			};
			Marshal.StructureToPtr(header, mediaType.formatPtr, false);
			return mediaType;
		}

		// The camera's current picture: eight colour bars, each level scaled by Contrast (100: as it is)
		// around the middle grey and moved to Brightness
		internal Bitmap Picture()
		{
			Size size = formats[current].size;
			Color[] bars = { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue, Color.Black };
			Bitmap picture = new Bitmap(size.Width, size.Height);
			using (Graphics graphics = Graphics.FromImage(picture))
			{
				for (int i = 0; i < bars.Length; i++)
				{
					using (Brush brush = new SolidBrush(Color.FromArgb(Level(bars[i].R), Level(bars[i].G), Level(bars[i].B))))
					{
						graphics.FillRectangle(brush, i * size.Width / bars.Length, 0, size.Width / bars.Length + 1, size.Height);
					}
				}
			}
			return picture;
		}

		int Level(int level) => Math.Max(0, Math.Min(255, (level - 128) * Values[VideoProcAmpProperty.Contrast] / 100 + Values[VideoProcAmpProperty.Brightness]));
	}
}
