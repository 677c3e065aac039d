// Stand-in for DirectShow's filter graph and capture graph builder, and for the VMR-9 video renderer in
// windowless mode: while the graph runs, the renderer shows the connected camera's current picture in its
// clipping window at the video position, laid out by the mixer's output rectangle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DirectShowLib
{
	public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
	{
		FilterGraph graph;

		public int SetFiltergraph(IGraphBuilder graph)
		{
			this.graph = (FilterGraph)graph;
			return HResult.S_OK;
		}

		public int FindInterface(Guid category, Guid type, IBaseFilter filter, Guid iid, out object found)
		{
			return HResult.Query(filter, iid, out found);
		}

		public int RenderStream(Guid category, Guid type, object source, IBaseFilter compressor, IBaseFilter renderer)
		{
			return graph.Connect((CaptureFilter)source, (VideoMixingRenderer9)renderer);
		}
	}

	public class FilterGraph : IGraphBuilder, IMediaControl
	{
		readonly List<IBaseFilter> filters = new List<IBaseFilter>();

		public int AddFilter(IBaseFilter filter, string name)
		{
			filters.Add(filter);
			return HResult.S_OK;
		}

		// Connects the camera's output to the renderer, both of them in this graph
		internal int Connect(CaptureFilter source, VideoMixingRenderer9 renderer)
		{
			if (!filters.Contains(source) || !filters.Contains(renderer))
			{
				return HResult.E_INVALIDARG;
			}
			renderer.Source = source;
			return HResult.S_OK;
		}

		public int Run() => SetRunning(true);

		public int Stop() => SetRunning(false);

		int SetRunning(bool running)
		{
			foreach (VideoMixingRenderer9 renderer in filters.OfType<VideoMixingRenderer9>())
			{
				renderer.SetRunning(running);
			}
			return HResult.S_OK;
		}
	}

	public class VideoMixingRenderer9 : IBaseFilter, IVMRFilterConfig9, IVMRWindowlessControl9, IVMRMixerControl9
	{
		internal CaptureFilter Source;
		IntPtr window;
		Rectangle position;
		NormalizedRect output = new NormalizedRect(0, 0, 1, 1);
		readonly Timer frames = new Timer { Interval = 100 };

		public VideoMixingRenderer9()
		{
			frames.Tick += (sender, e) => Control.FromHandle(window)?.Invalidate();
		}

		// Windowless, with one stream, is the one way this stand-in renders
		public int SetRenderingMode(VMR9Mode mode) => mode == VMR9Mode.Windowless ? HResult.S_OK : HResult.E_NOTIMPL;

		public int SetNumberOfStreams(int count) => count == 1 ? HResult.S_OK : HResult.E_NOTIMPL;

		public int SetVideoPosition(DsRect source, DsRect destination)
		{
			position = Rectangle.FromLTRB(destination.left, destination.top, destination.right, destination.bottom);
			return HResult.S_OK;
		}

		public int SetVideoClippingWindow(IntPtr window)
		{
			this.window = window;
			return HResult.S_OK;
		}

		public int SetOutputRect(int stream, ref NormalizedRect rect)
		{
			output = rect;
			return HResult.S_OK;
		}

		internal void SetRunning(bool running)
		{
			frames.Enabled = running;
			Control.FromHandle(window)?.Invalidate();
		}

		public int RepaintVideo(IntPtr window, IntPtr hdc)
		{
			if (!frames.Enabled || Source == null)
			{
				return HResult.S_FALSE;
			}
			float x = position.X, y = position.Y, width = position.Width, height = position.Height;
			using (Graphics graphics = Graphics.FromHdc(hdc))
			using (Bitmap picture = Source.Picture())
			{
				graphics.DrawImage(picture, new[]
				{
					new PointF(x + output.left * width, y + output.top * height),
					new PointF(x + output.right * width, y + output.top * height),
					new PointF(x + output.left * width, y + output.bottom * height),
				});
			}
			return HResult.S_OK;
		}
	}
}
