/*
 * Opens and closes a camera through the Jai_FactoryWrapper native API, caches descriptive
 * information about it, and starts or stops image streaming with an optional live view window.
 * Open reads the config strings, the Bayer flag, the tick frequency and the device class, then
 * starts node events, the connection-status thread and the GEV event thread, and loads the saved
 * window rectangle. Close tears those down before closing the handle. StartImageAcquisition sizes
 * the image from the Width and Height nodes, can open a top-level or child view window, creates
 * the stream thread and then calls StartAcquisition, which executes the camera's AcquisitionStart
 * command. Receiver and Peripheral device classes, and read-only opens, skip the camera start and
 * stop commands.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace SyviRel
{
    public partial class CCamera
    {
        #region Private Methods

        #region Open and Close

        /// <summary>
        /// Opens the camera on CameraHandle with the given access flags and multicast address, then
        /// caches its details. The returned value on the success path comes from the data-stream
        /// count query. The tick-frequency and device-class reads never change the result, so a
        /// failure there leaves those fields as they were.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError Open(Jai_FactoryWrapper.EDeviceAccessFlags OpenFlags, uint McIP)
        {
            Jai_FactoryWrapper.EFactoryError error;
            //Only open the device once, the device object is protected to reentrant access
            if (_IsOpen)
                return Jai_FactoryWrapper.EFactoryError.Success;

            // CameraHandle is set by this call and used by every later wrapper call on this
            // camera, including the one in Close.
            error = Jai_FactoryWrapper.J_Camera_OpenMc(FactoryHandle, CameraID, out CameraHandle, OpenFlags, McIP);
            //If the camera is opened then populate the camera configuration object
            if (error == Jai_FactoryWrapper.EFactoryError.Success)
            {
                // Only the exact ReadOnly flag value marks the camera read-only. bReadOnly later
                // makes StartAcquisition and StopAcquisition return Success without sending
                // commands.
                if (OpenFlags == Jai_FactoryWrapper.EDeviceAccessFlags.ReadOnly)
                    bReadOnly = true;
                else
                    bReadOnly = false;

                // One 100-character buffer is shared by all the info reads below, and each result
                // is copied out with ToString before the next call overwrites it.
                StringBuilder InfoStringBuffer = new StringBuilder(100);
                uint BufferSize = (uint)InfoStringBuffer.Capacity;

                // This is set before the info reads, so if a read fails and returns early the
                // camera still counts as open: Close will close the handle and a second Open
                // returns Success at once.
                _IsOpen = true;

                // BufferSize is passed by ref, so it is reset to the full capacity before each
                // read rather than keeping whatever the previous call left in it.
                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.ModelName, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigModelName = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.VendorName, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigVendorName = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.ToolTip, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigToolTip = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.StandardNameSpace, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigStandardNameSpace = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.GenApiVersion, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigGenApiVersion = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.SchemaVersion, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigSchemaVersion = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.DeviceVersion, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigDeviceVersion = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.ProductGuid, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigProductGuid = InfoStringBuffer.ToString();

                BufferSize = (uint)InfoStringBuffer.Capacity;
                error = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle, Jai_FactoryWrapper.EConfInfoType.VersionGuid, InfoStringBuffer, ref BufferSize);
                if (error != Jai_FactoryWrapper.EFactoryError.Success)
                    return error;

                _ConfigVersionGuid = InfoStringBuffer.ToString();

                IntPtr pixelFormatNode;

                // A missing PixelFormat node is tolerated (see the else branch). If the node
                // exists but its string value cannot be read, _IsBayerCamera keeps its previous
                // value.
                error = Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out pixelFormatNode);
                if (error == Jai_FactoryWrapper.EFactoryError.Success)
                {
                    BufferSize = (uint)InfoStringBuffer.Capacity;
                    error = Jai_FactoryWrapper.J_Node_GetValueString(pixelFormatNode, false, InfoStringBuffer, ref BufferSize);
                    if (error == Jai_FactoryWrapper.EFactoryError.Success)
                    {
                        //Determine if this camera is a Bayer camera
                        if (InfoStringBuffer.ToString().ToUpper().Contains("BAY"))
                            _IsBayerCamera = true;
                        else
                            _IsBayerCamera = false;
                    }
                }
                else
                {
                    // InvalidParameter from the lookup is read as "no PixelFormat node" and the
                    // camera is treated as non-Bayer. Any other lookup error aborts Open with that
                    // error.
                    if (error != Jai_FactoryWrapper.EFactoryError.InvalidParameter)
                        return error;

                    _IsBayerCamera = false;
                }

                // Bayer cameras load colour settings from an RGB_<MAC>.xml file in the
                // JAI_SDK_DATA directory. The MAC address keeps settings separate per camera.
                if (_IsBayerCamera)
                    RGBSettings.LoadSettings(ref rgbSetting, Environment.GetEnvironmentVariable("JAI_SDK_DATA") + "\\RGB_" + _MACAddress + ".xml");

                // A zero stream count stored here makes StartImageAcquisition fail immediately.
                // This call's error is also what Open returns if nothing later overrides it.
                error = Jai_FactoryWrapper.J_Camera_GetNumOfDataStreams(CameraHandle, ref _NumOfDataStreams);

                Byte[] FreqBytes = new Byte[8];
                // The byte array is pinned so the native read can write straight into it through
                // FreqData. The handle must be freed afterwards, as it is below.
                GCHandle FreqHandle = GCHandle.Alloc(FreqBytes, GCHandleType.Pinned);
                IntPtr FreqData = FreqHandle.AddrOfPinnedObject();
                UInt32 readLength = 8;

                // The 8 bytes at this address are read as an Int64 and byte-swapped by
                // HostToNetworkOrder on a little-endian host before being stored in
                // _TickFrequency.
                if (Jai_FactoryWrapper.J_Camera_ReadData(CameraHandle, 0x093C, FreqData, ref readLength) == Jai_FactoryWrapper.EFactoryError.Success)
                    _TickFrequency = System.Convert.ToUInt64(System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt64(FreqData)));

                FreqHandle.Free();

                Byte[] DeviceClassBytes = new Byte[4];
                GCHandle DeviceClassHandle = GCHandle.Alloc(DeviceClassBytes, GCHandleType.Pinned);
                IntPtr DeviceClassData = DeviceClassHandle.AddrOfPinnedObject();
                readLength = 4;

                if (Jai_FactoryWrapper.J_Camera_ReadData(CameraHandle, 0x0004, DeviceClassData, ref readLength) == Jai_FactoryWrapper.EFactoryError.Success)
                {
                    // The 4 bytes are swapped in the same way. Bits 1 and 2 then pick the class:
                    // for example, a value of 6 gives (6 >> 1) & 3 = 3.
                    int deviceClass = System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt32(DeviceClassData));
                    deviceClass = (deviceClass >> 1) & 3;
                    _DeviceClass = (EDeviceClass)deviceClass;
                }

                DeviceClassHandle.Free();

                // These background services start only after a successful open. Close removes the
                // node events and both threads before closing the handle.
                CreateNodeEventList();
                _ConnectionStatus = Jai_FactoryWrapper.EDeviceConnectionType.Connected;
                CreateConnectionStatusThread();
                CreateGEVEventThread();
                // This restores _LiveVideoWindowRectangle from disk so StartImageAcquisition can
                // reopen the viewer where it was.
                LoadFrameWindow();
            }

            return error;
        }

        /// <summary>
        /// Stops any running image acquisition first, even if the camera is already closed.
        /// Afterwards it clears node events and stops both background threads before the native
        /// close. _IsOpen and the connection status change only if the close succeeds, but recorded
        /// images are freed and bReadOnly is reset either way.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError Close()
        {
            Jai_FactoryWrapper.EFactoryError error;

            if (_IsAcquisitionRunning)
                StopImageAcquisition();

            //The camera is already closed.
            if (!_IsOpen)
                return Jai_FactoryWrapper.EFactoryError.Success;

            ClearNodeEventList();
            TerminateConnectionStatusThread();
            TerminateGEVEventThread();

            error = Jai_FactoryWrapper.J_Camera_Close(CameraHandle);

            if (error == Jai_FactoryWrapper.EFactoryError.Success)
            {
                _IsOpen = false;
                _ConnectionStatus = Jai_FactoryWrapper.EDeviceConnectionType.Disconnected;
            }

            // Free recorded images in async mode
            FreeAsyncRecordedImages();

            bReadOnly = false;

            return error;
        }

        #endregion Open and Close

        #region Form

        /// <summary>
        /// On resize the image offset in the view window is put back to the origin (0, 0).
        /// </summary>
        void VideoForm_Resize(object sender, EventArgs e)
        {
            Jai_FactoryWrapper.POINT pt = new Jai_FactoryWrapper.POINT(0, 0);
            Jai_FactoryWrapper.J_Image_SetImageOffset(WindowHandle, ref pt, 10);
        }

        /// <summary>
        /// Writes the live window rectangle as XML to FrameWindow_&lt;MAC&gt;.xml in the
        /// JAI_SDK_DATA directory, replacing any earlier file. LoadFrameWindow reads the same file.
        /// </summary>
        void SaveFrameWindow()
        {
            // Serialize it
            System.Xml.Serialization.XmlSerializer mySerializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Drawing.Rectangle));
            System.IO.StreamWriter myWriter = new System.IO.StreamWriter(Environment.GetEnvironmentVariable("JAI_SDK_DATA") + "\\FrameWindow_" + _MACAddress + ".xml");
            mySerializer.Serialize(myWriter, _LiveVideoWindowRectangle);
            myWriter.Close();
        }

        /// <summary>
        /// Reads the rectangle saved by SaveFrameWindow, if the file exists. DTD processing is
        /// prohibited and no XmlResolver is used. Any exception is swallowed, leaving
        /// _LiveVideoWindowRectangle unchanged, and the finally block closes the stream on every
        /// path.
        /// </summary>
        void LoadFrameWindow()
        {
            System.IO.FileStream fs = null;
            System.Drawing.Rectangle r = new System.Drawing.Rectangle(0, 0, 0, 0);
            if (System.IO.File.Exists(Environment.GetEnvironmentVariable("JAI_SDK_DATA") + "\\FrameWindow_" + _MACAddress + ".xml"))
            {
                System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(System.Drawing.Rectangle));
                try
                {
                    fs = new System.IO.FileStream(Environment.GetEnvironmentVariable("JAI_SDK_DATA") + "\\FrameWindow_" + _MACAddress + ".xml", System.IO.FileMode.Open);
                    System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
                    readerSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;
                    r = (System.Drawing.Rectangle)deserializer.Deserialize(System.Xml.XmlReader.Create(fs, readerSettings));
                    _LiveVideoWindowRectangle.X = r.X;
                    _LiveVideoWindowRectangle.Y = r.Y;
                    _LiveVideoWindowRectangle.Width = r.Width;
                    _LiveVideoWindowRectangle.Height = r.Height;
                    fs.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }
        }

        /// <summary>
        /// Handles callbacks from the view window. A zoom or position change refreshes ImageOffset
        /// and the zoom ratios, which StartImageAcquisition reapplies to a stretched window. Every
        /// callback type is then forwarded to m_ViewWindowEventDelegate with this camera as the
        /// sender, if a handler is set.
        /// </summary>
        private void ViewWindowCallBackFunc(IntPtr WindowHandle, Jai_FactoryWrapper.EIVWCallbackType Type, ref Jai_FactoryWrapper.IVWCallbackValue CallbackValue)
        {
            if (Type == Jai_FactoryWrapper.EIVWCallbackType.J_IVW_CB_ZOOM_POS)
            {
                Jai_FactoryWrapper.J_Image_GetImageOffsetEx(WindowHandle, ref ImageOffset, ref ZoomRatioX, ref ZoomRatioY);
            }

            if (m_ViewWindowEventDelegate != null)
            {
                m_ViewWindowEventDelegate(this, Type, ref CallbackValue);
            }
        }

        #endregion Form

        #endregion Private Methods

        #region Public Methods

        #region Start/Stop Commands

        /// <summary>
        /// Starts the camera acquisition.
        /// If the buffer is not queued the camera will not send out frames.
        /// If the terminal acquisition mode is "Controlled" the a negative trigger will be generated when this function is called.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError StartAcquisition()
        {
            // Restart counters
            if ((DeviceClass == EDeviceClass.Receiver) || (DeviceClass == EDeviceClass.Peripheral))
                return Jai_FactoryWrapper.EFactoryError.Success;

            // The timer is disabled while the frame and display counters are zeroed and re-enabled
            // afterwards. SkipFirst marks the next measurement as the first one after a restart.
            // Read-only cameras still get this reset.
            lock (myFrameCounterTimer)
            {
                myFrameCounterTimer.Enabled = false;
                myAverageCounter.Reset();
                FramesCounted = 0;
                myAverageDisplayCounter.Reset();
                FramesDisplayed = 0;
                SkipFirst = true;
                myFrameCounterTimer.Enabled = true;
            }

            if (bReadOnly)
                return Jai_FactoryWrapper.EFactoryError.Success;

            Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.EFactoryError.Success;

            
            IntPtr acquisitionStartNodePointer;
            error = Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "AcquisitionStart", out acquisitionStartNodePointer);
            if (error == Jai_FactoryWrapper.EFactoryError.Success)
            {
                // _IsAcquisitionStartedInCamera is set only when the AcquisitionStart command
                // succeeds. If the node is missing, the lookup error is returned instead.
                error = Jai_FactoryWrapper.J_Node_ExecuteCommand(acquisitionStartNodePointer);
                if (error == Jai_FactoryWrapper.EFactoryError.Success)
                    _IsAcquisitionStartedInCamera = true;
            }
            
            return error;
        }

        /// <summary>
        /// Stops a Camera's Async Acquisition.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError StopAcquisition()
        {
            // Read-only and Receiver or Peripheral cameras return Success without sending a
            // command and without clearing _IsAcquisitionStartedInCamera.
            if (bReadOnly)
                return Jai_FactoryWrapper.EFactoryError.Success;

            // Don't stop image transmit if this is data receiver
            if ((DeviceClass == EDeviceClass.Receiver) || (DeviceClass == EDeviceClass.Peripheral))
                return Jai_FactoryWrapper.EFactoryError.Success;

            Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.EFactoryError.Success;

            IntPtr acquisitionStopNodePointer;
            error = Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "AcquisitionStop", out acquisitionStopNodePointer);
            if (error == Jai_FactoryWrapper.EFactoryError.Success)
                error = Jai_FactoryWrapper.J_Node_ExecuteCommand(acquisitionStopNodePointer);

            // The flag is cleared even if the node lookup or the AcquisitionStop command failed,
            // so it reflects a stop request rather than a confirmed stop.
            _IsAcquisitionStartedInCamera = false;
            return error;
        }

        #region StartImageAcquisition

        /// <summary>
        /// Same as the three-argument overload with no parent control, so a top-level window is
        /// used when ShowWindow is true.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount)
        {
            return StartImageAcquisition(ShowWindow, BufferCount, IntPtr.Zero);
        }

        /// <summary>
        /// Prepares streaming for one camera: it checks the stream count and device class, sizes
        /// the image, and optionally opens a viewer (top-level, or a child of ChildWindowHandle).
        /// It then creates the stream thread and sends AcquisitionStart. If the stream thread
        /// cannot be created, StopImageAcquisition is called and Error is returned.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount, IntPtr ChildWindowHandle)
        {
            Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.EFactoryError.Success;
            _ChildWindowHandle = ChildWindowHandle;

            if (_NumOfDataStreams == 0)
                return Jai_FactoryWrapper.EFactoryError.Error;

            if ((DeviceClass == EDeviceClass.Receiver) || (DeviceClass == EDeviceClass.Peripheral))
                return Jai_FactoryWrapper.EFactoryError.Error;

            // Invalidating the node cache makes the Width, Height and PayloadSize reads below
            // fetch current values. This is skipped for read-only opens.
            if (!bReadOnly)
                Jai_FactoryWrapper.J_Camera_InvalidateNodes(CameraHandle);

            int Width = 0, Height = 0;
            CNode widthNode = GetNode("Width");
            CNode heightNode = GetNode("Height");
            CNode payloadSizeNode = GetNode("PayloadSize");

            
            // A very large maximum width or height means the buffer is sized from the current
            // Width and Height. Otherwise it is sized from their maximums, so later ROI changes
            // still fit.
            if ((System.Convert.ToInt32(widthNode.Max) >= 16383) ||
                (System.Convert.ToInt32(heightNode.Max) >= 16383) ||
                (System.Convert.ToInt32(widthNode.Max) >= 65535) ||
                (System.Convert.ToInt32(heightNode.Max) >= 65535))
            {
                // Set Max Buffer Width to node Value otherwise image will be scrambled
                Width = System.Convert.ToInt32(widthNode.Value);
                Height = System.Convert.ToInt32(heightNode.Value);
            }
            else
            {
                // A camera with, for example, Max 2560 x 2048 gets a 2560 x 2048 acquisition size
                // whatever its current ROI.
                Width = System.Convert.ToInt32(widthNode.Max);
                Height = System.Convert.ToInt32(heightNode.Max);
            }

            AcquisitionSize.Width = Width;
            AcquisitionSize.Height = Height;

            // Get Pixel size
            IntPtr NodeHandle;
            error = Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out NodeHandle);
            if (error != Jai_FactoryWrapper.EFactoryError.Success)
            {
                return error;
            }

            Int64 iPixelFormat = 0;
            error = Jai_FactoryWrapper.J_Node_GetValueInt64(NodeHandle, false, ref iPixelFormat);
            if (error != Jai_FactoryWrapper.EFactoryError.Success)
            {
                return error;
            }
            // The Int64 node value is narrowed through uint into the pixel-format enum.
            Jai_FactoryWrapper.EPixelFormatType sPixelFormat = (Jai_FactoryWrapper.EPixelFormatType)(uint)iPixelFormat;
            Jai_FactoryWrapper.GetPixelTypeMemorySize(sPixelFormat);

            // Setup Image Size
            Jai_FactoryWrapper.SIZE sImageSize = new Jai_FactoryWrapper.SIZE(Width, Height);

            // Create Viwer
            Jai_FactoryWrapper.IVWOptionValue optionValue = new Jai_FactoryWrapper.IVWOptionValue();
            if (ShowWindow)
            {
                // An existing viewer is reused: no new window is opened and the window options and
                // callback are not set again.
                if (WindowHandle == IntPtr.Zero)
                {
                    String title = ModelName;
                    if (!UserName.Equals(""))
                    {
                        title += " - " + UserName;
                    }

                    int iWinWidth = 0, iWinHeight = 0;
                    Jai_FactoryWrapper.RECT rRect = new Jai_FactoryWrapper.RECT(0, 0, 100, 100);

                    if (ChildWindowHandle == IntPtr.Zero)
                    {

                        // Sizing starts fresh when no rectangle was saved (both width and height
                        // are 0) or when restoring is turned off.
                        if (((_LiveVideoWindowRectangle.Width == 0) && (_LiveVideoWindowRectangle.Height == 0)) || (_RestoreLiveVideoWindow == false))
                        {
                            // Create Viewer
                            if ((Width + (System.Windows.Forms.SystemInformation.Border3DSize.Width * 2)) > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width)
                            {
                                // The window is clamped to the primary screen's working area. For
                                // example, a 2560-wide image with 2-pixel 3D borders on a
                                // 1920-wide area gives 1920 - 4 = 1916.
                                iWinWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width - (System.Windows.Forms.SystemInformation.Border3DSize.Width * 2);
                            }
                            else
                            {
                                iWinWidth = Width;
                            }

                            if ((Height + System.Windows.Forms.SystemInformation.Border3DSize.Height + System.Windows.Forms.SystemInformation.CaptionHeight) > System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height)
                            {
                                // The height is clamped the same way, minus one border and the
                                // caption height. For example, 2048 rows on a 1040-high area with
                                // a 2-pixel border and a 23-pixel caption give 1040 - 2 - 23 =
                                // 1015.
                                iWinHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height - System.Windows.Forms.SystemInformation.Border3DSize.Height - System.Windows.Forms.SystemInformation.CaptionHeight;
                            }
                            else
                            {
                                iWinHeight = Height;
                            }

                            rRect = new Jai_FactoryWrapper.RECT(0, 0, iWinWidth, iWinHeight);

                            if (RestoreLiveVideoWindow == true)
                            {
                                _LiveVideoWindowRectangle.X = 0;
                                _LiveVideoWindowRectangle.Y = 0;
                                _LiveVideoWindowRectangle.Width = iWinWidth;
                                _LiveVideoWindowRectangle.Height = iWinHeight;
                                // The computed default size is saved so the next start with
                                // restoring on can reuse it.
                                SaveFrameWindow();
                            }
                        }
                        else
                        {
                            // RECT takes left, top, right, bottom, so right and bottom are offset
                            // by the saved position. For example, X=100, Y=50, 800 x 600 gives
                            // (100, 50, 900, 650).
                            rRect = new Jai_FactoryWrapper.RECT(_LiveVideoWindowRectangle.X, _LiveVideoWindowRectangle.Y,
                                                                  _LiveVideoWindowRectangle.X + _LiveVideoWindowRectangle.Width, _LiveVideoWindowRectangle.Y +
                                                                  _LiveVideoWindowRectangle.Height);
                        }

                        if (_StretchLiveVideo)
                        {
                            error = Jai_FactoryWrapper.J_Image_OpenViewWindowEx(Jai_FactoryWrapper.EIVWWindowType.OverlappedStretch, title, ref rRect, ref sImageSize, IntPtr.Zero, out WindowHandle);
                        }
                        else
                        {
                            error = Jai_FactoryWrapper.J_Image_OpenViewWindowEx(Jai_FactoryWrapper.EIVWWindowType.Overlapped, title, ref rRect, ref sImageSize, IntPtr.Zero, out WindowHandle);
                        }

                        if (error != Jai_FactoryWrapper.EFactoryError.Success)
                        {
                            return error;
                        }

                        //Dont use the form - instead now use Overlapped style window

                        //Now set initial viewer options
                        optionValue.BooleanValue = _EnableMouseZoom;
                        // The option and callback calls overwrite error one after another. Only
                        // the frame-rect result that follows is checked in this branch.
                        error = Jai_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Jai_FactoryWrapper.EIVWOptionType.MouseZoom, ref optionValue);
                        optionValue.BooleanValue = _EnableMouseCursorDisplay;
                        error = Jai_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Jai_FactoryWrapper.EIVWOptionType.MouseCursor, ref optionValue);

                        error = Jai_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);

                        // The window's actual frame rectangle is read back into
                        // frameWindowReadFromVL right after creation.
                        error = Jai_FactoryWrapper.J_Image_GetFrameWindowRect(WindowHandle, ref frameWindowReadFromVL);
                        if (error != Jai_FactoryWrapper.EFactoryError.Success)
                        {
                            return error;
                        }
                    }
                    else
                    {
                        // The parent control is looked up from the handle, and the child viewer is
                        // sized to fill it from (0, 0).
                        Control ParentCtrl = Control.FromChildHandle(ChildWindowHandle);
                        rRect = new Jai_FactoryWrapper.RECT(0, 0, ParentCtrl.Width, ParentCtrl.Height);

                        if (_StretchLiveVideo)
                        {
                            error = Jai_FactoryWrapper.J_Image_OpenViewWindowEx(Jai_FactoryWrapper.EIVWWindowType.ChildStretch, title, ref rRect, ref sImageSize, ChildWindowHandle, out WindowHandle);
                        }
                        else
                        {
                            error = Jai_FactoryWrapper.J_Image_OpenViewWindowEx(Jai_FactoryWrapper.EIVWWindowType.Child, title, ref rRect, ref sImageSize, ChildWindowHandle, out WindowHandle);
                        }
                        if (error != Jai_FactoryWrapper.EFactoryError.Success)
                        {
                            return error;
                        }

                        //Now set initial viewer options
                        optionValue.BooleanValue = _EnableMouseZoom;
                        error = Jai_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Jai_FactoryWrapper.EIVWOptionType.MouseZoom, ref optionValue);
                        optionValue.BooleanValue = _EnableMouseCursorDisplay;
                        error = Jai_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Jai_FactoryWrapper.EIVWOptionType.MouseCursor, ref optionValue);

                        error = Jai_FactoryWrapper.J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);

                        if (error != Jai_FactoryWrapper.EFactoryError.Success)
                        {
                            return error;
                        }
                    }
                }
            }
            else
            {
                // Without a viewer, WindowHandle is cleared, so the offset reapply below is
                // skipped.
                WindowHandle = IntPtr.Zero;
            }

            #region Allocate space for image
            if (error != Jai_FactoryWrapper.EFactoryError.Success)
            {
                StopImageAcquisition();
                return Jai_FactoryWrapper.EFactoryError.Error;
            }

            // The stream thread's buffer size comes from the current PayloadSize node value, and
            // BufferCount sets how many buffers it uses. Only if it is created is AcquisitionStart
            // sent and _IsAcquisitionRunning set.
            if (CreateStreamThread(0, System.Convert.ToUInt32(payloadSizeNode.Value), BufferCount, 0))
            {
                StartAcquisition();
                _IsAcquisitionRunning = true;
                // Offset and zoom from earlier view-window callbacks are reapplied to a stretched
                // viewer, and that call's result becomes the return value.
                if ((WindowHandle != IntPtr.Zero) && (_StretchLiveVideo))
                    error = Jai_FactoryWrapper.J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);

                return error;
            }
            #endregion

            StopImageAcquisition();
            return Jai_FactoryWrapper.EFactoryError.Error;
        }

        /// <summary>
        /// Forwards McIP to the four-argument overload with no parent control.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount, uint McIP)
        {
            return StartImageAcquisition(ShowWindow, BufferCount, McIP, IntPtr.Zero);
        }
        #endregion
        #endregion
        #endregion Public methods
    }
}
