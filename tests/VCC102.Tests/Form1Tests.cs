/*
 * Drives the viewer end to end on one UI thread. Each case sets the device list in an environment
 * variable, then starts Form1 directly or through Program.Main. Run pumps messages until the form
 * reports its camera started. A Windows Forms timer inside Run answers message boxes, runs the
 * case's check against the live form and closes it, so Application.Run returns. Checks reach
 * Form1's private fields, WndProc and TrackBar.OnScroll by reflection, and read values back
 * through the camera and extension unit objects the form holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ComInterop.OVCamUVC_Ext;
using DirectShowLib;
using VCC100;
using Xunit;

// What the viewer does, run through Form1 and Program as the program joins them, on the stand-ins of stubs/
public class Form1Tests
{
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
	/// <summary>
	/// WM_SYSCOMMAND and WM_EXITSIZEMOVE are the standard Win32 message numbers; MF_BYPOSITION
	/// makes CheckMenuItem take a position rather than a command id, and MF_CHECKED is the state it
	/// reports for a checked item.
	/// </summary>
	const int WM_SYSCOMMAND = 0x0112, WM_EXITSIZEMOVE = 0x0232, MF_BYPOSITION = 0x400, MF_CHECKED = 0x8;

	[DllImport("libuser32.so")]
	static extern int GetMenuItemCount(IntPtr menu);
	[DllImport("libuser32.so")]
	static extern int CheckMenuItem(IntPtr menu, int position, int check);

	// Runs start on this thread's message loop, as the program runs. Each message box shown meanwhile is
	// recorded and answered; once a Form1 has started its camera and been shown, check runs and the form closes.
	static List<string> Run(string devices, Action start, Action<Form1> check = null)
	{
		// The cases pass device names joined by semicolons, in the order discovery meets them.
		Environment.SetEnvironmentVariable("STANDIN_VIDEO_DEVICES", devices);
		List<string> messages = new List<string>();
		Exception failure = null;
		// One deadline for the whole run: if the form never reports initialized within 30 seconds,
		// the next tick still stops and fails the case instead of hanging.
		DateTime end = DateTime.Now.AddSeconds(30);
		// A Windows Forms timer raises Tick on the thread running the message loop, so the handler
		// can touch forms, and it also runs while a modal message box is up.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
		timer.Tick += (sender, e) =>
		{
			// Copied to an array because closing forms inside the loop changes
			// Application.OpenForms.
			foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
			{
				if (open.GetType().Name == "MessageBoxForm")
				{
					// The box's text is read through a private field on its own type, then the box
					// is closed, which returns control to the code that showed it.
					messages.Add(Field<string>(open, "msgbox_text"));
					open.Close();
				}
				else if (open is Form1 form && (Field<bool>(form, "initialized") || DateTime.Now > end))
				{
					// Stopped first so a later tick cannot run the check twice while the check
					// itself pumps messages.
					timer.Stop();
					try
					{
						Assert.True(DateTime.Now < end, "Form1 did not start its camera");
						check?.Invoke(form);
					}
					catch (Exception ex)
					{
						// Exceptions are held rather than thrown here, because a throw inside Tick
						// would surface inside Application.Run, not at the case's assertion.
						failure = ex;
					}
					// Closing the main form ends Application.Run, so start returns.
					form.Close();
				}
			}
		};
		timer.Start();
		try
		{
			start();
		}
		finally
		{
			timer.Dispose();
			// Closes whatever start left open, so the next case begins with no forms, even when
			// start threw.
			foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
			{
				open.Close();
			}
		}
		if (failure != null)
		{
			// Rethrown after the loop, keeping the assertion's message and the original as inner
			// exception.
			throw new Exception(failure.Message, failure);
		}
		return messages;
	}

	static List<string> Show(string devices, int camera, Action<Form1> check = null) => Run(devices, () => Application.Run(new Form1(camera)), check);

	/// <summary>
	/// Program.Main is non-public and parameterless; exceptions it throws come back wrapped in
	/// TargetInvocationException.
	/// </summary>
	static void Main() => typeof(Form1).Assembly.GetType("VCC100.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

	/// <summary>
	/// Finds only fields declared on the object's own runtime type, so each name must be a private
	/// field of Form1 itself (or of the message box type).
	/// </summary>
	static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, Private).GetValue(owner);

	/// <summary>
	/// Searches nested child controls too; Single throws when no control, or more than one, has the
	/// name.
	/// </summary>
	static T Find<T>(Form1 form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

	/// <summary>
	/// The form's videoProcAmp field holds the camera's capture filter, which also answers
	/// IAMStreamConfig in SetFrameRateSetsTheFrameTime.
	/// </summary>
	static CaptureFilter Camera(Form1 form) => (CaptureFilter)Field<IAMVideoProcAmp>(form, "videoProcAmp");

	static uint Register(Form1 form, uint address)
	{
		// Reads one byte, so the result is 0 to 255.
		Field<ExtensionUnitClass>(form, "CamCCD").ReadRegister(address, out uint value, 1);
		return value;
	}

	static void Scroll(TrackBar slider, int value)
	{
		// Setting Value raises ValueChanged but not Scroll, so OnScroll is called to raise Scroll
		// the way a user drag does.
		slider.Value = value;
		typeof(TrackBar).GetMethod("OnScroll", Private).Invoke(slider, new object[] { EventArgs.Empty });
	}

	static void Send(Form1 form, int msg, int wParam)
	{
		// WndProc is called directly, so the form handles the message synchronously, before Send
		// returns, without going through the message queue.
		object[] message = { Message.Create(form.Handle, msg, (IntPtr)wParam, IntPtr.Zero) };
		typeof(Form1).GetMethod("WndProc", Private).Invoke(form, message);
	}

	// Other copies of the program hold these of its mutexes while run runs
	static void WhileHeld(string[] mutexes, Action run)
	{
		// held tells the case the mutexes are owned; done tells the other thread to release them.
		ManualResetEvent held = new ManualResetEvent(false), done = new ManualResetEvent(false);
		Thread otherCopy = new Thread(() =>
		{
			// Named mutexes are system-wide, so the program under check sees them owned by another
			// thread; each must be released by the thread that took it, hence the second thread
			// waits on done instead of returning.
			Mutex[] taken = mutexes.Select(name => new Mutex(false, name)).ToArray();
			Array.ForEach(taken, mutex => mutex.WaitOne());
			held.Set();
			done.WaitOne();
			Array.ForEach(taken, mutex => mutex.ReleaseMutex());
		});
		otherCopy.Start();
		held.WaitOne();
		try
		{
			run();
		}
		finally
		{
			// Runs even when run throws, so the mutexes are released and the thread ends before
			// the next case.
			done.Set();
			otherCopy.Join();
		}
	}

	[Fact]
	public void StartOpensTheMainWindowForCameraOne()
	{
		Run("USB Video Device;OmniVision", Main, form =>
		{
			Assert.Equal("Contoso, Inc. VCC-102 Dual Camera", form.Text);
			Assert.Equal("USB Video Device", Camera(form).Name);
		});
	}

	[Fact]
	public void SecondCopyOpensCameraTwoAndAThirdIsTurnedAway()
	{
		string camera = null;
		// With only the first mutex held, the program should open the second matching device in
		// the list.
		WhileHeld(new[] { "VCC.100.firstinstance" }, () => Run("USB Video Device;OmniVision", Main, form => camera = Camera(form).Name));
		Assert.Equal("OmniVision", camera);

		List<string> messages = null;
		// With both held, no Form1 starts: Run returns once Main does, and the timer has answered
		// the one message box.
		WhileHeld(new[] { "VCC.100.firstinstance", "VCC.100.secondinstance" }, () => messages = Run("USB Video Device;OmniVision", Main));
		Assert.Equal(new[] { "Two VCC-100 applications are currently running" }, messages);
	}

	[Fact]
	public void SplashShowsWhileTheWindowLoadsAndClosesOnceItIsShown()
	{
		Form1 window = new Form1(1);
		bool splashWhileLoading = false;
		// Attached before Application.Run, so the splash's visibility is sampled while Load runs.
		window.Load += (sender, e) => splashWhileLoading = Field<Splash>(window, "splash").Visible;
		Run("USB Video Device", () => Application.Run(window), form => Assert.True(Field<Splash>(form, "splash").IsDisposed));
		Assert.True(splashWhileLoading);
	}

	[Fact]
	public void DiscoveryTakesTheNthVccDeviceAndSkipsOthers()
	{
		// Camera 2 is the second matching device: the fourth entry, with the two non-matching
		// names skipped.
		Show("Integrated Camera;OmniVision;Integrated Camera;USB Video Device", 2, form => Assert.Equal("USB Video Device", Camera(form).Name));
	}

	[Theory]
	[InlineData(1, "Integrated Camera", "Unable to locate any connected VCC-102 cameras. Please connect a VCC-102 convergence camera and restart the application.")]
	[InlineData(2, "OmniVision", "Unable to locate second VCC-102 camera. Please connect VCC-102 convergence camera and restart the application.")]
	public void MissingCameraIsReportedAndTheWindowCloses(int camera, string devices, string message)
	{
		Form1 window = new Form1(camera);
		Assert.Equal(new[] { message }, Run(devices, () => Application.Run(window)));
		// A closed form that was shown by Application.Run is disposed.
		Assert.True(window.IsDisposed);
	}

	[Fact]
	public void SensorIsSetUpThroughTheExtensionUnit()
	{
		Show("USB Video Device", 1, form =>
		{
			// Register addresses and the values the form's setup must leave in them.
			var expected = new Dictionary<uint, uint> { { 107, 90 }, { 0x3b, 164 }, { 98, 0x7f }, { 99, 0x80 }, { 100, 0x06 }, { 101, 0xa0 }, { 20, 0x2a }, { 52, 60 } };
			Assert.Equal(expected, expected.Keys.ToDictionary(address => address, address => Register(form, address)));
		});
	}

	[Fact]
	public void Yuy2800x600IsTakenWhenTheCameraHasIt()
	{
		Show("USB Video Device", 1, form => Assert.Equal("Video Resolution:800 x 600", Find<Label>(form, "VideoRes_Label").Text));
	}

	[Fact]
	public void LargestYuy2FormatIsTakenWithout800x600()
	{
		Show("USB Video Device", 1, form =>
		{
			Guid mjpg = Guid.NewGuid();
			// Only the three YUY2 entries qualify; the 1600 x 1200 one has another subtype, so
			// 1024 x 768 is the largest left.
			Formats formats = new Formats((MediaSubType.YUY2, new Size(640, 480)), (mjpg, new Size(1600, 1200)), (MediaSubType.YUY2, new Size(1024, 768)), (MediaSubType.YUY2, new Size(352, 288)));
			typeof(Form1).GetField("streamConfig", Private).SetValue(form, formats);
			form.SetDefaultFormat();
			Assert.Equal("Video Resolution:1024 x 768", Find<Label>(form, "VideoRes_Label").Text);
			// Formats sets sampleSize to width x height x 2, here 1,572,864, proving SetFormat got
			// the chosen entry's own media type.
			Assert.Equal(1024 * 768 * 2, formats.Chosen.sampleSize);
		});
	}

	[Fact]
	public void PreviewDrawsTheCameraPictureInThePane()
	{
		Show("USB Video Device", 1, form =>
		{
			PictureBox pane = Find<PictureBox>(form, "vccOutputPane");
			// Refresh paints synchronously, so CopyFromScreen reads the repainted pane; the pane
			// must be on screen and at least 631 x 241 pixels.
			pane.Refresh();
			using (Bitmap shot = new Bitmap(pane.Width, pane.Height))
			{
				using (Graphics graphics = Graphics.FromImage(shot))
				{
					graphics.CopyFromScreen(pane.PointToScreen(Point.Empty), Point.Empty, pane.Size);
				}
				// the picture's bars, mirrored by the mixer's output rectangle: black on the left, white on the right
				Assert.True(shot.GetPixel(10, 240).GetBrightness() < 0.1);
				Assert.True(shot.GetPixel(630, 240).GetBrightness() > 0.8);
			}
		});
	}

	[Fact]
	public void PictureDefaultsAreSentAndSlidersTakeTheCameraRanges()
	{
		Show("USB Video Device", 1, form =>
		{
			CaptureFilter camera = Camera(form);
			// Defaults the form must send at start, whatever the camera's own defaults are.
			Assert.Equal(120, camera.Values[VideoProcAmpProperty.Brightness]);
			Assert.Equal(90, camera.Values[VideoProcAmpProperty.Contrast]);
			var sliders = new Dictionary<string, VideoProcAmpProperty>
			{
				{ "brightnessSlider", VideoProcAmpProperty.Brightness }, { "contrastSlider", VideoProcAmpProperty.Contrast },
				{ "HueSlider", VideoProcAmpProperty.Hue }, { "SaturationSlider", VideoProcAmpProperty.Saturation },
				{ "GammaSlider", VideoProcAmpProperty.Gamma }, { "SharpnessSlider", VideoProcAmpProperty.Sharpness },
			};
			foreach (var slider in sliders)
			{
				TrackBar track = Find<TrackBar>(form, slider.Key);
				camera.GetRange(slider.Value, out int min, out int max, out int step, out int def, out VideoProcAmpFlags flags);
				// Each slider's ends are the camera's range and its position the camera's current
				// value.
				Assert.Equal((min, max, camera.Values[slider.Value]), (track.Minimum, track.Maximum, track.Value));
			}
		});
	}

	[Theory]
	[InlineData("brightnessSlider", VideoProcAmpProperty.Brightness, 200)]
	[InlineData("contrastSlider", VideoProcAmpProperty.Contrast, 150)]
	[InlineData("HueSlider", VideoProcAmpProperty.Hue, -2)]
	[InlineData("SaturationSlider", VideoProcAmpProperty.Saturation, 4)]
	[InlineData("GammaSlider", VideoProcAmpProperty.Gamma, 3)]
	[InlineData("SharpnessSlider", VideoProcAmpProperty.Sharpness, 7)]
	public void SliderSendsItsValueToTheCamera(string slider, VideoProcAmpProperty property, int value)
	{
		Show("USB Video Device", 1, form =>
		{
			Scroll(Find<TrackBar>(form, slider), value);
			Assert.Equal(value, Camera(form).Values[property]);
		});
	}

	[Fact]
	public void CameraOptionsItemShowsAndHidesTheOptionsPanel()
	{
		Show("USB Video Device", 1, form =>
		{
			Panel panel = Find<Panel>(form, "OptionsPanel");
			IntPtr menu = Field<IntPtr>(form, "m_hSysMenuHandle");
			int item = Field<int>(form, "m_nDispOptionMenuItem");
			Func<bool> itemChecked = () =>
			{
				// CheckMenuItem returns the item's previous state, or -1 when the position has no
				// item; this call clears the check and the next puts the old state back, so
				// reading does not change the menu.
				int state = CheckMenuItem(menu, item, MF_BYPOSITION);
				CheckMenuItem(menu, item, MF_BYPOSITION | state);
				return state == MF_CHECKED;
			};
			// The menu the form keeps must have exactly one item, the camera options entry.
			Assert.Equal(1, GetMenuItemCount(menu));
			Assert.Equal((false, false), (panel.Visible, itemChecked()));
			// The same command toggles the panel and the check mark together.
			Send(form, WM_SYSCOMMAND, Form1.IDM_CAMERA_OPTIONS);
			Assert.Equal((true, true), (panel.Visible, itemChecked()));
			Send(form, WM_SYSCOMMAND, Form1.IDM_CAMERA_OPTIONS);
			Assert.Equal((false, false), (panel.Visible, itemChecked()));
		});
	}

	[Fact]
	public void GainSliderWritesTheSensorGainRegisters()
	{
		Show("USB Video Device", 1, form =>
		{
			TrackBar gain = Find<TrackBar>(form, "GainSlider");
			Scroll(gain, 1);
			// Each gain step must rewrite both registers.
			Assert.Equal((0xe6u, 0x1au), (Register(form, 19), Register(form, 20)));
			Scroll(gain, 3);
			Assert.Equal((0xe7u, 0x3au), (Register(form, 19), Register(form, 20)));
		});
	}

	[Fact]
	public void ResizeEndScalesThePaneAndControlsAndHidesOptionsBelow640()
	{
		Show("USB Video Device", 1, form =>
		{
			PictureBox pane = Find<PictureBox>(form, "vccOutputPane");
			TrackBar brightness = Find<TrackBar>(form, "brightnessSlider");
			// Options are shown first, so the resize is what hides them.
			Send(form, WM_SYSCOMMAND, Form1.IDM_CAMERA_OPTIONS);
			Size pane0 = pane.Size, client0 = form.ClientSize;
			int brightnessY = brightness.Top;
			form.ClientSize = new Size(500, client0.Height);
			Send(form, WM_EXITSIZEMOVE, 0);
			// Example: with a client 800 wide, change is 0.625, so a 640-wide pane becomes 400
			// wide and a slider at top 100 moves to (int)(0.635 x 100) = 63.
			float change = 500f / client0.Width;
			Assert.Equal(new Size((int)(change * pane0.Width), (int)(change * pane0.Height)), pane.Size);
			Assert.Equal((int)((change + 0.01f) * brightnessY), brightness.Top);
			Assert.False(Find<Panel>(form, "OptionsPanel").Visible);
		});
	}

	[Fact]
	public void SetFrameRateSetsTheFrameTime()
	{
		Show("USB Video Device", 1, form =>
		{
			form.SetFrameRate(15);
			((IAMStreamConfig)Camera(form)).GetFormat(out AMMediaType format);
			VideoInfoHeader header = new VideoInfoHeader();
			Marshal.PtrToStructure(format.formatPtr, header);
			// Frame time is in 100 ns units: 10,000,000 / 15 = 666,666.67, kept as 666666.
			Assert.Equal(666666, header.AvgTimePerFrame);
		});
	}

	[Fact]
	public void CloseReleasesTheCaptureFilter()
	{
		IntPtr filter = IntPtr.Zero;
		// AddRef adds the case's own reference while the form is open.
		Show("USB Video Device", 1, form => Marshal.AddRef(filter = Field<IntPtr>(form, "ipCapFilter")));
		// Release returns the new count; 0 means the case held the last reference, so the form
		// released all of its own on close.
		Assert.Equal(0, Marshal.Release(filter));
	}

	// A camera with the given formats, for the format choice of SetDefaultFormat
	class Formats : IAMStreamConfig
	{
		/// <summary>
		/// The capabilities in index order, each a subtype and a frame size.
		/// </summary>
		readonly (Guid subType, Size size)[] formats;
		/// <summary>
		/// The media type last passed to SetFormat, null until then.
		/// </summary>
		public AMMediaType Chosen;

		public Formats(params (Guid subType, Size size)[] formats)
		{
			this.formats = formats;
		}

		public int GetNumberOfCapabilities(out int count, out int size)
		{
			count = formats.Length;
			// The caller allocates a buffer of this size for each GetStreamCaps call.
			size = Marshal.SizeOf(typeof(VideoStreamConfigCaps));
			return 0;
		}

		public int GetStreamCaps(int index, out AMMediaType mediaType, IntPtr caps)
		{
			Size size = formats[index].size;
			mediaType = new AMMediaType { formatType = FormatType.VideoInfo, subType = formats[index].subType, sampleSize = size.Width * size.Height * 2 };
			// The frame size goes out through MinOutputSize in the caller's buffer; false because
			// the buffer holds no earlier structure to free.
			Marshal.StructureToPtr(new VideoStreamConfigCaps { MinOutputSize = size }, caps, false);
			return 0;
		}

		public int SetFormat(AMMediaType mediaType)
		{
			Chosen = mediaType;
			return 0;
		}

		public int GetFormat(out AMMediaType mediaType) => throw new NotImplementedException();
	}
}
