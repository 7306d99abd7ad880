/*
 * Exposes a camera's state and settings as properties for a property grid, grouped by the
 * System.ComponentModel Category, DisplayName and Description attributes, together with the event
 * accessors and backing fields behind them. Most getters return fields filled elsewhere in the
 * class, and most setters only store a value. Some members do real work: the mouse options push
 * their value to the live view window when one exists, the frame-copy getters copy an unmanaged
 * image into a pinned managed array, and IsBayerCamera and UserName query camera nodes while
 * _IsOpen is true. The config-file getters return a fixed placeholder text until the connection is
 * open.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Threading;

namespace SyviRel
{
    public partial class CCamera
    {
        /// <summary>
        /// Plain integer counters kept beside the double rate fields _FramesPerSecond and
        /// _FramesDisplayedPerSecond; both start at 0.
        /// </summary>
        private int FramesCounted = 0;
        private int FramesDisplayed = 0;

        /// <summary>
        /// Each thread field is paired with a work object named for the same job: streaming,
        /// connection status, GEV events and scripts.
        /// </summary>
        private Thread m_streamThread;
        private Thread m_connectionThread;
        /// <summary>
        /// Count of valid buffers; starts at 0 as a default int.
        /// </summary>
        private int m_iValidBuffers;
        private StreamWork m_Work;
        private ConnectionStatusWork m_ConnectionStatusWork;

        private Thread m_GEVEventThread;
        private GEVEventWork m_GEVEventWork;

        private Thread m_ScriptThread;

        private ScriptWork m_ScriptWork;

        /// <summary>
        /// Starts false, so no white-balance processing is requested until something sets it.
        /// </summary>
        private bool bProcessWhiteBalance = false;


        /// <summary>
        /// The Synchronized attribute makes each accessor lock the instance, so subscribing and
        /// unsubscribing are serialized; delegate += and -= are read-modify-write steps that could
        /// drop a handler if two threads ran them at once.
        /// </summary>
        public event Jai_FactoryWrapper.ImageCallBack NewImageDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_NewImageDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_NewImageDelegate -= value; }
        }
        /// <summary>
        /// Same locked add/remove pattern as NewImageDelegate, storing handlers in
        /// m_ViewWindowEventDelegate.
        /// </summary>
        public event ImageViewWindowDelegate ViewWindowEventDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_ViewWindowEventDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_ViewWindowEventDelegate -= value; }
        }
        /// <summary>
        /// Subscribers land in m_NewConnectionStatusDelegate; the locked accessors keep concurrent
        /// subscription changes from overwriting each other.
        /// </summary>
        public event Jai_FactoryWrapper.ConnectionStatusCallBack NewConnectionStatusDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_NewConnectionStatusDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_NewConnectionStatusDelegate -= value; }
        }
        /// <summary>
        /// Backed by m_GEVEventDelegate with the same instance-locked accessors.
        /// </summary>
        public event Jai_FactoryWrapper.GEVEventCallBack GEVEventDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_GEVEventDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_GEVEventDelegate -= value; }
        }
        /// <summary>
        /// Backed by m_NodeEventDelegate with the same instance-locked accessors.
        /// </summary>
        public event Jai_FactoryWrapper.NodeEventCallBack NodeEventDelegate
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_NodeEventDelegate += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_NodeEventDelegate -= value; }
        }

        /// <summary>
        /// Backed by m_AsyncImageRecordingDoneEvent with the same instance-locked accessors.
        /// </summary>
        public event AsyncImageRecordingDoneHandler AsyncImageRecordingDoneEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { m_AsyncImageRecordingDoneEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { m_AsyncImageRecordingDoneEvent -= value; }
        }

        #region Properties
        /// <summary>
        /// Browsable(false) hides this from the property grid; it holds any caller object and
        /// starts as null.
        /// </summary>
        [Browsable(false)]
        [DisplayName("Tag")]
        [Description("Camera Tag")]
        public object Tag { get { return _Tag; } set { _Tag = value; } }

        /// <summary>
        /// Read-only; returns _FramesPerSecond, which stays 0.0 until something computes a rate.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Frames Per Second")]
        [Description("Average frames recieved per second")]
        public double FramesPerSecond { get { return _FramesPerSecond; } }

        /// <summary>
        /// Read-only; returns _FramesDisplayedPerSecond, kept apart from the received rate because
        /// displayed frames can be fewer than received ones.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Frames Displayed Per Second")]
        [Description("Average frames displayed per second")]
        public double FramesDisplayedPerSecond { get { return _FramesDisplayedPerSecond; } }

        /// <summary>
        /// This and the size, offset, timestamp and block ID getters below return snapshots of the
        /// last image; each read can give a value from a different frame if a new image arrives in
        /// between.
        /// </summary>
        [Category("Image Information")]
        [DisplayName("Image Size (bytes)")]
        [Description("Image Size in bytes for the last received image.\nThis will be overwritten when the next images is received.")]
        public uint ImageSize { get { return _ImageSize; } }

        [Category("Image Information")]
        [DisplayName("Size X")]
        [Description("Size X for the last received image.\nThis will be overwritten when the next images is received.")]
        public uint SizeX { get { return _SizeX; } }

        [Category("Image Information")]
        [DisplayName("Size Y")]
        [Description("Size Y for the last received image.\nThis will be overwritten when the next images is received.")]
        public uint SizeY { get { return _SizeY; } }

        [Category("Image Information")]
        [DisplayName("Offset X")]
        [Description("Offset X for the last received image.\nThis will be overwritten when the next images is received.")]
        public uint OffsetX { get { return _OffsetX; } }

        [Category("Image Information")]
        [DisplayName("Offset Y")]
        [Description("Offset Y for the last received image.\nThis will be overwritten when the next images is received.")]
        public uint OffsetY { get { return _OffsetY; } }

        [Category("Image Information")]
        [DisplayName("Timestamp")]
        [Description("Timestamp from the last received image.\nThis timestamp will be overwritten when the next images is received.\nThe unit of the timestamp is 'Timestamp Ticks' specific to the camera. The Timestamp tick frequency can be read from the camera using GenICam node GevTimestampTickFrequency")]
        public UInt64 TimeStamp { get { return _TimeStamp; } }

        /// <summary>
        /// Converts ticks to milliseconds with integer division, which truncates: a timestamp of
        /// 250,000,000 ticks at 125,000,000 Hz gives 250,000,000,000 / 125,000,000 = 2000 ms. When
        /// _TickFrequency is 0, its default, the raw tick count is returned unchanged rather than
        /// dividing by zero.
        /// </summary>
        [Category("Image Information")]
        [DisplayName("Timestamp (ms)")]
        [Description("Timestamp from the last received image in Milliseconds.\nThis value will be overwritten when the next images is received")]
        public UInt64 TimeStampMs { get { if(_TickFrequency != 0) return ((_TimeStamp * 1000) / _TickFrequency); else return (_TimeStamp); } }

        [Category("Image Information")]
        [DisplayName("Block ID")]
        [Description("Block ID from the GigE Vision Stream for the last received image.\nThis Block ID will be overwritten when the next images is received.")]
        public UInt32 BlockId { get { return _BlockId; } }

        /// <summary>
        /// Read-only; returns _TickFrequency, the divisor used by TimeStampMs.
        /// </summary>
        [Category("Camera information")]
        [DisplayName("Tick Frequency (Hz)")]
        [Description("Timestamp Tick Frequency read from the cameras GigE Vision Bootstrap registers")]
        public UInt64 TickFrequency { get { return _TickFrequency; } }

        /// <summary>
        /// Count for the last image only; TotalMissingPackets holds the running total.
        /// </summary>
        [Category("Image Information")]
        [DisplayName("Missing packets in last image")]
        [Description("Number of missing packets in the last acquired image.\nThis value will be overwritten when the next images is received")]
        public uint MissingPackets { get { return _MissingPackets; } }

        /// <summary>
        /// The setter lets a caller reset or preset the received-frame count; the field is a 64-bit
        /// unsigned value starting at 0.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Frame Counter")]
        [Description("Number of images received")]
        public ulong FrameCounter { get { return _FrameCounter; } set { _FrameCounter = value; } }
        /// <summary>
        /// Setting this to 0 restarts the running total of missing packets.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Total missing packets")]
        [Description("Total number of missing packets in the acquired frames. This can be reset by manually setting the value to 0")]
        public uint TotalMissingPackets { get { return _TotalMissingPackets; } set { _TotalMissingPackets = value; } }


        /// <summary>
        /// Only stores the flag; unlike the mouse options below, the setter does not push the value
        /// to an open window.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Stretch Live Video")]
        [Description("Stretch the images from the cameras in the Live Video window\nIf the images are not stretched then a scroll-bar will be displayed")]
        public bool StretchLiveVideo { get { return _StretchLiveVideo; } set { _StretchLiveVideo = value; } }

        [Category("Image Display")]
        [DisplayName("Enable Mouse Zoom")]
        [Description("Enable Mouse Cursor Zoom in the Live Video window\nSimply drag the mouse with the left mouse button pressed to zoom in an image. Un-zoom is done by clicking the right mouse button inside the image. To move a zoomed image you will have to press and hold the SHIFT key while dragging the mouse with the left mouse button pressed.")]
        public bool EnableMouseZoom
        {
            // The value is stored first so it persists when no window exists yet; if WindowHandle
            // is non-zero it is also applied at once through J_Image_SetViewWindowOption with the
            // MouseZoom option type.
            set
            {
                _EnableMouseZoom = value;
                if(WindowHandle != IntPtr.Zero)
                {
                    // The option value is passed by ref, so a local IVWOptionValue is built and
                    // only its BooleanValue is set.
                    Jai_FactoryWrapper.IVWOptionValue t_optionvalue = new Jai_FactoryWrapper.IVWOptionValue();
                    t_optionvalue.BooleanValue = _EnableMouseZoom;
                    Jai_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Jai_FactoryWrapper.EIVWOptionType.MouseZoom, ref t_optionvalue);
                }
            }
            // Returns the stored flag, not a value read back from the window.
            get { return (_EnableMouseZoom); }
        }
        [Category("Image Display")]
        [DisplayName("Enable Mouse Cursor Display")]
        [Description("Enable Mouse Cursor display in the Live Video window\nThis will not zoom inside the image - just show a cross-hair cursor when moving the mouse over the Live View Window.")]
        public bool EnableMouseCursorDisplay
        {
            // Same pattern as EnableMouseZoom: the flag is stored, then sent as the MouseCursor
            // option only when WindowHandle is non-zero.
            set
            {
                _EnableMouseCursorDisplay = value;
                if (WindowHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.IVWOptionValue t_optionvalue = new Jai_FactoryWrapper.IVWOptionValue();
                    t_optionvalue.BooleanValue = _EnableMouseCursorDisplay;
                    Jai_FactoryWrapper.J_Image_SetViewWindowOption(WindowHandle, Jai_FactoryWrapper.EIVWOptionType.MouseCursor, ref t_optionvalue);
                }
            }
            // Returns the stored flag, not a value read back from the window.
            get { return (_EnableMouseCursorDisplay); }
        }

        /// <summary>
        /// Only stores the flag.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Restore Live Video Window")]
        [Description("Automatically save and restore the Live Video Window position and size when Image Acquisition is started. The position and size will be saved individually for each camera when Image Acquisition is stopped.")]
        public bool RestoreLiveVideoWindow { get { return _RestoreLiveVideoWindow; } set { _RestoreLiveVideoWindow = value; } }

        /// <summary>
        /// The setter stores the rectangle and then calls SaveFrameWindow, so every assignment also
        /// runs that save step with the new value already in the field.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Live Video Window")]
        [Browsable(false)]
        [Description("Set or get the Live Video Window location and size.")]
        public Rectangle LiveVideoWindowRectangle { get { return _LiveVideoWindowRectangle; } set { _LiveVideoWindowRectangle = value; SaveFrameWindow(); } }

        /// <summary>
        /// Only stores the flag.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Skip image display when busy")]
        [Description("Skips the images display from the camera in the Live Video window if the image acquisition buffer in the Stream Channel is running full. The images will then only be displayed if no buffers are awaiting delivery")]
        public bool SkipImageDisplayWhenBusy { get { return _SkipImageDisplayWhenBusy; } set { _SkipImageDisplayWhenBusy = value; } }

        /// <summary>
        /// Only stores the flag; ImageRotateType holds the kind of rotation.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Rotate image")]
        [Description("Rotate the image before displaying it. The rotation is determined by RotationType")]
        public bool RotateImage { get { return _bRotateImage; } set { _bRotateImage = value; } }
        /// <summary>
        /// Only stores the rotation type.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Image Rotation Type")]
        [Description("Select the type of rotation to be performed on the image before displaying it")]
        public Jai_FactoryWrapper.ERotateType ImageRotateType { get { return _ImageRotateType; } set { _ImageRotateType = value; } }

        /// <summary>
        /// Only stores the flag.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Flip image horizontally")]
        [Description("Flip the image horizontally (mirror) before displaying it.")]
        public bool FlipImageHorizontally { get { return _bFlipImageHorizontally; } set { _bFlipImageHorizontally = value; } }

        /// <summary>
        /// Only stores the flag.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Flip image vertically")]
        [Description("Flip the image vertically (upside-down) before displaying it.")]
        public bool FlipImageVertically { get { return (_bFlipImageVertically); } set { _bFlipImageVertically = value; } }

        /// <summary>
        /// Backed by b_ColorInterpolate rather than an underscore-prefixed field like its
        /// neighbours.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Enable Color Interpolation")]
        [Description("Enable Color Interpolation")]
        public bool EnableColorInterpolation { get { return (b_ColorInterpolate); } set { b_ColorInterpolate = value; } }

        /// <summary>
        /// Only stores the flag; the table itself is in LUT.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("Enable LUT")]
        [Description("Use Lookup-table before image display")]
        public bool EnableLUT { get { return _bEnableLUT; } set { _bEnableLUT = value; } }
        /// <summary>
        /// Browsable(false) hides the table from the grid; get and set simply swap the _LUT value.
        /// </summary>
        [Category("Image Display")]
        [DisplayName("LUT")]
        [Browsable(false)]
        [Description("Lookup-table")]
        public Jai_FactoryWrapper.LUTInfo LUT { get { return _LUT; } set { _LUT = value; } }

        /// <summary>
        /// Read-only; IsBayerCamera, UserName and the Config* getters all branch on this flag.
        /// </summary>
        [Category("Camera information")]
        [DisplayName("Camera connection Open?")]
        [Description("Flag showing if the camera connection has been opened successfully")]
        public bool IsOpen { get { return _IsOpen; } }

        [Category("Camera information")]
        [DisplayName("Camera connection Open as ReadOnly?")]
        [Description("Flag showing if the camera connection has been opened as ReadOnly mode or not")]
        public bool IsReadOnly { get { return (bReadOnly); } }

        /// <summary>
        /// Read-only; returns _ConnectionStatus.
        /// </summary>
        [Category("Camera information")]
        [DisplayName("Camera connection status")]
        [Description("Camera connection status.\nThis status is maintained based on event from the Transport Layer")]
        public Jai_FactoryWrapper.EDeviceConnectionType ConnectionStatus { get { return _ConnectionStatus; } }
        [Category("Image Acquisition")]
        [DisplayName("Image acquisition running?")]
        [Description("Flag showing if the camera is currently streaming images to the PC")]
        public bool IsAcquisitionRunning { get { return _IsAcquisitionRunning; } }

        /// <summary>
        /// Read-only; returns _IsLastFrameAvailable.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Last frame available")]
        [Description("Flag showing if the last received frame is stored so it can be saved later using SaveLastFrame()")]
        public bool IsLastFrameAvailable { get { return _IsLastFrameAvailable; } }

        /// <summary>
        /// Hidden from the grid because reading it allocates and copies a whole image.
        /// </summary>
        [Category("Image Acquisition")]
        [Browsable(false)]
        [DisplayName("Get last frame copy")]
        [Description("Get a copy of the last received frame (after any processing such as transformations and LUT has been applied)")]
        public Jai_FactoryWrapper.ImageInfo LastFrameCopy
        {
            // Copies ImageSize bytes from the unmanaged LastImageInfo buffer into a new managed
            // array and pins it, so the returned ImageBuffer is a raw pointer a native call can
            // use. The copy keeps only one pin at a time: the next read frees the previous pin, so
            // a pointer from an earlier read must not be used after this property is read again.
            get
            {
                // A zero buffer pointer means no frame has been stored; that case skips all
                // copying.
                if (LastImageInfo.ImageBuffer != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.ImageInfo ImageInfoCopy = new Jai_FactoryWrapper.ImageInfo();
                    byte[] t_ImageBytes = new byte[LastImageInfo.ImageSize];
                    // Convert.ToInt32 throws an OverflowException if ImageSize exceeds
                    // int.MaxValue; Marshal.Copy then moves exactly that many bytes.
                    Marshal.Copy(LastImageInfo.ImageBuffer, t_ImageBytes, 0, Convert.ToInt32(LastImageInfo.ImageSize));
                    // A default GCHandle reports IsAllocated as false, so the first read skips
                    // Free; later reads release the previous pinned copy, which a pinned array
                    // would otherwise keep alive.
                    if (LastImageInfoCopyGch.IsAllocated)
                    {
                        LastImageInfoCopyGch.Free();
                    }
                    // Pinning stops the garbage collector from moving the array, so
                    // AddrOfPinnedObject stays valid while the handle is held.
                    LastImageInfoCopyGch = GCHandle.Alloc(t_ImageBytes, GCHandleType.Pinned);
                    ImageInfoCopy.ImageBuffer = LastImageInfoCopyGch.AddrOfPinnedObject();
                    ImageInfoCopy.ImageSize = LastImageInfo.ImageSize;
                    ImageInfoCopy.SizeX = LastImageInfo.SizeX;
                    ImageInfoCopy.SizeY = LastImageInfo.SizeY;
                    ImageInfoCopy.OffsetX = LastImageInfo.OffsetX;
                    ImageInfoCopy.OffsetY = LastImageInfo.OffsetY;
                    ImageInfoCopy.PixelFormat = LastImageInfo.PixelFormat;
                    ImageInfoCopy.BlockID = LastImageInfo.BlockID;
                    return (ImageInfoCopy);
                }
                else
                {
                    // With no stored frame a default ImageInfo is returned, whose ImageBuffer is
                    // IntPtr.Zero; callers test that pointer before use.
                    return (new Jai_FactoryWrapper.ImageInfo());
                }
            }
        }
        /// <summary>
        /// Works like LastFrameCopy but reads LastRawImageInfo and pins through its own handle,
        /// LastRawImageInfoCopyGch, so a processed copy and a raw copy can be held at the same
        /// time.
        /// </summary>
        [Category("Image Acquisition")]
        [Browsable(false)]
        [DisplayName("Get last RAW frame copy")]
        [Description("Get a copy of the last received frame directly from the camera")]
        public Jai_FactoryWrapper.ImageInfo LastRawFrameCopy
        {
            get
            {
                // A zero raw buffer pointer means no raw frame is stored, and a default ImageInfo
                // is returned.
                if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.ImageInfo ImageInfoCopy = new Jai_FactoryWrapper.ImageInfo();
                    byte[] t_ImageBytes = new byte[LastRawImageInfo.ImageSize];
                    Marshal.Copy(LastRawImageInfo.ImageBuffer, t_ImageBytes, 0, Convert.ToInt32(LastRawImageInfo.ImageSize));
                    // Frees only the previous raw copy; the processed copy's handle is left alone.
                    if (LastRawImageInfoCopyGch.IsAllocated)
                    {
                        LastRawImageInfoCopyGch.Free();
                    }
                    LastRawImageInfoCopyGch = GCHandle.Alloc(t_ImageBytes, GCHandleType.Pinned);
                    ImageInfoCopy.ImageBuffer = LastRawImageInfoCopyGch.AddrOfPinnedObject();
                    ImageInfoCopy.ImageSize = LastRawImageInfo.ImageSize;
                    ImageInfoCopy.SizeX = LastRawImageInfo.SizeX;
                    ImageInfoCopy.SizeY = LastRawImageInfo.SizeY;
                    ImageInfoCopy.OffsetX = LastRawImageInfo.OffsetX;
                    ImageInfoCopy.OffsetY = LastRawImageInfo.OffsetY;
                    ImageInfoCopy.PixelFormat = LastRawImageInfo.PixelFormat;
                    ImageInfoCopy.BlockID = LastRawImageInfo.BlockID;
                    return (ImageInfoCopy);
                }
                else
                {
                    return (new Jai_FactoryWrapper.ImageInfo());
                }
            }
        }

        [Category("Camera information")]
        [DisplayName("Bayer color camera?")]
        [Description("Flag showing if the camera is sending images in Bayer format to the PC")]
        public bool IsBayerCamera
        {
            // While the connection is open, reads the PixelFormat node as text and caches whether
            // it names a Bayer format; while closed, it returns the cached value, false by
            // default.
            get
            {
                if (_IsOpen)
                {
                    IntPtr t_Node;
                    Jai_FactoryWrapper.EFactoryError t_error = Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out t_Node);
                    if (t_error == Jai_FactoryWrapper.EFactoryError.Success)
                    {
                        // The builder's capacity, 100, is passed as the buffer length by ref, so
                        // the node read is limited to that size.
                        StringBuilder t_Value = new StringBuilder(100);
                        uint length = Convert.ToUInt32(t_Value.Capacity);

                        t_error = Jai_FactoryWrapper.J_Node_GetValueString(t_Node, false, t_Value, ref length);
                        if (t_error == Jai_FactoryWrapper.EFactoryError.Success)
                        {
                            // ToUpper makes the match case-insensitive: "BayerRG8" becomes
                            // "BAYERRG8" and contains "BAY", giving true, while "Mono8" gives
                            // false.
                            if (t_Value.ToString().ToUpper().Contains("BAY"))
                            {
                                _IsBayerCamera = true;
                            }
                            else
                            {
                                _IsBayerCamera = false;
                            }
                        }
                    }
                    else if (t_error == Jai_FactoryWrapper.EFactoryError.InvalidParameter)
                    {
                        return (_IsBayerCamera);
                    }
                    // Reached with the result of J_Node_GetValueString, or of the lookup for
                    // errors other than InvalidParameter; if the value read does not succeed,
                    // _IsBayerCamera keeps its earlier value.
                    Jai_FactoryWrapper.ThrowFactoryException(t_error);
                }
                return (_IsBayerCamera);
            }
        }

        /// <summary>
        /// Only stores the flag; its Description requires it to be set before StartImageAcquisition
        /// is called.
        /// </summary>
        [Category("Image Acquisition")]
        [DisplayName("Image acquisition start flag")]
        [Description("Flag determining how to start the Image Acquisition. It must be set before calling StartImageAcquisition()")]
        public Jai_FactoryWrapper.EAcqStartFlags AcquisitionStartFlag {get {return(_AcquisitionStartFlag); } set { _AcquisitionStartFlag = value; } }

        #region Camera Information

        /// <summary>
        /// Read-only; returns _CameraID.
        /// </summary>
        [Category("Camera information")]
        [DisplayName("Unique camera ID")]
        [Description("Unique camera ID obtained using the J_Factory_GetCameraIDByIndex()")]
        public string CameraID { get { return _CameraID; } }
        [Category("Camera information")]
        [DisplayName("Camera manufacturer?")]
        [Description("Manufacturer Name obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string Manufacturer { get { return _Manufacturer; } }
        [Category("Camera information")]
        [DisplayName("Camera model")]
        [Description("Model Name obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string ModelName { get { return _ModelName; } }
        [Category("Camera information")]
        [DisplayName("Device Class")]
        [Description("GigE Vision Device Class. This indicated the streaming capabilities of the device introduced in GigE Vision 1.2")]
        public EDeviceClass DeviceClass { get { return _DeviceClass; } }
        [Category("Camera information")]
        [DisplayName("IP address")]
        [Description("IP Address obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string IPAddress { get { return _IPAddress; } }
        [Category("Camera information")]
        [DisplayName("MAC address")]
        [Description("MAC address obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string MACAddress { get { return _MACAddress; } }
        /// <summary>
        /// While open, reads the DeviceUserID node through GetNodeValue; a null result returns the
        /// cached name, and any other result replaces _UserName before it is returned. While
        /// closed, the cached name is returned unchanged.
        /// </summary>
        [Category("Camera information")]
        [DisplayName("User-defined name")]
        [Description("Used-defined Name obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string UserName { get { if (IsOpen) { object t_obj = GetNodeValue("DeviceUserID"); if(t_obj == null) { return(_UserName); } string t_name = t_obj.ToString(); if (t_name != null) { _UserName = t_name; } } return (_UserName); } }
        [Category("Camera information")]
        [DisplayName("Serial number")]
        [Description("Serial Number obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string SerialNumber { get { return _SerialNumber; } }
        [Category("Camera information")]
        [DisplayName("Network interface ID")]
        [Description("Interface ID obtained using the J_Factory_GetCameraInfo(). The camera does not need to be opened.")]
        public string InterfaceID { get { return _InterfaceID; } }
        [Category("Camera information")]
        [DisplayName("Driver type")]
        [Description("Drivertype derived from the InterfaceID (For instance SocketDriver or FilterDriver)")]
        public CFactory.EDriverType DriverType { get { return _DriverType; } }
        [Category("Camera information")]
        [DisplayName("Data stream count")]
        [Description("Number of Data Streams available for the camera")]
        public uint NumOfDataStreams { get { return _NumOfDataStreams; } }

        #endregion

        #region Configuration File Information

        /// <summary>
        /// Each Config* getter returns the literal "Camera Connection Not Open" while _IsOpen is
        /// false, so a stale value from an earlier connection is never shown.
        /// </summary>
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Camera model")]
        [Description("Model Name read from the Configuration file (XML-file).")]
        public string ConfigModelName { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigModelName); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Camera vendor")]
        [Description("Vendor Name read from the Configuration file (XML-file)")]
        public string ConfigVendorName { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigVendorName); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Tooltip")]
        [Description("Tooltip read from the Configuration file (XML-file)")]
        public string ConfigToolTip { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigToolTip); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Standard name space")]
        [Description("Standard Name Space read from the Configuration file (XML-file)")]
        public string ConfigStandardNameSpace { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigStandardNameSpace); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("GenApi version")]
        [Description("GenApi Version read from the Configuration file (XML-file)")]
        public string ConfigGenApiVersion { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigGenApiVersion); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("GenICam schema version")]
        [Description("GenICam Schema Version read from the Configuration file (XML-file)")]
        public string ConfigSchemaVersion { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigSchemaVersion); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Device version")]
        [Description("Camera Device Version read from the Configuration file (XML-file)")]
        public string ConfigDeviceVersion { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigDeviceVersion); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Product GUID")]
        [Description("Unique Product GUID read from the Configuration file (XML-file). This GUID string will be uniquely identifying the camera product type")]
        public string ConfigProductGuid { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigProductGuid); } }
        [Category("Camera configuration information (from XML-file)")]
        [DisplayName("Version GUID")]
        [Description("Configuration File Version GUID read from the Configuration file (XML-file). This GUID string will be uniquely identifying the Configuration File Version")]
        public string ConfigVersionGuid { get { if (!_IsOpen) return ("Camera Connection Not Open"); else return (_ConfigVersionGuid); } }

        #endregion


        #endregion
        #region Private Variables

        /// <summary>
        /// Backing fields for the mouse options; both start false, matching a window with neither
        /// feature turned on.
        /// </summary>
        private bool _EnableMouseZoom = false;
        private bool _EnableMouseCursorDisplay = false;

        bool _bRotateImage = false;

        bool _bFlipImageHorizontally = false;
        bool _bFlipImageVertically = false;

        bool _bEnableLUT = false;
        /// <summary>
        /// Starts as a newly constructed LUTInfo, so the LUT getter has a value before any table is
        /// assigned.
        /// </summary>
        Jai_FactoryWrapper.LUTInfo _LUT = new Jai_FactoryWrapper.LUTInfo();
        private bool _IsAcquisitionStartedInCamera = false;

        /// <summary>
        /// Counter starting at 0.
        /// </summary>
        private uint _AcquisitionCount = 0;

        private string m_ScriptErrorString;
        #endregion
        #region Private Delegates

        /// <summary>
        /// Delegate-typed fields kept on the instance, next to the backing stores of the public
        /// events.
        /// </summary>
        private Jai_FactoryWrapper.NodeChangeDelegate myNodeChangeDelegate;
        private Jai_FactoryWrapper.ImageViewWindowCallBack myViewWindowEventDelegate;

        /// <summary>
        /// Backing stores for the public events above; they are changed only through the
        /// synchronized add and remove accessors in this file.
        /// </summary>
        private Jai_FactoryWrapper.ImageCallBack m_NewImageDelegate;
        private ImageViewWindowDelegate m_ViewWindowEventDelegate;
        private Jai_FactoryWrapper.ConnectionStatusCallBack m_NewConnectionStatusDelegate;

        private Jai_FactoryWrapper.GEVEventCallBack m_GEVEventDelegate;
        private Jai_FactoryWrapper.NodeEventCallBack m_NodeEventDelegate;

        private AsyncImageRecordingDoneHandler m_AsyncImageRecordingDoneEvent;

        #endregion
        #region Variables

        /// <summary>
        /// GCHandle is a struct whose default is unallocated; the two Copy handles are freed and
        /// re-pinned on each read of LastFrameCopy and LastRawFrameCopy.
        /// </summary>
        GCHandle LastImageInfoGch;
        GCHandle LastImageInfoCopyGch;

        /// <summary>
        /// The raw-image counterparts of the two handles above, kept apart so raw and processed
        /// pins are released independently.
        /// </summary>
        GCHandle LastRawImageInfoGch;
        GCHandle LastRawImageInfoCopyGch;

        /// <summary>
        /// Starts false.
        /// </summary>
        private bool SaveNextImage = false;

        /// <summary>
        /// Backs IsLastFrameAvailable and starts false, so no frame is reported before one is
        /// stored.
        /// </summary>
        private bool _IsLastFrameAvailable = false;
        private bool _IsAcquisitionRunning = false;


        /// <summary>
        /// Backs IsOpen; it starts false, so node-reading getters return cached values and Config*
        /// getters return the placeholder until it is set.
        /// </summary>
        private bool _IsOpen = false;
        /// <summary>
        /// Backs IsReadOnly.
        /// </summary>
        private bool bReadOnly = false;

        private int AWB_XOffset;
        private int AWB_YOffset;
        private int AWB_Width;
        private int AWB_Height;


        #region Images Per Second Variables

        /// <summary>
        /// Both rates start at 0.0 and are exposed read-only.
        /// </summary>
        double _FramesPerSecond = 0.0;
        double _FramesDisplayedPerSecond = 0.0;

        #endregion

        #region Last Image Information Variables

        /// <summary>
        /// Last-image snapshot fields, all 0 until an image is recorded, so the matching getters
        /// report zeros before the first frame.
        /// </summary>
        private uint _ImageSize = 0;
        private uint _SizeX = 0;
        private uint _SizeY = 0;
        private uint _OffsetX = 0;
        private uint _OffsetY = 0;
        private UInt64 _TimeStamp = 0;
        private UInt32 _BlockId = 0;
        /// <summary>
        /// Left at 0 until set; that zero is what makes TimeStampMs fall back to raw ticks.
        /// </summary>
        private UInt64 _TickFrequency = 0;

        private uint _MissingPackets = 0;
        /// <summary>
        /// A 64-bit unsigned counter, exposed with a setter so it can be reset.
        /// </summary>
        private UInt64 _FrameCounter = 0;
        private uint _TotalMissingPackets = 0;


        #endregion



        #region Camera Information Variables

        /// <summary>
        /// Cached Bayer flag returned by IsBayerCamera when the node cannot be read or the
        /// connection is closed.
        /// </summary>
        private bool _IsBayerCamera = false;


        /// <summary>
        /// Starts as Invalid, which DeviceClass reports until a real class is stored.
        /// </summary>
        CCamera.EDeviceClass _DeviceClass = CCamera.EDeviceClass.Invalid;
        /// <summary>
        /// Starts at 0; NumOfDataStreams reports it read-only.
        /// </summary>
        private uint _NumOfDataStreams = 0;

        #endregion

        #region Image Recording Variables

        /// <summary>
        /// Recording state and counters; the running flag starts false and the counts start at 0,
        /// with _TotalRecordedImageCount taking the int default of 0.
        /// </summary>
        private bool _ImageRecordingRunning = false;
        private int _ImagesToBeRecordedCount = 0;
        private int _TotalRecordedImageCount;

        /// <summary>
        /// Two skip counters starting at 0.
        /// </summary>
        private int _ImagesSkipCount = 0;
        private int _ImagesSkippedCount = 0;

        /// <summary>
        /// Recording mode defaults to List.
        /// </summary>
        private AsyncImageRecordingMode _AsyncImageRecordingMode = AsyncImageRecordingMode.List;

        

        #endregion

        #region Color Interpolation Variables

        /// <summary>
        /// Default color interpolation algorithm, RI.
        /// </summary>
        Jai_FactoryWrapper.EColorInterpolationAlgorithm myColorInterpolationAlgorithm = Jai_FactoryWrapper.EColorInterpolationAlgorithm.RI;

        #endregion

        /// <summary>
        /// Backing field for Tag; starts null.
        /// </summary>
        private object _Tag = null;



#endregion
    }

}
