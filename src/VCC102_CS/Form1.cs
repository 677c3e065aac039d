using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DirectShowLib;
using System.Threading;

using System.Runtime.InteropServices.ComTypes;

namespace VCC100
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox vccOutputPane;
        private Label label1;
        private TrackBar brightnessSlider;
        private TrackBar contrastSlider;
        private Label label2;
        private TrackBar HueSlider;
        private Label label4;
        private TrackBar SaturationSlider;
        private Label label5;
        private TrackBar GammaSlider;
        private Label label6;
        private TrackBar SharpnessSlider;
        private Label label7;
        private Label VideoRes_Label;
        private TrackBar GainSlider;
        private Label GainLabel;
        private Panel OptionsPanel;
        private Label OptionsPanelLabel;
        
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		private int fetchCount = 5;
		private int defaultBrightness = 120;
		private int defaultContrast = 90;
		private const int cResMJPG_352x288 = 352*288*3; 
		private const int cResMJPG_640x480 = 640*480*3; 
        private const int cResMJPG_800x600 = 800*600*3;
        private const int cResMJPG_1024x768 = 1024*768*3;
        private const int cResMJPG_1280x1024 = 1280 * 1024 * 3;
		private const int cResYUY2_352x288 = 352*288*2;
		private const int cResYUY2_640x480 = 640*480*2; 
        private const int cResYUY2_800x600 = 800*600*2;
        private const int cResYUY2_1024x768 = 1024*768*2;
        private const int cResYUY2_1280x1024 = 1280 * 1024 * 2;
#if XVGA
		private const int cCamResolution = cResYUY2_800x600;
#else
		private const int cCamResolution = cResYUY2_800x600;
#endif
		private const uint cDarkCurrentRef = 60;
        private const uint cNightVisionOn = 164;    //add in 4 to turn on night vision during initialization
        private const uint cNightVisionOff = 4;
        private int nGain = 2;
        private int AppInstance;
        private int CamHres;
        private int CamWres;

		private Size csCurrent;
		
		// Store the initial brightness settings.  Some cameras require these settings at the time the filter will be
		// connected into the graph.
		private ProcAmpSettings	brightness = new ProcAmpSettings();
		private ProcAmpSettings contrast = new ProcAmpSettings();
		private ProcAmpSettings hue = new ProcAmpSettings();
		private ProcAmpSettings saturation = new ProcAmpSettings();
		private ProcAmpSettings gamma = new ProcAmpSettings();
		private ProcAmpSettings sharpness = new ProcAmpSettings();
		private ProcAmpSettings backlight = new ProcAmpSettings();

        private ComInterop.OVCamUVC_Ext.ExtensionUnitClass       CamCCD = new ComInterop.OVCamUVC_Ext.ExtensionUnitClass();    

		// Form Globals
		private Splash splash; //splash screen instance
        private IntPtr ipCapFilter = IntPtr.Zero;

		private bool initialized = false;
		
		private ICaptureGraphBuilder2	graphBuilder = null;
		private IGraphBuilder		graph = null;
		private IBaseFilter			vmr = null;
		private IVMRFilterConfig9	vmrFilterConfig = null;
		private IVMRWindowlessControl9 vmrWindowless = null;
		private IVMRMixerControl9	vmrMixer = null;
		private IMediaControl		mediaControl = null;
		private IAMVideoProcAmp		videoProcAmp = null;
        private IAMStreamConfig     streamConfig = null;

        // Golbal Variable
        private IntPtr m_hSysMenuHandle;
        private int m_nDispOptionMenuItem;
        private bool m_fCameraOptions;

        // Constant Declare
        private const int MF_BYCOMMAND = 0x00000000;
        private const int MF_BYPOSITION = 0x00000400;
        private const int MF_SEPARATOR = 0x00000800;
        private const int MF_UNCHECKED = 0x00000000;
        private const int MF_CHECKED = 0x00000008;
        private const int WM_SYSCOMMAND = 0x0112;
        public const int MF_STRING = 0x00000000;
        public const int IDM_CAMERA_OPTIONS = 0x03E8;

        // Function Declare

        [DllImport("user32.DLL")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.DLL")]
        private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);
        [DllImport("user32.DLL")]
        private static extern bool CheckMenuItem(IntPtr hMenu, int uIDCheckItem, int uCheck);
        [DllImport("user32.DLL")]
        private static extern int GetMenuItemCount(IntPtr hMenu);

		public Form1(int arg)
		{
            AppInstance = arg;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            m_fCameraOptions = false;

            //
            // Store the client size of the form for scaling purposes
            //
            csCurrent = this.ClientSize;
        }

        public void CaptureVideo()
        {
            int hr = 0;
            IBaseFilter camCap = null;

            try
            {
                GetInterfaces();

                // Attempt to find the VCC device
                camCap = FindVCCDevice();

                // Add the capture filter to the configured graph
                hr = graph.AddFilter(camCap, "Capture");
                DsError.ThrowExceptionForHR(hr);

                //the USB unique extension unit (XU) will be used to access the sensor and demosaic processor
                //register map is avaiable for access to work with the sensor portion of the unit

                //the following registers were initialized on the MCU PCB, but can be readback from the
                //extension unit DLL to obtain the current sensor exposure and gain values

                //however, these were not setup in the MCU initialization code

                //register read locations
                const uint RA_SC_CIF_CONTROL1 = 0x0a;
                const uint RA_SC_CHIP_ID_H = 0x0b;
                const uint RA_ARRAY_CONTROL10 = 0x2d;
                const uint RA_ARRAY_CONTROL11 = 0x2e;
                const uint RA_DOUT_CONTROL1 = 0x3b;
                //register write locations
                const uint RA_VCC_GAIN = 107;
                const uint RA_DSP_D3P1 = 98;
                const uint RA_DSP_D3P2 = 99;
                const uint RA_DSP_D3P3 = 100;
                const uint RA_DSP_D3P4 = 101;
                const uint RA_DSP_D3P5 = 102;


                uint hexres;

                //get our instance of the extension unit class pointer
                ipCapFilter = Marshal.GetIUnknownForObject(camCap);
                CamCCD.Initialize(ipCapFilter);         //initialize the extension unit

                //read some registers for diagnositic purposes
                CamCCD.ReadRegister(RA_SC_CIF_CONTROL1, out hexres, 1);
                CamCCD.ReadRegister(RA_SC_CHIP_ID_H, out hexres, 1);
                CamCCD.ReadRegister(RA_ARRAY_CONTROL10, out hexres, 1);
                CamCCD.ReadRegister(RA_ARRAY_CONTROL11, out hexres, 1);
                CamCCD.ReadRegister(RA_DOUT_CONTROL1, out hexres, 1);

                //write registers to the desired values
                CamCCD.WriteRegister(RA_VCC_GAIN, 90, 1);
                CamCCD.WriteRegister(RA_ARRAY_CONTROL10, 0, 1);
                CamCCD.WriteRegister(RA_ARRAY_CONTROL11, 0, 1);
                CamCCD.WriteRegister(RA_DOUT_CONTROL1, cNightVisionOn, 1);
                CamCCD.WriteRegister(RA_DSP_D3P1, 0x7f, 1);
                CamCCD.WriteRegister(RA_DSP_D3P2, 0x80, 1);
                CamCCD.WriteRegister(RA_DSP_D3P3, 0x06, 1);
                CamCCD.WriteRegister(RA_DSP_D3P4, 0xa0, 1);
                CamCCD.WriteRegister(RA_DSP_D3P5, 0x00, 1);

                //write the CDS Gain
                hexres = (uint)nGain;
                hexres <<= 4;
                hexres |= 0x0a;
                CamCCD.WriteRegister(20, hexres, 1);

                object comObj = null;
                hr = graphBuilder.FindInterface(
                    PinCategory.Capture, MediaType.Video,
                    camCap, typeof(IAMVideoProcAmp).GUID, out comObj);
                DsError.ThrowExceptionForHR(hr);

                videoProcAmp = (IAMVideoProcAmp)comObj;

                object aStreamConfig;
                hr = graphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, camCap, typeof(IAMStreamConfig).GUID, out aStreamConfig);
                DsError.ThrowExceptionForHR(hr);
          
                streamConfig = (IAMStreamConfig) aStreamConfig;
                SetDefaultFormat();

                // Render the preview pin on the video capture filter
                // Use this instead of graphBuilder.RenderFile
                hr = graphBuilder.RenderStream(PinCategory.Capture, MediaType.Video, camCap, null, vmr);
                DsError.ThrowExceptionForHR(hr);

                // Start previewing video data
                hr = mediaControl.Run();
                DsError.ThrowExceptionForHR(hr);

                SetDefaultSettings();

                //write the gain, it is believed that this register does not work in night vision mode
                CamCCD.WriteRegister(52, cDarkCurrentRef, 1);

                initialized = true;
            }
            catch (ApplicationException ex)
            {
                MessageBox.Show(ex.Message, "VCC-102");
                base.Close();
            }
            catch
            {
                MessageBox.Show("An internal error has occured. Please make sure the application was correctly installed.", "VCC-102");
                base.Close();
            }
        }
		
		public void GetInterfaces()
		{
			int hr = 0;

			this.graphBuilder = (ICaptureGraphBuilder2) new CaptureGraphBuilder2();
			this.graph = (IGraphBuilder) new FilterGraph();

			hr = this.graphBuilder.SetFiltergraph(this.graph);
			DsError.ThrowExceptionForHR(hr);

			// Create the VMR Filter
			this.vmr = (IBaseFilter) new VideoMixingRenderer9();

			hr = this.graph.AddFilter(this.vmr, "VMR9");
			DsError.ThrowExceptionForHR(hr);

			// Configure the VMR
			this.vmrFilterConfig = (IVMRFilterConfig9) this.vmr;

            // Set the VMR to windowless mode
            hr = this.vmrFilterConfig.SetRenderingMode(VMR9Mode.Windowless);
            DsError.ThrowExceptionForHR(hr);

			// Set the VMR to a single-stream configuration
			hr = this.vmrFilterConfig.SetNumberOfStreams(1);
			DsError.ThrowExceptionForHR(hr);
    
			// Configure the VMR-9 window
			DsRect rect;

			this.vmrWindowless = (IVMRWindowlessControl9) this.vmr;

			rect = new DsRect(this.vccOutputPane.ClientRectangle);
			this.vmrWindowless.SetVideoPosition(null, rect);

			this.vmrWindowless.SetVideoClippingWindow(vccOutputPane.Handle);

			// Get the VMR mixer to set the alpha level
			this.vmrMixer = (IVMRMixerControl9) this.vmr;

			//windowless mode has been enabled
			this.mediaControl = (IMediaControl) this.graph;
			return;
		}

		public IBaseFilter FindVCCDevice()
		{
			int hr = 0;
            int camcount = 0;
			object source = null;
			ICreateDevEnum devEnum = (ICreateDevEnum) new CreateDevEnum();
			IEnumMoniker enumMon = null;

			IMoniker[] monArray = new IMoniker[fetchCount];

			hr = devEnum.CreateClassEnumerator(FilterCategory.VideoInputDevice, out enumMon, CDef.None);
			DsError.ThrowExceptionForHR(hr);

			Marshal.ReleaseComObject(devEnum);

			if (enumMon != null)
			{
				// Return a list of monikers. MS refers to this as a "bastard call" because 
				// these need to be released individually.

				IntPtr pNumFetched = Marshal.AllocHGlobal(monArray.Length * 4);
				hr = enumMon.Next(monArray.Length, monArray, pNumFetched);
				if (2 <= hr)
				{
					DsError.ThrowExceptionForHR(hr);
				}

				bool found = false;
				for (int numFetched = (int) Marshal.PtrToStructure(pNumFetched, typeof(int)), currentElement = 0; (currentElement < numFetched) && !found; currentElement++)
				{
				    object bagObj = null;
						
					// Bind the moniker to a pin that we want to operate upon
					Guid propertyBagGUID = typeof(IPropertyBag).GUID;
					monArray[currentElement].BindToStorage(null, null, ref propertyBagGUID, out bagObj);
					IPropertyBag bag = (IPropertyBag) bagObj;

					object nameObj = null;
							
					hr = bag.Read("FriendlyName", out nameObj, null);
					DsError.ThrowExceptionForHR(hr);
					String name = nameObj.ToString();

					if ((name == "USB Video Device") || (name == "OmniVision"))
					{
                        camcount++;
                        if(AppInstance == camcount)
                        {
						    Guid iBaseFilterGUID = typeof(IBaseFilter).GUID;
						    monArray[currentElement].BindToObject(null, null, ref iBaseFilterGUID, out source);
						    found = true;
                        }
					}

					Marshal.ReleaseComObject(monArray[currentElement]);
					Marshal.ReleaseComObject(bagObj);
				}

				Marshal.FreeHGlobal(pNumFetched);

				Marshal.ReleaseComObject(enumMon);
			}

			if (source == null)
			{
                if (AppInstance == 1)
                {
                    throw new ApplicationException("Unable to locate any connected VCC-102 cameras. Please connect a VCC-102 convergence camera and restart the application.");
                }
                else
                {
                    throw new ApplicationException("Unable to locate second VCC-102 camera. Please connect VCC-102 convergence camera and restart the application.");
                }
			}
			else
			{
				return (IBaseFilter) source;
			}
		}
		
		public void SetDefaultFormat()
		{
            int hr = 0;
            VideoStreamConfigCaps caps;
            int iCount, iSize;
            int index;
            int indexYUY2 = 0;
            int sizeRes = 0;
            AMMediaType mediaType;

            NormalizedRect rect = new NormalizedRect( 1f, 1f, 0f, 0f); 
            hr = this.vmrMixer.SetOutputRect(0, ref rect);
            DsError.ThrowExceptionForHR(hr);

                //get all capabilities for camera
            hr = this.streamConfig.GetNumberOfCapabilities(out iCount, out iSize);
            DsError.ThrowExceptionForHR(hr);
            caps = new VideoStreamConfigCaps();
      
            IntPtr p1 = Marshal.AllocHGlobal(iSize);   //allocate memory for VideoStreamConfigCaps structure

            //we will iterate and try to find the ideal output, which is the YUY2 format for lowest amount of host processing
            //some cameras are MJPG or only support MJPG based on their size
            mediaType = null;

            for(index = 0, sizeRes=0; index < iCount; index++)
            {
                hr = this.streamConfig.GetStreamCaps(index, out mediaType, p1);
                DsError.ThrowExceptionForHR(hr);
                if ( (mediaType.formatType == FormatType.VideoInfo) && (mediaType.subType == MediaSubType.YUY2))
                {
                    if (mediaType.sampleSize == cCamResolution) //is cameras just support one resolution in YUY2, set it directly
                    {
                        indexYUY2 = index;
                        break;
                    }
                    else if (mediaType.sampleSize > sizeRes)    //else remember highest resolution YUY2 format
                    {
                        sizeRes = mediaType.sampleSize;
                        indexYUY2 = index;     
                    }
                }
            }

            hr = this.streamConfig.GetStreamCaps(indexYUY2, out mediaType, p1);
            DsError.ThrowExceptionForHR(hr);

            hr = this.streamConfig.SetFormat(mediaType);    //set new format based on YUY2 selection
            DsError.ThrowExceptionForHR(hr);

            // Get the capabilities structure.
            Marshal.PtrToStructure(p1, caps);
            Marshal.FreeHGlobal(p1);      //free allocated memory

            CamWres = caps.MinOutputSize.Width;
            CamHres = caps.MinOutputSize.Height;

            this.VideoRes_Label.Text = "Video Resolution:" + CamWres + " x " + CamHres;
        }
		
		public void SetDefaultSettings()
		{
			int hr = 0;

            // Initialize min/max/default ranges for the adjustment sliders
            hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.Brightness, out brightness.min, 
				out brightness.max, out brightness.step, out brightness.def, out brightness.flags);
			DsError.ThrowExceptionForHR(hr);

			brightness.def = defaultBrightness;
			hr = this.videoProcAmp.Set(VideoProcAmpProperty.Brightness, brightness.def,	brightness.flags); 
			DsError.ThrowExceptionForHR(hr);

			brightnessSlider.SetRange(brightness.min, brightness.max);
			brightnessSlider.Value = brightness.def;

			hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.Contrast, out contrast.min, 
				out contrast.max, out contrast.step, out contrast.def, out contrast.flags);
			DsError.ThrowExceptionForHR(hr);

			contrast.def = defaultContrast;
			hr = this.videoProcAmp.Set(VideoProcAmpProperty.Contrast, contrast.def, contrast.flags);
			DsError.ThrowExceptionForHR(hr);

			contrastSlider.SetRange(contrast.min, contrast.max);
			contrastSlider.Value = contrast.def;

			hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.Hue, out hue.min, out hue.max,
				out hue.step, out hue.def, out hue.flags);
			DsError.ThrowExceptionForHR(hr);

			HueSlider.SetRange(hue.min, hue.max);
            HueSlider.Value = hue.def;

            hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.Gamma, out gamma.min, out gamma.max,
                out gamma.step, out gamma.def, out gamma.flags);
            DsError.ThrowExceptionForHR(hr);

            GammaSlider.SetRange(gamma.min, gamma.max);
            GammaSlider.Value = gamma.def;


            hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.Saturation, out saturation.min, out saturation.max,
				out saturation.step, out saturation.def, out saturation.flags);
			DsError.ThrowExceptionForHR(hr);

			SaturationSlider.SetRange(saturation.min, saturation.max);
			SaturationSlider.Value = saturation.def;

			hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.Sharpness, out sharpness.min, out sharpness.max,
				out sharpness.step, out sharpness.def, out sharpness.flags);
			DsError.ThrowExceptionForHR(hr);

			SharpnessSlider.SetRange(sharpness.min, sharpness.max);
			SharpnessSlider.Value = sharpness.def;

            //gain slider, which is exposed here for increasing low-light sensitivity
            GainSlider.SetRange(0, 3);
            GainSlider.Value = nGain;

            int colorMin, colorMax, colorStep, colorDef;
            VideoProcAmpFlags colorFlags;
            hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.ColorEnable, out colorMin, out colorMax,
                out colorStep, out colorDef, out colorFlags);

            hr = this.videoProcAmp.GetRange(VideoProcAmpProperty.BacklightCompensation, out backlight.min, out backlight.max,
                out backlight.step, out backlight.def, out backlight.flags);
		}

		public void SetFrameRate(int rate)
		{
            int hr = 0;
            hr = this.mediaControl.Stop();
            DsError.ThrowExceptionForHR(hr);

            AMMediaType pmt = null;
            hr = this.streamConfig.GetFormat(out pmt);
            DsError.ThrowExceptionForHR(hr);

            VideoInfoHeader header = new VideoInfoHeader();

            Marshal.PtrToStructure(pmt.formatPtr, header);

            header.AvgTimePerFrame = 10000000 / rate;

            Marshal.StructureToPtr(header, pmt.formatPtr, true);

            hr = this.streamConfig.SetFormat(pmt);
            DsError.ThrowExceptionForHR(hr);

            hr = this.mediaControl.Run();
            DsError.ThrowExceptionForHR(hr);
        } 

        private void vccOutput_OnPaint(object sender,
            System.Windows.Forms.PaintEventArgs e)
        {
            // Obtain device context
            IntPtr hdc = e.Graphics.GetHdc();

            // Paint only while playing or paused
            // Paint only if initialized successfully
            if (initialized)
            {
                // The IVMRWindowlessControl repaintVideo method works only
                // for states Playing and Paused
                vmrWindowless.RepaintVideo(vccOutputPane.Handle, hdc);
            }
            // Release device context
            e.Graphics.ReleaseHdc(hdc);
        }

		private void Brightness_Scroll(object sender, System.EventArgs e)
		{
			TrackBar track = (TrackBar) sender;

			this.videoProcAmp.Set(VideoProcAmpProperty.Brightness, track.Value, brightness.flags);
		}

		private void Contrast_Scroll(object sender, System.EventArgs e)
		{
			TrackBar track = (TrackBar) sender;
				
			this.videoProcAmp.Set(VideoProcAmpProperty.Contrast, track.Value, contrast.flags);
		}

        private void Form1_Shown(object sender, EventArgs e)
        {
			if (!splash.IsDisposed)
			{
				System.Threading.Thread.Sleep(1500);
				splash.Close();
			}
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Camera Option
            m_hSysMenuHandle = GetSystemMenu(this.Handle, false);
            m_nDispOptionMenuItem = GetMenuItemCount(m_hSysMenuHandle);
            InsertMenu(m_hSysMenuHandle, m_nDispOptionMenuItem, MF_STRING,
                        IDM_CAMERA_OPTIONS, "Camera Options");

            if (m_fCameraOptions)
            {
                OptionsPanel.Visible = true;
                CheckMenuItem(m_hSysMenuHandle, m_nDispOptionMenuItem, MF_BYPOSITION | MF_CHECKED);
            }
            else
            {
                OptionsPanel.Visible = false;
                CheckMenuItem(m_hSysMenuHandle, m_nDispOptionMenuItem, MF_BYPOSITION);
            }
 			splash = new Splash();
			splash.Show();
			Application.DoEvents();
            CaptureVideo();
        }

        private void Hue_Scroll(object sender, EventArgs e)
        {
            TrackBar track = (TrackBar)sender;

            this.videoProcAmp.Set(VideoProcAmpProperty.Hue, track.Value, hue.flags);
        }

        private void Saturation_Scroll(object sender, EventArgs e)
        {
            TrackBar track = (TrackBar)sender;

            this.videoProcAmp.Set(VideoProcAmpProperty.Saturation, track.Value, saturation.flags);
        }

        private void Gamma_Scroll(object sender, EventArgs e)
        {
            TrackBar track = (TrackBar)sender;

            this.videoProcAmp.Set(VideoProcAmpProperty.Gamma, track.Value, gamma.flags);
        }

        private void Sharpness_Scroll(object sender, EventArgs e)
        {
            TrackBar track = (TrackBar)sender;

            this.videoProcAmp.Set(VideoProcAmpProperty.Sharpness, track.Value, sharpness.flags);
        }

        private void Form1_ResizeEnd(object sender, EventArgs e)
        {
            int hr = 0; 
            float changeSize;

            Size csNew = this.ClientSize;
            Size voSize = this.vccOutputPane.Size;
            Rectangle rect = this.vccOutputPane.ClientRectangle;
            Point lPt = new Point(0, 0);

            //must stop before resizing client area and video display rectangle
            hr = this.mediaControl.Stop();
            DsError.ThrowExceptionForHR(hr);

            //determine ascale factor by x-axis change
            changeSize = (float)csNew.Width / csCurrent.Width;

            //determine our new picture pane size
            rect.Width = (int)(changeSize * rect.Width);
            voSize.Width = (int)(changeSize * voSize.Width);
            rect.Height = (int)(changeSize * rect.Height);
            voSize.Height = (int)(changeSize * voSize.Height);

            //determine our new form client height (and width if needed)
            if (changeSize < 0.9)
            {
                changeSize += 0.01f;
            }
            csNew.Height = (int)(changeSize * csCurrent.Height);

            //move controls appropriately 
            lPt = label1.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            label1.Location = lPt;
            lPt = brightnessSlider.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            brightnessSlider.Location = lPt;
            lPt = label2.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            label2.Location = lPt;
            lPt = contrastSlider.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            contrastSlider.Location = lPt;
            lPt = GainLabel.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            GainLabel.Location = lPt;
            lPt = GainSlider.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            GainSlider.Location = lPt;
            lPt = VideoRes_Label.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            VideoRes_Label.Location = lPt;

            lPt = OptionsPanel.Location;
            lPt.Y = (int)(changeSize * lPt.Y);
            OptionsPanel.Location = lPt;

            if (m_fCameraOptions)
            {
                if (csNew.Width < 640)
                {
                    OptionsPanel.Visible = false;
                }
                else
                {
                    OptionsPanel.Visible = true;
                }
            }

            csCurrent.Width = csNew.Width;
            csCurrent.Height = csNew.Height;
            this.ClientSize = csNew;
            vccOutputPane.RectangleToScreen(rect);
            vccOutputPane.Size = voSize;

            DsRect newRect = new DsRect(this.vccOutputPane.ClientRectangle);
            this.vmrWindowless.SetVideoPosition(null, newRect);

            //restart video capture
			hr = this.mediaControl.Run();
			DsError.ThrowExceptionForHR(hr);

            //write the gain, it is believed that this register does not work in night vision mode
            this.CamCCD.WriteRegister(52, cDarkCurrentRef, 1);

        }

        private void Form1_Closed(object sender, FormClosedEventArgs e)
        {
 	        base.OnClosed(e);
            if (ipCapFilter != IntPtr.Zero)
            {
                Marshal.Release(ipCapFilter);
            }
        }

 
        private void Gain_Scroll(object sender, EventArgs e)
        {
            int hr = 0;
            uint hexres;
            TrackBar track = (TrackBar)sender;

            nGain = track.Value;

            hexres = (uint)nGain;
            hexres <<= 4;
            hexres |= 0x0a;
            
            //for low-light
            if (nGain < 2)
            {
                CamCCD.WriteRegister(19, 0xe6, 1);
            }
            else
            {
                CamCCD.WriteRegister(19, 0xe7, 1);
            }
            CamCCD.WriteRegister(20, hexres, 1);
            hr = this.mediaControl.Stop();
            DsError.ThrowExceptionForHR(hr);
            hr = this.mediaControl.Run();
            DsError.ThrowExceptionForHR(hr);

            //write the gain, it is believed that this register does not work in night vision mode
            CamCCD.WriteRegister(52, cDarkCurrentRef, 1);
        }

        // WndProc handles the camera options item in the system menu.
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                    switch(m.WParam.ToInt32())
                    {
                        case IDM_CAMERA_OPTIONS :
                            if (m_fCameraOptions)
                            {
                                m_fCameraOptions = false;    // close the option menu
                                OptionsPanel.Visible = false;
                                CheckMenuItem(m_hSysMenuHandle, m_nDispOptionMenuItem, MF_BYPOSITION);
                            }
                            else
                            {
                                m_fCameraOptions = true;    // open the option menu
                                OptionsPanel.Visible = true;
                                CheckMenuItem(m_hSysMenuHandle, m_nDispOptionMenuItem, MF_BYPOSITION | MF_CHECKED);
                            }

                            return;
                    }
                }
            base.WndProc (ref m);
        }

        
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label1 = new System.Windows.Forms.Label();
            this.brightnessSlider = new System.Windows.Forms.TrackBar();
            this.contrastSlider = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.vccOutputPane = new System.Windows.Forms.PictureBox();
            this.HueSlider = new System.Windows.Forms.TrackBar();
            this.label4 = new System.Windows.Forms.Label();
            this.SaturationSlider = new System.Windows.Forms.TrackBar();
            this.label5 = new System.Windows.Forms.Label();
            this.GammaSlider = new System.Windows.Forms.TrackBar();
            this.label6 = new System.Windows.Forms.Label();
            this.SharpnessSlider = new System.Windows.Forms.TrackBar();
            this.label7 = new System.Windows.Forms.Label();
            this.VideoRes_Label = new System.Windows.Forms.Label();
            this.GainSlider = new System.Windows.Forms.TrackBar();
            this.GainLabel = new System.Windows.Forms.Label();
            this.OptionsPanel = new System.Windows.Forms.Panel();
            this.OptionsPanelLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.brightnessSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.vccOutputPane)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.HueSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SaturationSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GammaSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SharpnessSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.GainSlider)).BeginInit();
            this.OptionsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 512);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Brightness:";
            // 
            // brightnessSlider
            // 
            this.brightnessSlider.Location = new System.Drawing.Point(77, 505);
            this.brightnessSlider.Name = "brightnessSlider";
            this.brightnessSlider.Size = new System.Drawing.Size(240, 50);
            this.brightnessSlider.TabIndex = 2;
            this.brightnessSlider.TickFrequency = 2;
            this.brightnessSlider.Scroll += new System.EventHandler(this.Brightness_Scroll);
            // 
            // contrastSlider
            // 
            this.contrastSlider.Location = new System.Drawing.Point(77, 553);
            this.contrastSlider.Name = "contrastSlider";
            this.contrastSlider.Size = new System.Drawing.Size(240, 50);
            this.contrastSlider.TabIndex = 4;
            this.contrastSlider.Scroll += new System.EventHandler(this.Contrast_Scroll);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(22, 558);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(49, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Contrast:";
            // 
            // vccOutputPane
            // 
            this.vccOutputPane.BackColor = System.Drawing.SystemColors.Control;
            this.vccOutputPane.Location = new System.Drawing.Point(12, 12);
            this.vccOutputPane.Name = "vccOutputPane";
            this.vccOutputPane.Size = new System.Drawing.Size(640, 480);
            this.vccOutputPane.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.vccOutputPane.TabIndex = 0;
            this.vccOutputPane.TabStop = false;
            this.vccOutputPane.Paint += new System.Windows.Forms.PaintEventHandler(this.vccOutput_OnPaint);
            // 
            // HueSlider
            // 
            this.HueSlider.LargeChange = 1;
            this.HueSlider.Location = new System.Drawing.Point(221, 30);
            this.HueSlider.Maximum = 2;
            this.HueSlider.Minimum = -2;
            this.HueSlider.Name = "HueSlider";
            this.HueSlider.Size = new System.Drawing.Size(83, 50);
            this.HueSlider.TabIndex = 12;
            this.HueSlider.Scroll += new System.EventHandler(this.Hue_Scroll);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(185, 35);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(30, 13);
            this.label4.TabIndex = 13;
            this.label4.Text = "Hue:";
            // 
            // SaturationSlider
            // 
            this.SaturationSlider.Location = new System.Drawing.Point(224, 76);
            this.SaturationSlider.Maximum = 4;
            this.SaturationSlider.Name = "SaturationSlider";
            this.SaturationSlider.Size = new System.Drawing.Size(80, 50);
            this.SaturationSlider.TabIndex = 14;
            this.SaturationSlider.Scroll += new System.EventHandler(this.Saturation_Scroll);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(160, 83);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(58, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "Saturation:";
            // 
            // GammaSlider
            // 
            this.GammaSlider.LargeChange = 1;
            this.GammaSlider.Location = new System.Drawing.Point(69, 76);
            this.GammaSlider.Maximum = 3;
            this.GammaSlider.Minimum = 1;
            this.GammaSlider.Name = "GammaSlider";
            this.GammaSlider.Size = new System.Drawing.Size(58, 50);
            this.GammaSlider.TabIndex = 16;
            this.GammaSlider.Value = 1;
            this.GammaSlider.Scroll += new System.EventHandler(this.Gamma_Scroll);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(17, 83);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(46, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "Gamma:";
            // 
            // SharpnessSlider
            // 
            this.SharpnessSlider.LargeChange = 2;
            this.SharpnessSlider.Location = new System.Drawing.Point(69, 30);
            this.SharpnessSlider.Maximum = 7;
            this.SharpnessSlider.Minimum = 1;
            this.SharpnessSlider.Name = "SharpnessSlider";
            this.SharpnessSlider.Size = new System.Drawing.Size(109, 50);
            this.SharpnessSlider.TabIndex = 18;
            this.SharpnessSlider.Value = 1;
            this.SharpnessSlider.Scroll += new System.EventHandler(this.Sharpness_Scroll);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(6, 35);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(60, 13);
            this.label7.TabIndex = 19;
            this.label7.Text = "Sharpness:";
            // 
            // VideoRes_Label
            // 
            this.VideoRes_Label.AutoSize = true;
            this.VideoRes_Label.Location = new System.Drawing.Point(9, 605);
            this.VideoRes_Label.Name = "VideoRes_Label";
            this.VideoRes_Label.Size = new System.Drawing.Size(29, 13);
            this.VideoRes_Label.TabIndex = 23;
            this.VideoRes_Label.Text = "Res:";
            // 
            // GainSlider
            // 
            this.GainSlider.LargeChange = 1;
            this.GainSlider.Location = new System.Drawing.Point(255, 599);
            this.GainSlider.Maximum = 4;
            this.GainSlider.Name = "GainSlider";
            this.GainSlider.Size = new System.Drawing.Size(58, 50);
            this.GainSlider.TabIndex = 24;
            this.GainSlider.Scroll += new System.EventHandler(this.Gain_Scroll);
            // 
            // GainLabel
            // 
            this.GainLabel.AutoSize = true;
            this.GainLabel.Location = new System.Drawing.Point(217, 605);
            this.GainLabel.Name = "GainLabel";
            this.GainLabel.Size = new System.Drawing.Size(32, 13);
            this.GainLabel.TabIndex = 25;
            this.GainLabel.Text = "Gain:";
            // 
            // OptionsPanel
            // 
            this.OptionsPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.OptionsPanel.Controls.Add(this.OptionsPanelLabel);
            this.OptionsPanel.Controls.Add(this.GammaSlider);
            this.OptionsPanel.Controls.Add(this.label6);
            this.OptionsPanel.Controls.Add(this.label5);
            this.OptionsPanel.Controls.Add(this.SaturationSlider);
            this.OptionsPanel.Controls.Add(this.label4);
            this.OptionsPanel.Controls.Add(this.label7);
            this.OptionsPanel.Controls.Add(this.HueSlider);
            this.OptionsPanel.Controls.Add(this.SharpnessSlider);
            this.OptionsPanel.Location = new System.Drawing.Point(338, 505);
            this.OptionsPanel.Name = "OptionsPanel";
            this.OptionsPanel.Size = new System.Drawing.Size(314, 128);
            this.OptionsPanel.TabIndex = 26;
            // 
            // OptionsPanelLabel
            // 
            this.OptionsPanelLabel.AutoSize = true;
            this.OptionsPanelLabel.Location = new System.Drawing.Point(6, 4);
            this.OptionsPanelLabel.Name = "OptionsPanelLabel";
            this.OptionsPanelLabel.Size = new System.Drawing.Size(82, 13);
            this.OptionsPanelLabel.TabIndex = 20;
            this.OptionsPanelLabel.Text = "Camera Options";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(667, 639);
            this.Controls.Add(this.OptionsPanel);
            this.Controls.Add(this.GainLabel);
            this.Controls.Add(this.GainSlider);
            this.Controls.Add(this.VideoRes_Label);
            this.Controls.Add(this.contrastSlider);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.brightnessSlider);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.vccOutputPane);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(385, 431);
            this.Name = "Form1";
            this.Text = "Contoso, Inc. VCC-102 Dual Camera";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_Closed);
            this.ResizeEnd += new System.EventHandler(this.Form1_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this.brightnessSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.contrastSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.vccOutputPane)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.HueSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SaturationSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GammaSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SharpnessSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.GainSlider)).EndInit();
            this.OptionsPanel.ResumeLayout(false);
            this.OptionsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

	}
}
