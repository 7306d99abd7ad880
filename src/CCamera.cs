/*
 * Wraps one camera of the native Jai_FactoryWrapper API: it reads the camera's identity, opens it,
 * reports live data-stream statistics and turns raw frame counts into per-second rates. The
 * constructor queries the factory by camera ID for the identification strings and picks a driver
 * type from the interface ID, but opens nothing. Open then gets CameraHandle, reads the
 * configuration strings, detects a Bayer pixel format, reads the stream count and two device
 * registers, registers node-change callbacks, marks the camera connected and starts the connection
 * and GEV event threads. The stream-info properties ask the driver again on every read and return
 * false or zero while StreamHandle is zero. A timer callback turns the frame counters into rates
 * under a lock on the timer object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Drawing;
using System.ComponentModel;

using System.Timers;
using System.IO;

namespace SyviRel
{

    public partial class CCamera
    {
        #region Camera Identification

        /// <summary>
        /// Set only in the constructor, from its cameraID argument.
        /// </summary>
        private string _CameraID = "";

        /// <summary>
        /// The identification strings below are each filled once in the constructor by their own
        /// J_Factory_GetCameraInfo query.
        /// </summary>
        private string _Manufacturer = "";

        private string _ModelName = "";

        private string _IPAddress = "";

        /// <summary>
        /// Open also uses this value to build the file name of the stored RGB settings for Bayer
        /// cameras.
        /// </summary>
        private string _MACAddress = "";

        private string _UserName = "";

        private string _SerialNumber = "";

        /// <summary>
        /// The constructor searches this text for a driver marker to choose _DriverType.
        /// </summary>
        private string _InterfaceID = "";

        /// <summary>
        /// Stays Undefined when the interface ID contains neither the "FD::" nor the "SD::" marker.
        /// </summary>
        private CFactory.EDriverType _DriverType = CFactory.EDriverType.Undefined;

        #endregion

        #region Frame Rate Counting

        /// <summary>
        /// The constructor sets a 500 ms interval and leaves the timer disabled, so OnTimedEvent
        /// runs only after other code enables it.
        /// </summary>
        private System.Timers.Timer myFrameCounterTimer = new System.Timers.Timer();

        /// <summary>
        /// Each AverageCounter gets one interval's frame count in Update, and OnTimedEvent scales
        /// the result to a per-second rate.
        /// </summary>
        private AverageCounter myAverageCounter = new AverageCounter(10);
        private AverageCounter myAverageDisplayCounter = new AverageCounter(10);

        /// <summary>
        /// The first tick only zeroes the counters, so frames counted before the timer started are
        /// not treated as one full interval.
        /// </summary>
        private bool SkipFirst = true;

        /// <summary>
        /// With the default 500 ms interval, Update returning 15 gives 15 * 1000 / 500 = 30 frames
        /// per second. System.Timers.Timer raises Elapsed on a thread-pool thread unless a
        /// SynchronizingObject is set, so this can run at the same time as the code that increments
        /// the counters.
        /// </summary>
        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            if (SkipFirst)
            {
                FramesCounted = 0;
                FramesDisplayed = 0;
                SkipFirst = false;
            }
            else
            {
                // Locking the timer object makes each rate computation and counter reset one step
                // for any other code that locks the same object.
                lock (myFrameCounterTimer)
                {
                    _FramesPerSecond = myAverageCounter.Update(FramesCounted) * 1000.0 / myFrameCounterTimer.Interval;
                    // The count is reset right after it is used, so every tick measures only the
                    // frames from its own interval.
                    FramesCounted = 0;

                    // Displayed frames go through their own AverageCounter, so the display rate
                    // can be lower than the acquisition rate when frames are not shown.
                    _FramesDisplayedPerSecond = myAverageDisplayCounter.Update(FramesDisplayed) * 1000.0 / myFrameCounterTimer.Interval;
                    FramesDisplayed = 0;
                }
            }
        }

        #endregion

        #region ImageInfo related

        Jai_FactoryWrapper.ImageInfo ConvertedImageInfo = new Jai_FactoryWrapper.ImageInfo();

        Jai_FactoryWrapper.ImageInfo LastImageInfo = new Jai_FactoryWrapper.ImageInfo();

        Jai_FactoryWrapper.ImageInfo LastRawImageInfo = new Jai_FactoryWrapper.ImageInfo();

        bool b_ColorInterpolate = true;

        /// <summary>
        /// A GCHandle keeps its target object alive and in place until Free is called. This handle
        /// list and the IntPtr list are separate collections, and whoever adds to one must keep the
        /// other in step.
        /// </summary>
        List<GCHandle> AcqBufferList = new List<GCHandle>();
        List<IntPtr> AcqBufferIDList = new List<IntPtr>();

        #endregion

        //EventWaitHandle constructor sets it instantly non-signaled.
        EventWaitHandle StreamEvent = new ManualResetEvent(false);
        /// <summary>
        /// These AutoResetEvents return to non-signaled after releasing one waiter, unlike the
        /// ManualResetEvent above, which stays signaled until it is reset.
        /// </summary>
        AutoResetEvent ConnectionEvent = new AutoResetEvent(false);
        AutoResetEvent GEVEventEvent = new AutoResetEvent(false);

        object displayLock = new object();
        IntPtr _ChildWindowHandle = IntPtr.Zero;

        #region Connection Management

        /// <summary>
        /// Open sets this to Connected just before it starts the connection-status thread.
        /// </summary>
        Jai_FactoryWrapper.EDeviceConnectionType _ConnectionStatus =
            Jai_FactoryWrapper.EDeviceConnectionType.Disconnected;

        #endregion

        /// <summary>
        /// The acquisition start flag defaults to NEXT_IMAGE until other code changes it.
        /// </summary>
        Jai_FactoryWrapper.EAcqStartFlags _AcquisitionStartFlag =
            Jai_FactoryWrapper.EAcqStartFlags.NEXT_IMAGE;

        #region Image Recording Management

        /// <summary>
        /// Recorded images and the GCHandles that go with them are kept in two lists.
        /// _RecordedImagesLock is the shared object for locking around them.
        /// </summary>
        List<Jai_FactoryWrapper.ImageInfo> _RecordedImageList = new List<Jai_FactoryWrapper.ImageInfo>();
        List<GCHandle> _RecordedImageListGCHandles = new List<GCHandle>();
        object _RecordedImagesLock = new object();

        #endregion

        #region "Live Video Window Management"
        Jai_FactoryWrapper.RECT frameWindowReadFromVL = new Jai_FactoryWrapper.RECT(0, 0, 0, 0);

        /// <summary>
        /// Both zoom ratios start at 100.
        /// </summary>
        double ZoomRatioX = 100;
        double ZoomRatioY = 100;

        Jai_FactoryWrapper.POINT ImageOffset = new Jai_FactoryWrapper.POINT(0, 0);

        Size AcquisitionSize = new Size();
        #endregion

        /// <summary>
        /// Starts with default settings. Open replaces them from a per-camera XML file when the
        /// camera is detected as Bayer.
        /// </summary>
        private RGBSettings rgbSetting = new RGBSettings();

        #region Native Handles

        /// <summary>
        /// A zero handle means the object has not been acquired. J_Camera_Open writes CameraHandle,
        /// and the stream-info properties check StreamHandle before they query anything.
        /// </summary>
        public IntPtr FactoryHandle = IntPtr.Zero;
        public IntPtr CameraHandle = IntPtr.Zero;
        public IntPtr StreamHandle = IntPtr.Zero;
        public IntPtr WindowHandle = IntPtr.Zero;

        #endregion

        #region Properties

        private bool _StretchLiveVideo = true;

        private bool _RestoreLiveVideoWindow = true;
        private Rectangle _LiveVideoWindowRectangle = new Rectangle(0, 0, 0, 0);

        private bool _SkipImageDisplayWhenBusy = true;

        /// <summary>
        /// Images are rotated 180 degrees unless this is changed.
        /// </summary>
        private Jai_FactoryWrapper.ERotateType _ImageRotateType =
            Jai_FactoryWrapper.ERotateType.Rotate180Deg;


        /// <summary>
        /// The System.ComponentModel attributes set how a PropertyGrid labels and groups this
        /// property. The accessors only pass the value through to myColorInterpolationAlgorithm,
        /// with no checks.
        /// </summary>
        [DescriptionAttribute("Select Bayer Color Interpolation Algorithm to be used for Image Display and Image Save")]
        [DisplayName("Color Interpolation Algorithm")]
        [CategoryAttribute("Image Display")]
        public Jai_FactoryWrapper.EColorInterpolationAlgorithm ColorInterpolationAlgorithm
        {
            get
            {
                return myColorInterpolationAlgorithm;
            }
            set
            {
                myColorInterpolationAlgorithm = value;
            }
        }

        /// <summary>
        /// Only stores the count. Nothing in this part starts or stops acquisition from it.
        /// </summary>
        [DescriptionAttribute("Number of frames to capture before automatic stop of acquisition")]

        [CategoryAttribute("Image Acquisition")]
        [DisplayName("Number of frames to be captured")]
        public UInt32 AcquisitionCount
        {
            get { return _AcquisitionCount; }
            set { _AcquisitionCount = value; }
        }


        /// <summary>
        /// Defaults to true. The setter only stores the flag, so a change reaches the driver only
        /// if other code reads it when it configures the stream.
        /// </summary>
        [CategoryAttribute("Image Acquisition")]
        [DisplayName("Enable packet-resend?")]
        [DescriptionAttribute("Enable Image Packet Resend")]
        public bool EnablePacketResend
        {
            get { return _EnablePacketResend; }
            set { _EnablePacketResend = value; }
        }
        private bool _EnablePacketResend = true;

        /// <summary>
        /// Defaults to true. Like EnablePacketResend, the value is just stored here.
        /// </summary>
        [DisplayName("Pass corrupt frames from driver?")]
        [DescriptionAttribute("Pass Corrupt Frames from Driver")]

        [CategoryAttribute("Image Acquisition")]
        public bool PassCorruptFrames
        {
            get
            {
                return _PassCorruptFrames;
            }
            set
            {
                _PassCorruptFrames = value;
            }
        }
        private bool _PassCorruptFrames = true;

        /// <summary>
        /// Asks the driver every time it is read instead of caching. The error code goes to
        /// ThrowFactoryException before the struct field is read, and the same size of 8 is passed
        /// for every stream query in this region.
        /// </summary>
        [DescriptionAttribute("This flag indicates if the acquisition engine is currently running?")]
        [CategoryAttribute("Data Stream Info")]
        [DisplayName("Data stream grabbing?")]
        public bool IsGrabbing
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.ISGRABBING, ref myStreamInfo, ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.IsGrabbing;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Uses the same query pattern as IsGrabbing with the NUMBER_OF_FRAMES_DELIVERED command.
        /// It returns 0 when no stream handle exists, which cannot be told apart from a stream that
        /// has delivered nothing.
        /// </summary>
        [DisplayName("Number of frames delivered")]
        [CategoryAttribute("Data Stream Info")]
        [DescriptionAttribute("This is the number of acquired frames since the last acquisition start.")]
        public UInt64 NumFramesDelivered
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_DELIVERED, ref myStreamInfo,
                        ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.NumOfFramesDelivered;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Reads the count of frames lost to queue under-run from the live stream, or 0 without a
        /// stream.
        /// </summary>
        [DescriptionAttribute("This is the number of lost frames due to a queue under-run. If the application is not emptying the acquisition queue as fast as the queue gets filled then the newly acquired frames will be dropped and this value will be increased by 1.")]
        [CategoryAttribute("Data Stream Info")]
        [DisplayName("Number of frames lost")]
        public UInt64 NumFramesLost
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_LOST_QUEUE_UNDERRUN,
                        ref myStreamInfo, ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.NumOfFramesLostQueueUnderrun;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gives the stream's announced-buffer count, read fresh on each access. It is 0 when
        /// StreamHandle is zero.
        /// </summary>
        [CategoryAttribute("Data Stream Info")]

        [DisplayName("Number of buffers announced")]
        [DescriptionAttribute("This is the number of frame buffers that have been announced to the acquisition engine using J_DataStream_AnnounceBuffer(). This will be the maximum number of frame buffers in the system at any point in time.")]
        public UInt64 NumBuffersAnnounced
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_ANNOUNCED,
                        ref myStreamInfo, ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.NumOfBuffersAnnounced;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gives the current number of buffers in the acquisition queue. Being a live count, it can
        /// change between two reads.
        /// </summary>
        [DisplayName("Number of frames queued")]
        [DescriptionAttribute("This is the number of frame buffers available and ready for image acquisition. When a new frame is acquired then it will be moved from this queue into the delivery queue and this value will be decreased by 1. The application can return the frame buffer to this queue using J_DataStream_QueueBuffer() after handling the new image delivery.")]
        [CategoryAttribute("Data Stream Info")]
        public UInt64 NumFramesQueued
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_QUEUED, ref myStreamInfo,
                        ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.NumOfFramesQueued;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gives the live count of frames in the delivery queue, or 0 without a stream.
        /// </summary>
        [DisplayName("Number of frames awaiting delivery")]
        [DescriptionAttribute("This is the number of frames that have been put into the delivery queue and are ready to be read and processed by the application. When the application gets the image using J_Event_GetData() then the frame buffer will automatically be removed from this delivery queue and the application then have to manually call J_DataStream_QueueBuffer() to return the buffer to the acquisition queue again.")]
        [CategoryAttribute("Data Stream Info")]
        public UInt64 NumFramesAwaitingDelivery
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_AWAIT_DELIVERY, ref myStreamInfo,
                        ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.NumOfFramesAwaitingDelivery;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Queries the driver for frames delivered with missing packets, using the wrapper's enum
        /// member as it is spelled there.
        /// </summary>
        [DescriptionAttribute("This is the number of frames which have been added to the delivery queue despite the fact that they are missing one or more packets. This will only happen if the EDataStreamParamCmd.PassCorruptFrames parameter has been set to true using J_DataStream_SetStreamParam().")]
        [CategoryAttribute("Data Stream Info")]
        [DisplayName("Number of frames corrupt on delivery")]
        public UInt64 NumFramesCorruptOnDelivery
        {
            get
            {
                if (StreamHandle != IntPtr.Zero)
                {
                    Jai_FactoryWrapper.StreamInfoStruct myStreamInfo = new Jai_FactoryWrapper.StreamInfoStruct();
                    UInt32 infoSize = 8;

                    Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_DataStream_GetStreamInfo(StreamHandle,
                        Jai_FactoryWrapper.EStreamInfoCmd.NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY,
                         ref myStreamInfo, ref infoSize);

                    Jai_FactoryWrapper.ThrowFactoryException(err);

                    return myStreamInfo.NumOfFramesCorruptOnDelivery;
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// This and the next four properties are read-only views of recording state that only other
        /// code sets. They have no setters, so a PropertyGrid shows them as read-only.
        /// </summary>
        [DescriptionAttribute("Number of frames to be skipped during the Asynchronous Image Recording")]
        [DisplayName("Skip Count")]
        [CategoryAttribute("Asynchronous Image Recording")]
        public int AsyncImageRecordingSkipCount
        {
            get
            {
                return _ImagesSkipCount;
            }
        }

        [CategoryAttribute("Asynchronous Image Recording")]
        [DisplayName("Recording Count")]
        [DescriptionAttribute("Number of Images to be recorded using the StartAsyncImageRecording() method")]
        public int AsyncImageRecordingCount
        {
            get
            {
                return _ImagesToBeRecordedCount;
            }
        }

        [DescriptionAttribute("Total number of images already recorded using the StartAsyncImageRecording() method")]
        [CategoryAttribute("Asynchronous Image Recording")]
        [DisplayName("Total Recorded Count")]
        public int TotalAsyncImagesRecordedCount
        {
            get
            {
                return _TotalRecordedImageCount;
            }
        }

        [DisplayName("Is Recording Running?")]
        [DescriptionAttribute("Flag that is true if the Asynchronous Image Recording is running?")]
        [CategoryAttribute("Asynchronous Image Recording")]
        public bool IsAsyncImageRecordingRunning
        {
            get
            {
                return _ImageRecordingRunning;
            }
        }

        [CategoryAttribute("Asynchronous Image Recording")]
        [DescriptionAttribute("Asynchronous Image Recording Mode")]
        [DisplayName("Recording Mode")]
        public AsyncImageRecordingMode GetAsyncImageRecordingMode
        {
            get
            {
                return _AsyncImageRecordingMode;
            }
        }

        #endregion

        #region "JAI_FactoryWrapper.CameraConfigurationInfo Related"

        /// <summary>
        /// These configuration strings start empty. Open fills them in order and stops at the first
        /// query that fails, so the later ones can stay empty.
        /// </summary>
        string _ConfigModelName = "";

        string _ConfigVendorName = "";

        string _ConfigToolTip = "";

        string _ConfigStandardNameSpace = "";

        string _ConfigGenApiVersion = "";

        string _ConfigSchemaVersion = "";

        string _ConfigDeviceVersion = "";

        string _ConfigProductGuid = "";

        string _ConfigVersionGuid = "";

        #endregion

        /// <summary>
        /// Holds one CNode for each node that has an event ID and a registered change callback.
        /// ClearNodeEventList unregisters them before the list is emptied.
        /// </summary>
        private List<CNode> _NodeEventList = new List<CNode>();

        /// <summary>
        /// The factory handle is stored and each camera-info query throws through
        /// ThrowFactoryException on failure, so a failing query stops construction. The camera
        /// itself is not opened here.
        /// </summary>
        public CCamera(IntPtr factoryHandle, string cameraID)
        {
            FactoryHandle = factoryHandle;

            _CameraID = cameraID;

            myFrameCounterTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            myFrameCounterTimer.Interval = 500;
            myFrameCounterTimer.Enabled = false;
            GC.KeepAlive(myFrameCounterTimer);

            // One 512-character buffer is reused for all seven queries.
            StringBuilder stringValue = new StringBuilder(512);

            // is_size is passed by ref, so the call can change it. It is set back to the buffer
            // capacity before every query.
            uint is_size = (uint)stringValue.Capacity;

            //Manufacturer
            Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.Manufacturer, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _Manufacturer = stringValue.ToString();

            //Model Name
            is_size = (uint)stringValue.Capacity;

            err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.ModelName, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _ModelName = stringValue.ToString();

            //IP Address
            is_size = (uint)stringValue.Capacity;

            err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.IPAddress, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _IPAddress = stringValue.ToString();

            //MAC Address
            is_size = (uint)stringValue.Capacity;

            err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.MACAddress, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _MACAddress = stringValue.ToString();

            //User Name
            is_size = (uint)stringValue.Capacity;

            err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.UserName, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _UserName = stringValue.ToString();

            //Serial No
            is_size = (uint)stringValue.Capacity;

            err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.SerialNumber, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _SerialNumber = stringValue.ToString();

            //Interface ID
            is_size = (uint)stringValue.Capacity;

            err = Jai_FactoryWrapper.J_Factory_GetCameraInfo(factoryHandle,
                CameraID, Jai_FactoryWrapper.ECameraInfoType.InterfaceID, stringValue, ref is_size);

            Jai_FactoryWrapper.ThrowFactoryException(err);

            _InterfaceID = stringValue.ToString();

            // An interface ID containing "FD::" gives FilterDriver. Because that test comes first,
            // an ID containing both markers also gives FilterDriver.
            if (InterfaceID.Contains("FD::"))
            {
                _DriverType = CFactory.EDriverType.FilterDriver;
            }
            else if (InterfaceID.Contains("SD::"))
            {
                _DriverType = CFactory.EDriverType.SocketDriver;
            }

             // The callback delegate is kept in a field, so the same instance stays referenced by
             // this object whenever it is handed to native code.
             myViewWindowEventDelegate = new Jai_FactoryWrapper.ImageViewWindowCallBack(ViewWindowCallBackFunc);
        }

        #region "Native function related"

        /// <summary>
        /// Runs on the finalizer thread. It closes the camera if it is still open, frees the
        /// last-image GCHandles only if they are allocated, and clears Tag.
        /// </summary>
        ~CCamera()
        {
            if (_IsOpen)
            {
                Close();
            }//endif closebeforeexit

            //free the handle for last image info.
            if (LastImageInfoGch.IsAllocated)
            {
                LastImageInfoGch.Free();
            }

            if (LastImageInfoCopyGch.IsAllocated)
            {
                LastImageInfoCopyGch.Free();
            }

            Tag = IntPtr.Zero;
        }

        /// <summary>
        /// Calling Open on an open camera returns Success without doing anything. _IsOpen is set
        /// before the configuration reads, so an early error return still leaves the object marked
        /// open with CameraHandle set.
        /// </summary>
        public Jai_FactoryWrapper.EFactoryError Open()
        {
            if (_IsOpen)
            {
                return Jai_FactoryWrapper.EFactoryError.Success;
            }

            Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_Camera_Open(FactoryHandle,
                CameraID, out CameraHandle);

            if (err == Jai_FactoryWrapper.EFactoryError.Success)
            {
                bReadOnly = false;
                // A 100-character buffer is used for configuration strings. BufferSize is reset to
                // its capacity before each query because the call passes it by ref.
                StringBuilder InfoStringBuffer = new StringBuilder(100);
                uint BufferSize = (uint)InfoStringBuffer.Capacity;

                _IsOpen = true;



                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.ModelName, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigModelName = InfoStringBuffer.ToString();


                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.VendorName, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigVendorName = InfoStringBuffer.ToString();



                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.ToolTip, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigToolTip = InfoStringBuffer.ToString();


                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.StandardNameSpace, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigStandardNameSpace = InfoStringBuffer.ToString();


                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.GenApiVersion, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigGenApiVersion = InfoStringBuffer.ToString();



                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.SchemaVersion, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigSchemaVersion = InfoStringBuffer.ToString();



                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.DeviceVersion, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigDeviceVersion = InfoStringBuffer.ToString();




                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.ProductGuid, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigProductGuid = InfoStringBuffer.ToString();


                BufferSize = (uint)InfoStringBuffer.Capacity;
                err = Jai_FactoryWrapper.J_Camera_GetConfigInfo(CameraHandle,
                     Jai_FactoryWrapper.EConfInfoType.VersionGuid, InfoStringBuffer, ref BufferSize);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                _ConfigVersionGuid = InfoStringBuffer.ToString();


                // There are three outcomes. On success, the pixel format text is upper-cased and
                // searched for "BAY", so a value such as "BayerRG8" marks a Bayer camera.
                // InvalidParameter marks the camera non-Bayer. Any other error ends Open. If the
                // node exists but its string cannot be read, _IsBayerCamera keeps its previous
                // value and Open goes on.
                err = Jai_FactoryWrapper.J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out IntPtr myNodeHandle);

                if (err == Jai_FactoryWrapper.EFactoryError.Success)
                {
                    BufferSize = (uint)InfoStringBuffer.Capacity;

                    err = Jai_FactoryWrapper.J_Node_GetValueString(myNodeHandle, false,
                        InfoStringBuffer, ref BufferSize);

                    if (err == Jai_FactoryWrapper.EFactoryError.Success)
                    {
                        if (InfoStringBuffer.ToString().ToUpper().Contains("BAY"))
                        {
                            _IsBayerCamera = true;
                        }
                        else
                        {
                            _IsBayerCamera = false;
                        }
                    }
                }
                else if (err == Jai_FactoryWrapper.EFactoryError.InvalidParameter)
                {
                    _IsBayerCamera = false;
                }
                else
                {
                    return err;
                }

                if (_IsBayerCamera)
                {
                    //Load RGB settings that maybe stored earlier
                    RGBSettings.LoadSettings(ref rgbSetting,
                        System.Environment.GetEnvironmentVariable("JAI_SDK_DATA") + "\\" + "RGB_" + _MACAddress + ".xml");
                }

                // A failure here ends Open before the register reads and before callbacks or
                // threads are set up.
                err = Jai_FactoryWrapper.J_Camera_GetNumOfDataStreams(CameraHandle, ref _NumOfDataStreams);

                if (err != Jai_FactoryWrapper.EFactoryError.Success)
                {
                    return err;
                }

                //Get Device Tick Frequency - required for Chunk Data
                Byte[] FreqBytes = new Byte[8];
                // The byte array is pinned so the native read can write to its fixed address. The
                // handle is freed whether or not the read succeeds.
                GCHandle FreqHandle =
                    GCHandle.Alloc(FreqBytes, GCHandleType.Pinned);
                IntPtr FreqData = FreqHandle.AddrOfPinnedObject();
                UInt32 readLength = 8;

                if (Jai_FactoryWrapper.J_Camera_ReadData(CameraHandle,
                    0x093C,
                    FreqData, ref readLength) == Jai_FactoryWrapper.EFactoryError.Success)
                {
                    // Marshal.ReadInt64 reads in host order, and HostToNetworkOrder reverses the
                    // bytes on a little-endian host, so the register bytes are read as big-endian.
                    // A result with the top bit set is a negative long, and Convert.ToUInt64
                    // throws OverflowException for it. If the read fails, _TickFrequency keeps its
                    // previous value.
                    _TickFrequency = Convert.ToUInt64(
                        System.Net.IPAddress.HostToNetworkOrder(
                        Marshal.ReadInt64(FreqData))
                        );
                }

                FreqHandle.Free();

                Byte[] DeviceClassBytes = new Byte[4];
                // This is the same pinning pattern with a 4-byte buffer. _DeviceClass changes only
                // when the read succeeds.
                GCHandle DeviceClassHandle =
                    GCHandle.Alloc(DeviceClassBytes, GCHandleType.Pinned);
                IntPtr DeviceClassData = DeviceClassHandle.AddrOfPinnedObject();
                readLength = 4;

                if (Jai_FactoryWrapper.J_Camera_ReadData(CameraHandle,
                    0x0004,
                    DeviceClassData, ref readLength) == Jai_FactoryWrapper.EFactoryError.Success)
                {
                    int deviceClass = System.Net.IPAddress.HostToNetworkOrder(Marshal.ReadInt32(DeviceClassData));

                    // Only bits 1 and 2 of the register are kept. Shifting right by one maps them
                    // onto EDeviceClass, so a raw value of 0x04 gives 2, Transceiver. A result of
                    // 3 is Peripheral.
                    const int DEVICE_CLASS_MASK = 0x06;

                    deviceClass &= DEVICE_CLASS_MASK;
                    deviceClass >>= 1;

                    _DeviceClass = (EDeviceClass)deviceClass;
                }

                // Freed only after the masked value has been copied into _DeviceClass, because
                // nothing may read through DeviceClassData once the handle is released.
                DeviceClassHandle.Free();

                // Node callbacks are registered before the status becomes Connected and before the
                // connection and GEV event threads start.
                CreateNodeEventList();

                _ConnectionStatus = Jai_FactoryWrapper.EDeviceConnectionType.Connected;

                CreateConnectionStatusThread();

                CreateGEVEventThread();

                // Loading the frame window is the last step, reached only when every earlier query
                // has succeeded.
                LoadFrameWindow();
            }//endif successopen

            return err;
        }

        #endregion

        #region "Node Event Related"

        /// <summary>
        /// Walks every node by index and keeps those whose event ID is non-empty. Each kept node is
        /// wrapped in a CNode and registered with one shared change delegate. The existing list is
        /// cleared first, so its callbacks are removed before the list is rebuilt.
        /// </summary>
        private void CreateNodeEventList()
        {
            ClearNodeEventList();

            UInt32 no_of_nodes = 0;

            Jai_FactoryWrapper.EFactoryError err = Jai_FactoryWrapper.J_Camera_GetNumOfNodes(CameraHandle, ref no_of_nodes);

            // When the node count is zero, the list is left empty and no delegate is created.
            if (no_of_nodes != 0)
            {
                for (UInt32 i = 0; i < no_of_nodes; i++)
                {
                    if (Jai_FactoryWrapper.J_Camera_GetNodeByIndex(CameraHandle, i, out IntPtr NodeHandle)
                        == Jai_FactoryWrapper.EFactoryError.Success)
                    {
                        // The 512-character buffer and its size are created again for each node,
                        // so one node's result cannot shorten the next query.
                        StringBuilder eventID = new StringBuilder(512);
                        uint is_size = (uint)eventID.Capacity;

                        if (Jai_FactoryWrapper.J_Node_GetEventID(NodeHandle, eventID, ref is_size)
                                == Jai_FactoryWrapper.EFactoryError.Success &&
                            !eventID.ToString().Equals(""))
                        {
                            // The delegate is created once and shared by all nodes. It is held in
                            // a field so it stays referenced while native code can call it.
                            if (myNodeChangeDelegate == null)
                            {
                                myNodeChangeDelegate = new Jai_FactoryWrapper.NodeChangeDelegate(HandleNodeEvent);
                            }

                            _NodeEventList.Add(new CNode(NodeHandle));

                            err = Jai_FactoryWrapper.J_Node_RegisterCallback(
                                NodeHandle, myNodeChangeDelegate);
                        }
                    }
                }// endfor i               
            }
        }

        /// <summary>
        /// Passing null to J_Node_RegisterCallback removes each node's callback, and then the list
        /// is emptied. An empty list makes this a no-op.
        /// </summary>
        private void ClearNodeEventList()
        {
            foreach (CNode myNode in _NodeEventList)
            {
                Jai_FactoryWrapper.J_Node_RegisterCallback(myNode.NodeHandle, null);
            }

            _NodeEventList.Clear();
        }

        #endregion
    }
}
