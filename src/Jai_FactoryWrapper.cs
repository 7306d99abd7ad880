/*
 * Declares the managed side of the native camera library Jai_Factory.dll: enums and structs that
 * mirror its numeric codes and memory layouts, P/Invoke signatures for its factory, camera,
 * data-stream, event, node and image functions, and a few helpers. The handles pass from one call
 * to the next. J_Factory_Open yields a factory handle, which lists and opens cameras. A camera
 * handle yields node handles, streams and events. A stream handle carries announced and queued
 * buffers. Every import returns an EFactoryError, which ThrowFactoryException or
 * GetFactoryErrorString turn into text. The helpers at the end copy parameter structs into
 * temporary unmanaged blocks for the processing entry points, and decode the color class and byte
 * size packed into a pixel-format code.
 */
namespace SyviRel
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Everything is static and the class keeps no mutable state, only private constants. Each
    /// native call therefore depends solely on the handles and structs the caller passes in.
    /// </summary>
    public static class Jai_FactoryWrapper
    {
        /// <summary>
        /// Thrown by ThrowFactoryException. The failing EFactoryError value is not kept on the
        /// exception, so its message text is the only record of which code caused it.
        /// </summary>
        public class FactoryErrorException : Exception
        {
            public FactoryErrorException() { }
            public FactoryErrorException(string message) : base(message) { }
            public FactoryErrorException(string message, Exception inner) : base(message, inner) { }
        }

        #region Enumerations

        /// <summary>
        /// Factory errors.
        /// </summary>
        public enum EFactoryError
        {
            /// <summary>
            /// Zero is the only success value and every failure code is negative, so comparing a
            /// result with Success, or testing it for being below zero, catches every listed
            /// failure.
            /// </summary>
            Success              =    0, ///<    No error
            InvalidBufferSize    = (-1), ///<    Invalid buffer size error code. This should not occur, please submit a bug report
	        InvalidHandle        = (-2), ///<    Invalid Handle. This may occur if you try to access a handle after it has been released.
	        InvalidID            = (-3), ///<    Invalid ID. This error will occur usually when the factory/camera list is updated
	        AccessDenied         = (-4), ///<    Access Denied. This error will occur if you try to change a protected node such as a VALUE in an enumeration.
	        NoData               = (-5), ///<    No Data. The buffer argument is invalid.
	        Error                = (-6), ///<    Generic Error. This would be an internal error and indicate that something is wrong with the device or driver.
	        InvalidParameter     = (-7), ///<    Invalid parameter. This error occurs when one of the parameters in factory/camera functions is invalid.
	        Timeout              = (-8), ///<    Timeout. This occurs with J_Factory_UpdateCameraList when the GigEVision broadcast times out.
	        InvalidFilename      = (-9), ///<    Invalid filename. This occurs when supplying an invalid filename to some factory function.
	        InvalidAddress       =(-10), ///<    Invalid Address.
	        FileIO               =(-11), ///<    File I/O Error. This is usually some problem with reading a file from the disk.
	        /// <summary>
	        /// Both ThrowFactoryException and GetFactoryErrorString react to this code by calling
	        /// J_Factory_GetGenICamErrorInfo and adding its node name and description to their
	        /// text.
	        /// </summary>
	        GenICamError         =(-12), ///<    GenICam Error. Use J_Factory_GetGenICamErrorInfo to get a detailed error information.
	        /// <summary>
	        /// Neither helper below has a case for this value or for ValidationWarning, so both
	        /// reach their default branch and report it as an unknown error.
	        /// </summary>
	        ValidationError      =(-13), ///<    The settings of the device could not be set or read back correctly. The error info contains the name of the failed node.
	        ValidationWarning    =(-14), ///<    A warning occurs when the device is able to set or read a node but the value is received as different ones.
        }

        /// <summary>
        /// Factory information types.
        /// </summary>
        public enum EFactoryInfoType : int
        {
            /// <summary>
            /// Picks which string J_Factory_GetInfo writes into its StringBuilder. IsAvailable asks
            /// for Version only so that the library gets loaded.
            /// </summary>
            Version = 0,
            BuildDate = 1,
            BuildTime = 2,
            Manufacturer = 3,
        }

        /// <summary>
        /// Color type information of pixel formats.
        /// </summary>
        public enum EPixelTypeColorInfo : uint
        {
            /// <summary>
            /// Each value is a pixel-format code with its low 24 bits cleared, the same as the
            /// GVSP_PIX_MONO, GVSP_PIX_RGB and GVSP_PIX_CUSTOM constants. This lets
            /// GetPixelTypeColorInfo cast its masked result straight to this enum.
            /// </summary>
            Monochrome     = 0x01000000, ///< Monochrome
            RGB            = 0x02000000, ///< RGB Color
            Custom         = 0x80000000, ///< Custom pixel format
        }

        /// <summary>
        /// Pixel format (PFNC) types. Call GetPixelTypeColorInfo to get the color type information and GetPixelTypeMemorySize to get the memory size of a format.
        /// </summary>
        public enum EPixelFormatType : uint
        {
            // monochrome 8bits
            GVSP_PIX_MONO8 = 0x01080001,  ///< Mono 8 Unsigned: Monochrome, 8-bit
            /// <summary>
            /// Every code packs three fields. The top byte is the color class, bits 16 to 23 hold
            /// the bits per pixel, and the low 16 bits (GVSP_PIX_ID_MASK) tell formats of the same
            /// size apart. For example, 0x01080002 splits into color 0x01, 0x08 = 8 bits, and ID 2.
            /// </summary>
            GVSP_PIX_MONO8_SIGNED = 0x01080002, ///< Monochrome, 8-bit signed

            // monochrome 10bits
            GVSP_PIX_MONO10 = 0x01100003, ///< Mono 10 Unsigned: Monochrome, 10 bits in 16 bits
            /// <summary>
            /// Its size field is 0x0C = 12 bits. GetPixelTypeMemorySize turns that into (12 + 4) /
            /// 8 = 2 bytes, a rounded whole-byte figure rather than the 1.5 bytes that two pixels
            /// in three bytes work out to.
            /// </summary>
            GVSP_PIX_MONO10_PACKED = 0x010C0004, ///< Mono10 Packed: Monochrome, 2 pixels in 3 bytes

            // monochrome 12bits
            GVSP_PIX_MONO12 = 0x01100005, ///< Mono 12 Unsigned: Monochrome, 12 bits in 16 bits
            /// <summary>
            /// Carries the same 0x0c size field as MONO10_PACKED, so the two packed mono formats
            /// differ only in their ID (6 against 4).
            /// </summary>
            GVSP_PIX_MONO12_PACKED = 0x010c0006, // bit packed, 2 pixels in 3 bytes

            // monochrome 14bits
            GVSP_PIX_MONO14 = 0x01100025,

            // monochrome 16bits
            GVSP_PIX_MONO16 = 0x01100007,

            // Bayer 8bits
            GVSP_PIX_BAYGR8 = 0x01080008, // top row is GR..., Bayer arrangement
            /// <summary>
            /// Bayer codes carry 0x01 in the top byte. GetPixelTypeColorInfo therefore reports them
            /// as Monochrome: 0x01080009 masked with 0xFF000000 gives 0x01000000.
            /// </summary>
            GVSP_PIX_BAYRG8 = 0x01080009, // top row is RG..., Bayer arrangement
            GVSP_PIX_BAYGB8 = 0x0108000A, // top row is GB..., Bayer arrangement
            GVSP_PIX_BAYBG8 = 0x0108000B, // top row is BG..., Bayer arrangement

            // Bayer 10bits
            GVSP_PIX_BAYGR10 = 0x0110000C,
            /// <summary>
            /// The size field 0x10 means 16 bits, so these 10-bit samples take (16 + 4) / 8 = 2
            /// bytes each, the same as the 12-bit and 16-bit Bayer groups.
            /// </summary>
            GVSP_PIX_BAYRG10 = 0x0110000D,
            GVSP_PIX_BAYGB10 = 0x0110000E,
            GVSP_PIX_BAYBG10 = 0x0110000F,

            // Bayer 12bits
            GVSP_PIX_BAYGR12 = 0x01100010,
            GVSP_PIX_BAYRG12 = 0x01100011,
            GVSP_PIX_BAYGB12 = 0x01100012,
            GVSP_PIX_BAYBG12 = 0x01100013,

            // Bayer 10bits packed
            GVSP_PIX_BAYGR10_PACKED = 0x010c0026,
            /// <summary>
            /// These use the 12-bit size field of the packed mono formats. Their IDs 0x26 to 0x29
            /// come right after MONO14's 0x25, so IDs are not grouped by bit depth.
            /// </summary>
            GVSP_PIX_BAYRG10_PACKED = 0x010c0027,
            GVSP_PIX_BAYGB10_PACKED = 0x010c0028,
            GVSP_PIX_BAYBG10_PACKED = 0x010c0029,

            // Bayer 12bits packed
            GVSP_PIX_BAYGR12_PACKED = 0x010c002A,
            /// <summary>
            /// IDs 0x2A to 0x2D, again with the 12-bit size field, giving 2 bytes per pixel from
            /// GetPixelTypeMemorySize.
            /// </summary>
            GVSP_PIX_BAYRG12_PACKED = 0x010c002B,
            GVSP_PIX_BAYGB12_PACKED = 0x010c002C,
            GVSP_PIX_BAYBG12_PACKED = 0x010c002D,

            // Bayer 16bits
            GVSP_PIX_BAYGR16 = 0x0110002E,
            /// <summary>
            /// IDs 0x2E to 0x31 with a 16-bit size field. Like every Bayer member, they are classed
            /// as Monochrome by the top byte.
            /// </summary>
            GVSP_PIX_BAYRG16 = 0x0110002F,
            GVSP_PIX_BAYGB16 = 0x01100030,
            GVSP_PIX_BAYBG16 = 0x01100031,

            // RGB
            GVSP_PIX_RGB8_PACKED = 0x02180014,
            /// <summary>
            /// Has the same 24-bit size and RGB class as RGB8_PACKED and differs only in ID (0x15
            /// against 0x14). Channel order cannot be learned from GetPixelTypeColorInfo or
            /// GetPixelTypeMemorySize, only from the enum member itself.
            /// </summary>
            GVSP_PIX_BGR8_PACKED = 0x02180015,
            /// <summary>
            /// The size field 0x20 = 32 bits gives (32 + 4) / 8 = 4 bytes per pixel.
            /// </summary>
            GVSP_PIX_RGBA8_PACKED = 0x02200016,
            GVSP_PIX_BGRA8_PACKED = 0x02200017,

            /// <summary>
            /// The size field 0x30 = 48 bits gives (48 + 4) / 8 = 6 bytes per pixel. The 10-bit,
            /// 12-bit and 16-bit packed RGB members all share this size.
            /// </summary>
            GVSP_PIX_RGB10_PACKED = 0x02300018,
            GVSP_PIX_BGR10_PACKED = 0x02300019,
            GVSP_PIX_RGB12_PACKED = 0x0230001A,
            GVSP_PIX_BGR12_PACKED = 0x0230001B,

            GVSP_PIX_RGB16_PACKED = 0x02300033,

            /// <summary>
            /// The size field here is 0x20 = 32 bits, so these give 4 bytes per pixel, not the 6 of
            /// RGB10_PACKED.
            /// </summary>
            GVSP_PIX_RGB10V1_PACKED = 0x0220001C,
            GVSP_PIX_RGB10V2_PACKED = 0x0220001D,

            /// <summary>
            /// The size field is 0x24 = 36 bits, which is not a whole number of bytes. The + 4 in
            /// GetPixelTypeMemorySize rounds (36 + 4) / 8 to 5.
            /// </summary>
            GVSP_PIX_RGB12V1_PACKED = 0x02240034,

            // YUV
            GVSP_PIX_YUV411_PACKED = 0x020c001E,
            /// <summary>
            /// 16 bits, giving 2 bytes per pixel. YUV411 above uses the 12-bit field and also comes
            /// out at 2.
            /// </summary>
            GVSP_PIX_YUV422_PACKED = 0x0210001F,
            /// <summary>
            /// 24 bits, giving 3 bytes per pixel.
            /// </summary>
            GVSP_PIX_YUV444_PACKED = 0x02180020,

            // RGB Planar
            GVSP_PIX_RGB8_PLANAR = 0x02180021,
            /// <summary>
            /// Planar codes reuse the size fields of the packed ones: 0x18 for RGB8_PLANAR and 0x30
            /// for the rest. GetPixelTypeMemorySize returns 3 for both RGB8_PLANAR and RGB8_PACKED,
            /// so it cannot tell planar and packed layouts apart.
            /// </summary>
            GVSP_PIX_RGB10_PLANAR = 0x02300022,
            GVSP_PIX_RGB12_PLANAR = 0x02300023,
            GVSP_PIX_RGB16_PLANAR = 0x02300024,

            // internal pixel format
            GVSP_PIX_BGR16_PACKED_INTERNAL = 0x02300000,
        }

        // GigEVision event channels                              
        public enum EDeviceEventType : int
        {
            /// <summary>
            /// Only the first member has an explicit value and the rest count up: GEV_EVENT_CMD is
            /// 1, ERROR 3, CONNECTION 4 and MAX_ID 5. Inserting a member shifts every later value
            /// passed to the RegisterEvent and UnRegisterEvent imports.
            /// </summary>
            NEW_BUFFER = 0,
            GEV_EVENT_CMD,
            GEV_EVENTDATA_CMD,
            ERROR,
            CONNECTION,
            /// <summary>
            /// Equals 5, the number of members declared before it.
            /// </summary>
            MAX_ID
        }

        ///<summary>
        /// Device connection status
        ///</summary>
        public enum EDeviceConnectionType : int
        {
            /// <summary>
            /// DeviceEventData.CONNECTION_Status is declared with this type, so the first bytes of
            /// a connection event's data read as one of these three values.
            /// </summary>
            Connected = 0,
            Disconnected = 1,
            LostControl = 2,
        }

        ///<summary>
        /// Access flags used when opening a device
        ///</summary>
        public enum EDeviceAccessFlags : int
        {
            /// <summary>
            /// The values are separate bits (1, 2, 4), so they can be ORed after a cast. The enum
            /// has no Flags attribute, so ToString prints a combination as a bare number.
            /// </summary>
            None = 0,
            ReadOnly = 1,
            Control = 2,
            Exclusive = 4,
        }

        /// <summary>
        /// Picks the string that J_Camera_GetConfigInfo returns. Members after ModelName count up
        /// implicitly, so VersionGuid is 8.
        /// </summary>
        public enum EConfInfoType : int
        {
            ModelName = 0,
            VendorName,
            ToolTip,
            StandardNameSpace,
            GenApiVersion,
            SchemaVersion,
            DeviceVersion,
            ProductGuid,
            VersionGuid
        }

        ///<summary>
        /// Enumeration for Camera Info
        ///</summary>		
        public enum ECameraInfoType : int
        {
            /// <summary>
            /// The values are explicit and have a gap. InterfaceID jumps from 5 to 100, so a loop
            /// over 0 to 5 does not reach it.
            /// </summary>
            Manufacturer = 0,				// Manufacturer
            ModelName    = 1,				// Model Name
            IPAddress    = 2,				// IP address
            MACAddress   = 3,				// MAC address
            SerialNumber = 4,				// Serial number
            UserName     = 5,				// User name
            InterfaceID  = 100				// Mcast IP
        }

        ///<summary>
        /// Enumeration for Node Access Mode
        ///</summary>		
        public enum EConfAccessMode : int
        {
            NI = 0,							// value is not implemented
            NA,								// value is not available
            WO,								// value is write only
            RO,								// value is read only
            RW,								// value is read write
            /// <summary>
            /// Takes the next implicit value, 5, after the five access modes numbered 0 to 4.
            /// </summary>
            _UndefinedAccesMode
        }

        ///<summary>
        /// Enumeration for Node Namespace
        ///</summary>		
        public enum EConfNameSpace : int
        {
            /// <summary>
            /// Custom is 0 and Standard 1, and the undefined marker follows as 2.
            /// </summary>
            Custom = 0,					// non-standardized namespace 
            Standard,						// standardized namespace
            _UndefinedNameSpace
        }

        ///<summary>
        /// Enumeration for Node Visibility
        ///</summary>		
        public enum EConfVisibility : int
        {
            Beginner = 0,					// visibility is Beginner
            Expert,							// visibility is Expert
            Guru,							// visibility is Guru
            Invisible,						// visibility is Invisible
            /// <summary>
            /// Set to 99 rather than 4, so values 4 to 98 are unnamed and would print as plain
            /// numbers.
            /// </summary>
            _UndefinedVisibility = 99
        }

        ///<summary>
        /// Enumeration for Node Caching Mode
        ///</summary>		
        public enum EConfCachingMode : int
        {
	        /// <summary>
	        /// Counts up from 0. The undefined marker ends at 3.
	        /// </summary>
	        NoCache = 0,					// caching mode is none
	        WriteThrough,					// caching mode is write through
	        WriteAround,					// caching mode is write around
	        _UndefinedCachingMode
        }

        ///<summary>
        /// Enumeration for Node Representation
        ///</summary>		
        public enum EConfRepresentation : int
        {
            /// <summary>
            /// Counts up from 0 to MACAddress at 6. The undefined marker is 7.
            /// </summary>
            Linear = 0,					// representation is linear
            Logarithmic,					// representation is logarithmic
            Boolean,						// representation is boolean
            PureNumber,					// representation is pure number
            HexNumber,						// representation is hexnumber
            IPV4Address,					// representation is IP address
            MACAddress,					// representation is MAC address
            _UndefinedRepresentation
        }

        ///<summary>
        /// Enumeration for Node Display Notation
        ///</summary>
        public enum EDisplayNotation : int
        {
            /// <summary>
            /// All four values are explicit, so reordering these lines does not change what is
            /// passed to or read from J_Node_GetDisplayNotation.
            /// </summary>
            Automatic = 0,
            Fixed = 1,
            Scientific = 2,
            _UndefinedEDisplayNotation = 3,
        }

        ///<summary>
        /// Enumeration for Node Types
        ///</summary>		
        public enum EConfNodeType : int
        {
            /// <summary>
            /// The only value below 100. INode starts at 100 and every later member counts up:
            /// ICategory is 101, IBoolean 119 and IPortConstruct 128. Inserting or reordering
            /// members in the middle changes the numbers that J_Node_GetType results are compared
            /// with.
            /// </summary>
            UnknowNodeType =    1,			//  node type is unknown 
            INode =   100,			//  node type is INode 
            ICategory,			//  node type is ICategory 
            IInteger,			//  node type is IInteger  
            IEnumeration,		//  node type is IEnumeration 
            IEnumEntry,			//  node type is IEnumEntry 
            IMaskedIntReg,		//  node type is IMaskedIntReg 
            IRegister,			//  node type is IRegister 
            IIntReg,			//  node type is IIntReg 
            IFloat,				//  node type is IFloat 
            IFloatReg,			//  node type is IFloatReg 
            ISwissKnife,		//  node type is ISwissKnife 
            IIntSwissKnife,		//  node type is IIntSwissKnife 
            IIntKey,			//  node type is IIntKey 
            ITextDesc,			//  node type is ITextDesc 
            IPort,				//  node type is IPort 
            IConfRom,			//  node type is IConfRom 
            IAdvFeatureLock,	//  node type is IAdvFeatureLock 
            ISmartFeature,		//  node type is ISmartFeature  
            IStringReg,			//  node type is IStringReg 
            IBoolean,			//  node type is IBoolean 
            ICommand,			//  node type is ICommand 
            IConverter,			//  node type is IConverter 
            IIntConverter,		//  node type is IIntConverter 
            IChunkPort,			//  node type is IChunkPort 
            INodeMap,			//  node type is NodeMap 
            INodeMapDyn,		//  node type is NodeMapDyn
            IDeviceInfo,		//  node type is IDeviceInfo
            ISelector,          //  node type is ISelector
            IPortConstruct      //  node type is IPortConstruct
        }

        //------------------
        // Enumerations needed for defining handling types
        //------------------

        ///<summary>
        /// Stream info commands
        ///</summary>		
        public enum EStreamInfoCmd : int
        {
            /// <summary>
            /// StreamInfoStruct overlays all its fields at one offset. The command alone therefore
            /// decides what the written bytes mean, and the caller must read the field whose type
            /// fits the command given.
            /// </summary>
            NONE = 0,
            ISGRABBING = 1,
            NUMBER_OF_FRAMES_DELIVERED = 2,
            NUMBER_OF_FRAMES_LOST_QUEUE_UNDERRUN = 3,
            NUMBER_OF_FRAMES_ANNOUNCED = 4,
            NUMBER_OF_FRAMES_QUEUED = 5,
            NUMBER_OF_FRAMES_AWAIT_DELIVERY = 6,
            NUMBER_OF_FRAMES_CORRUPT_ON_DELIEVRY = 7,
            /// <summary>
            /// Sits apart at 1000, away from the contiguous 0 to 7 range.
            /// </summary>
            CUSTOM_INFO = 1000
        };

        ///<summary>
        /// Buffer info commands
        ///</summary>		
        public enum EBufferInfoCmd : int
        {
            /// <summary>
            /// Counts up implicitly from 0, so BLOCK_ID is 16. Adding a member in the middle shifts
            /// every command value after it.
            /// </summary>
            BASE,
            SIZE,
            USER_PTR,
            TIMESTAMP,
            NUMBER,
            NEW_DATA,
            ISQUEUED,
            PAYLOADTYPE,
            PIXELTYPE,
            WIDTH,
            HEIGHT,
            XOFFSET,
            YOFFSET,
            XPADDING,
            YPADDING,
            NUM_PACKETS_MISSING,
            BLOCK_ID
        };

        ///<summary>
        /// Data Stream parameters
        ///</summary>		
        public enum EDataStreamParamCmd : int
        {
            /// <summary>
            /// Starts at 1 and has no zero member, so default(EDataStreamParamCmd) is an unnamed 0.
            /// RxTimeout ends at 7.
            /// </summary>
            CanResend = 1,					// resending may occur
            NumberOfBytesPerFrame,
            PassCorruptFrames,
            MaxFramesInNotCompletedList,
            RxTimeoutsBeforeListFlush,
            OutOfOrderPacketsBeforeResend,
            RxTimeout
        };

        ///<summary>
        /// Acquisition queue types used when flushing
        ///</summary>
        public enum EAcqQueueType : int
        {
            /// <summary>
            /// Passed to J_DataStream_FlushQueue to say which queue is flushed.
            /// </summary>
            INPUT_TO_OUTPUT = 0,
            OUTPUT_DISCARD = 1,
        }

        ///<summary>
        /// Acquisition start flags
        ///</summary>
        public enum EAcqStartFlags : int
        {
            /// <summary>
            /// Passed to J_DataStream_StartAcquisition together with its NumImages count.
            /// </summary>
            NONE = 0,
            NEXT_IMAGE = 1,
            LAST_IMAGE = 2,
            NEW_IMAGE = 3,
        }

        ///<summary>
        /// Acquisition stop flags
        ///</summary>
        public enum EAcqStopFlags : int
        {
            /// <summary>
            /// Passed to J_DataStream_StopAcquisition.
            /// </summary>
            NONE = 0,
            KILL = 1,
        }

        ///<summary>
        /// Event info IDs
        ///</summary>
        public enum EEventInfoID : int
        {
            /// <summary>
            /// The only ID defined. J_Event_GetInfo writes the answer into EventInfoData, whose
            /// single field is NumEntriesInQueue.
            /// </summary>
            NUM_ENTRYS_IN_QUEUE = 0,
        }

        ///<summary>
        /// Results of waiting for conditions
        ///</summary>
        public enum ECondWaitResult : int
        {
            /// <summary>
            /// Each value is explicit. After the first three, signal and exit results alternate in
            /// pairs up to 18, and WaitError is 19.
            /// </summary>
            WaitTimeout = 0,
            WaitSignal = 1,
            WaitExit = 2,
            WaitSignal1 = 3,
            WaitExit1 = 4,
            WaitSignal2 = 5,
            WaitExit2 = 6,
            WaitSignal3 = 7,
            WaitExit3 = 8,
            WaitSignal4 = 9,
            WaitExit5 = 10,
            WaitSignal6 = 11,
            WaitExit6 = 12,
            WaitSignal7 = 13,
            WaitExit7 = 14,
            WaitSignal8 = 15,
            WaitExit8 = 16,
            WaitSignal9 = 17,
            WaitExit9 = 18,
            WaitError = 19,
        }

        ///<summary>
        /// Flags for saving camera settings
        ///</summary>
        public enum ESaveSettingsFlag : int
        {
            /// <summary>
            /// Passed to J_Camera_SaveSettings. The three values are explicit.
            /// </summary>
            Auto = 0,
            StreamableOnly = 1,
            ForceAll = 2,
        }

        ///<summary>
        /// Flags for loading camera settings
        ///</summary>
        public enum ELoadSettingsFlag : int
        {
            /// <summary>
            /// Passed to J_Camera_LoadSettings. The three values are explicit.
            /// </summary>
            Auto = 0,
            ValidateOnly = 1,
            ForceWrite = 2,
        }

        /// <summary>
        /// Takes ImageInfo by reference, so a native caller hands over a pointer to the struct. A
        /// delegate given to native code as an IntPtr, as J_Image_OpenStream's CallbackDelegate
        /// takes, must be converted with Marshal.GetFunctionPointerForDelegate and kept referenced
        /// by the caller while native code may call it.
        /// </summary>
        public delegate void ImageCallBack(ref ImageInfo ImageInfo);
        /// <summary>
        /// J_Image_SetViewWindowCallback marshals this delegate to a function pointer only for the
        /// length of that call. The delegate object must stay referenced elsewhere as long as the
        /// window can call back, or the garbage collector may reclaim it. CallbackValue is a union,
        /// so only the member matching Type holds meaningful data.
        /// </summary>
        public delegate void ImageViewWindowCallBack(IntPtr WindowHandle,
                                                     EIVWCallbackType Type,
                                                     ref IVWCallbackValue CallbackValue);
        public delegate void ConnectionStatusCallBack(CCamera camera, EDeviceConnectionType connectionStatus);
        public delegate void NodeEventCallBack(CNode node);
        /// <summary>
        /// Passed to J_Node_RegisterCallback. The same keep-alive rule applies, and its bool return
        /// marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        public delegate bool NodeChangeDelegate(System.IntPtr NodeHandle);
        public delegate void GEVEventCallBack(CCamera camera, ushort EventID, ushort StreamChannelIndex, ushort BlockID, ulong Timestamp, byte[] EventData);

        #endregion


        #region Structures
        /// <summary>
        /// Color-class values for the top byte of a pixel-format code. GVSP_PIX_COLOR holds the
        /// same value as GVSP_PIX_RGB.
        /// </summary>
        private const uint       GVSP_PIX_MONO                        = 0x01000000;
        private const uint       GVSP_PIX_RGB                         = 0x02000000;
        private const uint       GVSP_PIX_COLOR                       = 0x02000000;
        private const uint       GVSP_PIX_CUSTOM                      = 0x80000000;
        /// <summary>
        /// Keeps only the top byte. GetPixelTypeColorInfo ANDs a code with it.
        /// </summary>
        private const uint       GVSP_PIX_COLOR_MASK                  = 0xFF000000;

        /// <summary>
        /// Each OCCUPY value is a bit count shifted into bits 16 to 23, the field that
        /// GetPixelTypeMemorySize reads. For example, 0x00180000 &gt;&gt; 16 = 24 bits.
        /// </summary>
        private const uint       GVSP_PIX_OCCUPY8BIT                  = 0x00080000;
        private const uint       GVSP_PIX_OCCUPY12BIT                 = 0x000C0000;
        private const uint       GVSP_PIX_OCCUPY16BIT                 = 0x00100000;
        private const uint       GVSP_PIX_OCCUPY24BIT                 = 0x00180000;
        private const uint       GVSP_PIX_OCCUPY32BIT                 = 0x00200000;
        private const uint       GVSP_PIX_OCCUPY36BIT                 = 0x00240000;
        private const uint       GVSP_PIX_OCCUPY48BIT                 = 0x00300000;

        /// <summary>
        /// Used together by GetPixelTypeMemorySize. Masking 0x02180014 gives 0x00180000, and
        /// shifting by 16 leaves 24.
        /// </summary>
        private const uint       GVSP_PIX_EFFECTIVE_PIXEL_SIZE_MASK   = 0x00FF0000;
        private const uint       GVSP_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT  = 16;
        /// <summary>
        /// Covers the low 16 bits, the per-format ID. The helpers here never read this part.
        /// </summary>
        private const uint       GVSP_PIX_ID_MASK                     = 0x0000FFFF;

        ///<summary>
        /// Struct representing a AqBufferInfo
        ///</summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct BufferInfoStruct
        {
            /// <summary>
            /// Every field sits at offset 0, which makes this a union as large as its widest
            /// member: 8 bytes for the ulong fields, and for IntPtr in a 64-bit process. One
            /// J_DataStream_GetBufferInfo call fills it for a single EBufferInfoCmd, and reading
            /// any other field reinterprets those same bytes.
            /// </summary>
            [FieldOffset(0)]
            public IntPtr Base;          // pointer to buffer part if image acquisition is buffer control
            [FieldOffset(0)]
            public uint Size;            // size of buffer 
            [FieldOffset(0)]
            public IntPtr UserPointer;   // user pointer associated with buffer - if provided 
            [FieldOffset(0)]
            public ulong TimeStamp;      // time stamp of the buffer 
            [FieldOffset(0)]
            public ulong BufferNumber;   // current buffer counting up from 1
            [FieldOffset(0)]
            public bool NewData;         // flag for new data
            [FieldOffset(0)]
            public bool IsQueued;        // flag queued state
            [FieldOffset(0)]
            public uint PayloadType;     // payload type
            /// <summary>
            /// Reads the first four bytes as an EPixelFormatType, the type that
            /// GetPixelTypeColorInfo and GetPixelTypeMemorySize decode.
            /// </summary>
            [FieldOffset(0)]
            public EPixelFormatType PixelFormat;    // format of the pixel
            [FieldOffset(0)]
            public uint Width;           // image width
            [FieldOffset(0)]
            public uint Height;          // image height
            [FieldOffset(0)]
            public uint XOffset;         // x offset of upper left corner in pixels
            [FieldOffset(0)]
            public uint YOffset;         // y offset of upper left corner in pixels
            [FieldOffset(0)]
            public uint XPadding;        // padding at the end of line in bytes
            [FieldOffset(0)]
            public uint YPadding;        // padding at the end of image in bytes
            [FieldOffset(0)]
            public uint MissingPackets;  // The number of missing packets during transmission
            [FieldOffset(0)]
            public uint AwaitDelivery;   // The number of buffers currently awaiting delivery
            [FieldOffset(0)]
            public uint BlockId;
        }

        /// <summary>
        /// Struct for the stream information
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct StreamInfoStruct
        {
            /// <summary>
            /// A bool and six ulongs all at offset 0, so the struct spans 8 bytes. Both
            /// J_DataStream_GetStreamInfo and J_Image_GetStreamInfo fill it and take its size by
            /// reference.
            /// </summary>
            [FieldOffset(0)]
            public bool IsGrabbing;
            [FieldOffset(0)]
            public ulong NumOfFramesDelivered;
            [FieldOffset(0)]
            public ulong NumOfFramesLostQueueUnderrun;
            [FieldOffset(0)]
            public ulong NumOfBuffersAnnounced;
            [FieldOffset(0)]
            public ulong NumOfFramesQueued;
            [FieldOffset(0)]
            public ulong NumOfFramesAwaitingDelivery;
            [FieldOffset(0)]
            public ulong NumOfFramesCorruptOnDelivery;
        }

        /// <summary>
        /// Struct for the stream parameters
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct StreamParameterStruct 
        {
	        /// <summary>
	        /// All seven members are uints at offset 0, so the struct is 4 bytes. Each
	        /// J_DataStream_GetParam or J_DataStream_SetParam call moves the single value named by
	        /// its EDataStreamParamCmd argument.
	        /// </summary>
	        [FieldOffset(0)]
            public uint CanResend;
	        [FieldOffset(0)]
            public uint NumberOfBytesPerFrame;
	        [FieldOffset(0)]
            public uint PassCorruptFrames;
	        [FieldOffset(0)]
            public uint MaxFramesInNotCompletedList;
	        [FieldOffset(0)]
            public uint RxTimeoutsBeforeListFlush;
	        [FieldOffset(0)]
            public uint OutOfOrderPacketsBeforeResend;
	        [FieldOffset(0)]
            public uint RxTimeout;		// timeout in ms
        };

        /// <summary>
        /// Acknowledge received for an action command
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 12)]
        public struct ActionCommandAck
        {
            /// <summary>
            /// Pack = 1 and Size = 12 fix the layout: four 2-byte fields and then a 4-byte
            /// IPAddress with no padding (8 + 4 bytes). Consecutive entries in an unmanaged array
            /// therefore lie exactly 12 bytes apart.
            /// </summary>
            public ushort Status;
            public ushort Type;
            public ushort Length;
            public ushort ID;
            public uint IPAddress;
        }

        /// <summary>
        /// Struct for the GenICam error handling
        /// </summary>
        public struct GenICamErrorInfo
        {
            /// <summary>
            /// With no StructLayout attribute the struct marshals sequentially: 1024 description
            /// bytes and then 128 node-name bytes, 1152 in all. A struct made with new keeps both
            /// arrays null until a native call fills them through ref marshaling. Until then,
            /// reading Description or NodeName throws NullReferenceException from the foreach.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
            private byte[] _Description;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
            private byte[] _NodeName;

            public string Description
            {
                get
                {
                    // Counts bytes up to the first zero so that trailing zero padding is not
                    // turned into characters. If no zero byte appears, all 1024 bytes are decoded.
                    // For bytes 'E', 'r', 'r', 0 the count is 3 and the result is "Err".
                    int   NumChars = 0;
                    foreach (byte b in _Description)
                    {
                        if (b == '\0') break;
                        ++NumChars;
                    }
                    // ASCII decoding turns any byte above 127 into '?', so non-ASCII text in the
                    // buffer does not come through unchanged.
                    return System.Text.Encoding.ASCII.GetString(_Description, 0, NumChars);
                }
            }
            public string NodeName
            {
                get
                {
                    // Applies the same zero scan to the 128-byte name buffer, so the name is at
                    // most 128 characters.
                    int NumChars = 0;
                    foreach (byte b in _NodeName)
                    {
                        if (b == '\0') break;
                        ++NumChars;
                    }
                    return System.Text.Encoding.ASCII.GetString(_NodeName, 0, NumChars);
                }
            }
        };

        /// <summary>
        /// For the Device event handling
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public unsafe struct DeviceEventData
        {
            ///////////////////////////////////////////////////////////////////////////
            // Data of a GEV_EVENT_CMD event.
            ///////////////////////////////////////////////////////////////////////////
            [FieldOffset(0)]
            public ushort GEV_EVENT_CMD_EventID;
            /// <summary>
            /// Explicit offsets pack the GEV_EVENT_CMD view with no padding. EventID sits at 0,
            /// StreamChannelIndex at 2 and BlockID at 4, followed by an 8-byte Timestamp at 6,
            /// EventDataLength at 14 and a 540-byte payload from 16. The struct therefore spans 556
            /// bytes.
            /// </summary>
            [FieldOffset(2)]
            public ushort GEV_EVENT_CMD_StreamChannelIndex;
            [FieldOffset(4)]
            public ushort GEV_EVENT_CMD_BlockID;
            /// <summary>
            /// Offset 6 follows straight after three ushorts, so this ulong is not 8-byte aligned.
            /// Moving it would shift the length and payload offsets too.
            /// </summary>
            [FieldOffset(6)]
            public ulong GEV_EVENT_CMD_Timestamp;   // Local time stamp in us
            /// <summary>
            /// The payload is a fixed 540-byte buffer, so this length is the only thing that bounds
            /// how many payload bytes to read. Indexing the fixed buffer requires an unsafe
            /// context.
            /// </summary>
            [FieldOffset(14)]
            public ushort GEV_EVENT_CMD_EventDataLength;
            /// <summary>
            /// NEW_BUFFER_BufferHandle and CONNECTION_Status below also start at offset 0 and
            /// overlap the event header. Which view holds real data depends on the event type the
            /// handle was registered for.
            /// </summary>
            [FieldOffset(16)]
            public fixed byte GEV_EVENT_CMD_EventData[540];

            ///////////////////////////////////////////////////////////////////////////
            // This is a standard event. It is fired when a buffer is ready. The buffer
            // is ready when all packets composing the buffer have been received and copied 
            // in the buffer.                                                                
            ///////////////////////////////////////////////////////////////////////////
            [FieldOffset(0)]
            public IntPtr NEW_BUFFER_BufferHandle; // Handle to the buffer which is ready.

            ///////////////////////////////////////////////////////////////////////////
            // This is a standard event. It is fired when a device connection is lost.	
            ///////////////////////////////////////////////////////////////////////////
            [FieldOffset(0)]
            public EDeviceConnectionType CONNECTION_Status; // 0 when connected, 1 when disconnected.
        }
        #endregion


        #region Buffer Information Structures

        /// <summary>
        /// RGB values
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
	    public struct PixelValue
	    {
		    //MONO
		    [FieldOffset(0)]
		    public byte MONO8_Y;
		    /// <summary>
		    /// A union over the same bytes. The mono members read the first 1 or 2 bytes. DIB24 and
		    /// RGB24 name bytes 0, 1 and 2 identically as blue, green and red. ARGB32 adds alpha at
		    /// byte 3. BGR48 uses ushorts at 0, 2 and 4, making the struct 6 bytes. Reading a pixel
		    /// means picking the member that matches the image's format.
		    /// </summary>
		    [FieldOffset(0)]
		    public ushort MONO10_Y;
		    [FieldOffset(0)]
		    public ushort MONO12_Y; 
		    [FieldOffset(0)]
		    public ushort MONO16_Y;
	
		    //DIB (BGR)
		    [FieldOffset(0)]
		    public byte DIB24_B;
		    [FieldOffset(1)]
		    public byte DIB24_G;
		    [FieldOffset(2)]
		    public byte DIB24_R;
	
		    //RGB Packed
		    [FieldOffset(0)]
		    public byte RGB24_B;
		    [FieldOffset(1)]
		    public byte RGB24_G;
		    [FieldOffset(2)]
		    public byte RGB24_R;
		
		    //ARGB
		    [FieldOffset(0)]
		    public byte ARGB32_B;
		    [FieldOffset(1)]
		    public byte ARGB32_G;
		    [FieldOffset(2)]
		    public byte ARGB32_R;
		    /// <summary>
		    /// Byte 3 exists only in this view and in the high byte of BGR48_G.
		    /// </summary>
		    [FieldOffset(3)]
		    public byte ARGB32_A;
	
		    //RGB Packed
		    [FieldOffset(0)]
		    public ushort BGR48_B;
		    /// <summary>
		    /// Each ushort overlaps two byte members. BGR48_G covers bytes 2 and 3, the same memory
		    /// as DIB24_R and ARGB32_A.
		    /// </summary>
		    [FieldOffset(2)]
		    public ushort BGR48_G;
		    [FieldOffset(4)]
		    public ushort BGR48_R;
	    };

        /// <summary>
        /// Struct for the underlying image information
        /// </summary>
	    public struct ImageInfo 
	    {
            /// <summary>
            /// With no StructLayout attribute, fields marshal in declaration order with default
            /// alignment. All fields are numbers, enums or IntPtr, so the struct is blittable and
            /// the ref parameters of the J_Image calls can pass its address directly. In a 64-bit
            /// process it is 64 bytes: 60 bytes of fields padded to 8. Reordering or adding fields
            /// changes what native code reads.
            /// </summary>
            public EPixelFormatType PixelFormat;
		    //file info
		    public uint			SizeX;		        // Size in x direction, width
		    public uint			SizeY;		        // Size in y direction, height
		    public uint			ImageSize;		    // Size of image
		    /// <summary>
		    /// Holds a bare address. Copying an ImageInfo copies only this pointer, so two copies
		    /// share the same pixels, and releasing the memory through one copy leaves the other
		    /// pointing at freed memory.
		    /// </summary>
		    public IntPtr		ImageBuffer;	    // Pointer to image data
		    public ulong		TimeStamp;		    // Current Timestamp
		    public uint			MissingPackets;     // Missing packets
		    public uint         AnnouncedBuffers;   // Announced buffers
		    public uint         QueuedBuffers;      // Queued buffers in kernel
		    public uint         OffsetX;            // Offset in x direction
		    public uint         OffsetY;            // Offset in y direction
		    public uint         AwaitDelivery;      // Number of buffers in not completed list and ready to deliver second part 
		    public uint         BlockID;            // Image/Block ID
	    };

        /// <summary>
        /// Callback values
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]		// The values for this union are not validated for their presence (!) The user has to make sure that a valid value is accessed.
	    public struct IVWCallbackValue 
	    {
		    /// <summary>
		    /// The union is as large as its biggest member, ZoomPos: an 8-byte POINT plus two
		    /// doubles, 24 bytes. RECT takes 16 bytes, and POINT and SIZE 8 each.
		    /// </summary>
		    [FieldOffset(0)]
		    public POINT  PointValue;
		    [FieldOffset(0)]
            public SIZE   SizeValue;
		    [FieldOffset(0)]
            public RECT   RectValue;
		    [FieldOffset(0)]
            public ZoomPos  ZoomPosValue;
	    };

        /// <summary>
        /// View window option values
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct IVWOptionValue
        {
            /// <summary>
            /// BooleanValue and UInt32Value share offset 0. A bool field marshals as a 4-byte BOOL
            /// by default, so both views cover the same 4 bytes.
            /// </summary>
            [FieldOffset(0)]
            public bool BooleanValue;
            [FieldOffset(0)]
            public uint UInt32Value;
        }

        /// <summary>
        /// Sequential by default, X then Y, 8 bytes. The implicit conversions let
        /// System.Drawing.Point values be assigned to and from POINT without casts. The ref
        /// parameters still need a POINT variable, so a Point must be stored in one first.
        /// </summary>
        public struct POINT 
        {
            public int X;
            public int Y;

            public POINT(int x, int y) 
            { 
                X = x; 
                Y = y; 
            }

            public static implicit operator System.Drawing.Point(POINT p)
            {
                return new System.Drawing.Point(p.X, p.Y);
            }

            public static implicit operator POINT(System.Drawing.Point p)
            {
                return new POINT(p.X, p.Y);
            }
        };

        /// <summary>
        /// Two ints in declaration order, 8 bytes. Unlike POINT and RECT, it defines no conversion
        /// to a System.Drawing type.
        /// </summary>
        public struct SIZE 
        {
            public int cx;
            public int cy;

            public SIZE(int cx, int cy) 
            { 
                this.cx = cx;
                this.cy = cy;
            }
        };
        
        /// <summary>
        /// Four ints in declaration order (16 bytes), using edge coordinates rather than position
        /// and size. Serializable affects only .NET serialization, not how the struct is marshaled.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            /// <summary>
            /// Width and Height are differences of edges. Left 10, Top 20, Right 110 and Bottom 70
            /// give Width 100 and Height 50. Edges given in the wrong order produce negative sizes.
            /// </summary>
            public int Height { get { return Bottom - Top; } }
            public int Width { get { return Right - Left; } }
            public System.Drawing.Size Size { get { return new System.Drawing.Size(Width, Height); } }
            /// <summary>
            /// Location is the top-left corner and Size comes from the two differences above, so
            /// together they describe the same area as the four edges.
            /// </summary>
            public System.Drawing.Point Location { get { return new System.Drawing.Point(Left, Top); } }

            // Handy method for converting to a System.Drawing.Rectangle
            public System.Drawing.Rectangle ToRectangle() { return System.Drawing.Rectangle.FromLTRB(Left, Top, Right, Bottom); }
            /// <summary>
            /// Rectangle.Right and Bottom are X + Width and Y + Height. A Rectangle at (10, 20)
            /// sized 100 by 50 becomes edges 10, 20, 110, 70, and ToRectangle's FromLTRB rebuilds
            /// the same rectangle from them.
            /// </summary>
            public static RECT FromRectangle(System.Drawing.Rectangle rectangle)
            {
                return new RECT(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
            }

            public RECT(int left_, int top_, int right_, int bottom_)
            {
                Left = left_;
                Top = top_;
                Right = right_;
                Bottom = bottom_;
            }

            public override int GetHashCode()
            {
                // Mixes the fields with shift-and-or pairs whose shift counts add up to 32 (13 +
                // 19, 26 + 6, 7 + 25). Because >> on int is arithmetic, negative values fill the
                // high bits with ones. Left 0, Top 1, Right 0, Bottom 2 give Width 0 and Height 1,
                // so the result is 0 ^ 8192 ^ 0 ^ 128 = 8320.
                return Left ^ ((Top << 13) | (Top >> 0x13))
                  ^ ((Width << 0x1a) | (Width >> 6))
                  ^ ((Height << 7) | (Height >> 0x19));
            }

            /// <summary>
            /// Lets a RECT be used wherever a System.Drawing.Rectangle is expected, through
            /// ToRectangle.
            /// </summary>
            public static implicit operator System.Drawing.Rectangle(RECT rect)
            {
                return rect.ToRectangle();
            }

            /// <summary>
            /// The reverse conversion goes through FromRectangle, so a Rectangle can be assigned to
            /// a RECT variable before it is passed by ref.
            /// </summary>
            public static implicit operator RECT(System.Drawing.Rectangle rect)
            {
                return FromRectangle(rect);
            }
        }

        /// <summary>
        /// Sequential: a POINT (8 bytes) followed by two doubles, 24 bytes. This is the size that
        /// sets IVWCallbackValue's union size.
        /// </summary>
        public struct ZoomPos
        {
            public POINT Offset;                // The offset from the left top corner of the image to the left top corner of the image window
            public double ZoomRatioX;           // Horizontal factor of size of the image window (screen resolution) related to the natural image size
            public double ZoomRatioY;           // Vertical factor of size of the image window (screen resolution) related to the natural image size
        }
        #endregion

        #region Color Compensation
        /// <summary>
        /// Struct for red compensation
        /// </summary>
        public struct RedCompensationStruct
        {
            /// <summary>
            /// Marshals as a 4-byte count followed by 10 inline ROI entries of 40 bytes each, 404
            /// bytes in all. That is the size the red-compensation helper allocates. The array must
            /// hold exactly 10 elements when Marshal.StructureToPtr copies it, otherwise marshaling
            /// throws. Entries beyond NumOfROI are still copied.
            /// </summary>
            public uint NumOfROI;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ColorCompensationROIStruct[] ColorCompensationROI;
        };

        /// <summary>
        /// Struct for green compensation
        /// </summary>
        public struct GreenCompensationStruct
        {
            /// <summary>
            /// Same 404-byte layout as the red struct. The helper overloads differ only in the
            /// EProcessFunctionType they pass along with it.
            /// </summary>
            public uint NumOfROI;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public ColorCompensationROIStruct[] ColorCompensationROI;
        };

        /// <summary>
        /// struct containing the parameters for a single ROI
        /// </summary>
        public struct ColorCompensationROIStruct
        {
            /// <summary>
            /// A RECT (16 bytes) followed by six uints (24 bytes), 40 bytes per entry with no
            /// padding, since every field is 4-byte aligned.
            /// </summary>
            public RECT RectOfROI;
            public uint BThreshold;
            public uint GThreshold;
            public uint RThreshold;
            public uint BGain;
            public uint GGain;
            public uint RGain;
        };
        #endregion

        #region Undistort

        /// <summary>
        /// Stored in UndistortStruct.InterpolationType as a 4-byte int.
        /// </summary>
        public enum EInterpolationType : int
        {
            InterpolationNone = 0,
            InterpolationBiLinear = 1,
        }

        public struct UndistortStruct
        {
            /// <summary>
            /// Sequential: nine doubles (72 bytes), the 4-byte InterpolationType, then the private
            /// map pointer. In a 64-bit process the pointer is aligned to offset 80, giving 88
            /// bytes in all.
            /// </summary>
            public double OpticalCenterX;
            public double OpticalCenterY;
            public double FocalLengthX;
            public double FocalLengthY;
            public double CoeffK1;
            public double CoeffK2;
            public double CoeffK3;
            public double CoeffP1;
            public double CoeffP2;
            public EInterpolationType InterpolationType;
            /// <summary>
            /// Private, so managed code never assigns it directly. It changes only when
            /// J_Image_ProcessingInit or J_Image_ProcessingFree copies the unmanaged block back
            /// with PtrToStructure. A default or newly built struct holds IntPtr.Zero here.
            /// </summary>
            IntPtr InternalUndistortMap;
        };
        #endregion

        #region Lookup Table
        /// <summary>
        /// Struct for the LUT
        /// </summary>
        public struct LUTInfo 
        {
            /// <summary>
            /// Three uints followed by three pointers. In a 64-bit process, 4 padding bytes follow
            /// Colors, making 40 bytes. Copying the struct duplicates the pointers but not the
            /// tables they address.
            /// </summary>
            public uint LUTEntries;
            public uint PixelDepth;
            public uint Colors;
            public IntPtr LutR;
            public IntPtr LutG;
            public IntPtr LutB;
        };
        #endregion

        #region Histogram
        /// <summary>
        /// Struct for histograms
        /// </summary>
        public struct HistogramInfo 
        {
            /// <summary>
            /// Same shape and size as LUTInfo. The three pointers address bin arrays that a copy of
            /// the struct shares.
            /// </summary>
            public uint HistEntries;
            public uint PixelDepth;
            public uint Colors;
            public IntPtr HistR;
            public IntPtr HistG;
            public IntPtr HistB;
        };
        #endregion

        #region Event Infos

        /// <summary>
        /// Union for the DeviceEventData
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
	    public struct EventInfoData
	    {
		    /// <summary>
		    /// Holds the single uint that J_Event_GetInfo writes for NUM_ENTRYS_IN_QUEUE.
		    /// </summary>
		    [FieldOffset(0)]
		    public uint NumEntriesInQueue;
	    };
        #endregion

        #region Device Callback Information

        /// <summary>
        /// Enumeration for view window callbacks
        /// </summary>		
        public enum EIVWCallbackType : uint
        {
            /// <summary>
            /// Each member is a separate bit from 0x0001 to 0x0100, so several can be ORed into one
            /// uint mask, the type IVWOptionValue.UInt32Value holds.
            /// </summary>
            J_IVW_CB_WINDOW_MOVE = 0x0001,
            J_IVW_CB_WINDOW_SIZE = 0x0002,
            J_IVW_CB_MOUSE_MOVE = 0x0004,
            J_IVW_CB_MOUSE_LBUTTON_DOWN = 0x0008,
            J_IVW_CB_MOUSE_LBUTTON_UP = 0x0010,
            J_IVW_CB_MOUSE_RBUTTON_DOWN = 0x0020,
            J_IVW_CB_MOUSE_RBUTTON_UP = 0x0040,
            J_IVW_CB_ZOOM_POS = 0x0080,
            J_IVW_CB_AREA_SELECT = 0x0100
        }

        #endregion // Device Callback

        #region Adv Methods Enumerations

        public enum EIVWWindowType : int
        {
            /// <summary>
            /// Passed to J_Image_OpenViewWindowEx. The later members count up from 0 implicitly.
            /// </summary>
            Overlapped = 0,			// Overlapped window thats stays always on top of the others
            Child,						// A child window thats stays always in the parents client area
            ChildStretch,				// A child window that stretches the image to fit into the client area
            OverlappedStretch,			// An overlapped window thats stays always on top of the others
        }

        public enum EIVWOptionType : int
        {
            /// <summary>
            /// Passed to J_Image_SetViewWindowOption and J_Image_GetViewWindowOption. Each value
            /// travels in IVWOptionValue as either its bool or its uint view.
            /// </summary>
            MouseZoom = 0,
            MouseCursor = 1,
            CallbackMask = 2,
        }

        public enum EFlipType : int
        {
            /// <summary>
            /// Passed to J_Image_Flip. FlipVertically is 1.
            /// </summary>
            FlipHorizontally = 0,
            FlipVertically,
        }

        public enum ERotateType : int
        {
            /// <summary>
            /// Passed to J_Image_Rotate. Rotate180Deg is 2.
            /// </summary>
            Rotate90DegCw = 0,
            Rotate90DegCcw,
            Rotate180Deg
        }

        ///<summary>
        /// Enumeration used for red/green compensation processing
        ///</summary>
        public enum EProcessFunctionType : int
        {
            /// Processing Funktion
            RedCompensation                = 0,
            /// <summary>
            /// The helper overloads pick the Multi member when UseMultiProcessor is true and the
            /// plain one otherwise: red uses 0 or 1, green 2 or 3, and lens distortion 10 or 11.
            /// </summary>
            RedCompensationMulti,

            GreenCompensation,
            GreenCompensationMulti,

            /// <summary>
            /// Restarts at 10. MapInit (12) and MapFree (13) are the values that
            /// J_Image_ProcessingInit and J_Image_ProcessingFree pass.
            /// </summary>
            LensDistortion                 = 10,
            LensDistortionMulti,
            LensDistortionMapInit,
            LensDistortionMapFree
        }

        ///<summary>
        ///  Enumeration used for conversion between color formats.
        ///</summary>
        public enum EColorConversionPixelFormat : int
        {
            /// <summary>
            /// Counts up from 0 to 10. Used by J_Image_ConvertImage and by the J_Image_Malloc
            /// overload bound to J_Image_MallocEx.
            /// </summary>
            PixelFormatNone = 0,
            PixelFormat24BitSwapRB,
            PixelFormat8BitY,
            PixelFormat24BitUYV,
            PixelFormat24BitYCBCR,
            PixelFormat48BitSwapRB,
            PixelFormat16BitY,
            PixelFormatSwapRB,
            PixelFormatY,
            PixelFormat3YH,
            PixelFormat3YV
        }

        ///<summary>
        /// Enumertation used for color interpolation.
        ///</summary>
        public enum EColorInterpolationAlgorithm : int
        {
            /// <summary>
            /// Passed to the Ex overloads of J_Image_ShowImage, J_Image_FromRawToDIB and
            /// J_Image_FromRawToImage. Each algorithm at an even value is followed by a
            /// multiprocessor variant at the next odd one.
            /// </summary>
            BayerStandard = 0,
            BayerStandardMultiprocessor = 1,
            BayerExtended = 2,
            BayerExtendedMultiprocessor = 3,
            BayerSimple = 4,
            BayerSimpleMultiprocessor = 5,
            BayerFast = 6,
            BayerFastMultiprocessor = 7,
            RI = 8,
        }

        public enum ESaveFileFormat: int
        {
            /// <summary>
            /// Starts at 1, so default(ESaveFileFormat) is 0 and names no format. Jpeg to RAW count
            /// up to 5.
            /// </summary>
            Tiff  = 1,			// TIFF file format 
				Jpeg,			// JPEG file format
				Bmp,			// BMP file format
				Jai,			// JAI file format
				RAW				// RAW file format
        };


        #endregion

        #region J_Factory.dll
        /// <summary>
        /// Every import in this class loads Jai_Factory.dll with Cdecl, whatever its region is
        /// called. The runtime loads the library at the first call, which is why IsAvailable can
        /// catch DllNotFoundException. With no CharSet set, the file name is marshaled as ANSI. The
        /// factory handle returned through out is the first argument of the other J_Factory calls
        /// and of J_Camera_Open.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_Open(string RegistryFileName, out IntPtr FactoryHandle);

        /// <summary>
        /// Takes the handle from J_Factory_Open.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_Close(IntPtr FactoryHandle);

        /// <summary>
        /// The builder must already have capacity. BufferSize goes in by reference, as IsAvailable
        /// does with its builder's Capacity.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetInfo(EFactoryInfoType InfoType, System.Text.StringBuilder InfoString, ref int BufferSize);

        /// <summary>
        /// A bool passed by ref marshals as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_UpdateCameraList(IntPtr FactoryHandle, ref bool HasChanged);

        /// <summary>
        /// The count comes back through a ref UInt32. J_Factory_GetCameraIDByIndex below takes a
        /// signed Int32 index.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetNumOfCameras(IntPtr FactoryHandle, ref UInt32 NumOfCameras);

        /// <summary>
        /// The StringBuilder must already have its capacity allocated. Size passes that capacity
        /// in and gives the length used back.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetCameraIDByIndex(IntPtr FactoryHandle, Int32 Index, System.Text.StringBuilder CameraID, ref UInt32 Size);

        /// <summary>
        /// CameraID goes out as an ANSI string. The answer lands in InfoString, with Size by
        /// reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetCameraInfo(IntPtr FactoryHandle, string CameraID, ECameraInfoType InfoType, System.Text.StringBuilder InfoString, ref UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_EnableForceIp(IntPtr FactoryHandle, UInt32 ForceEnabled);

        /// <summary>
        /// Takes no handle. Both error helpers call it as soon as they see GenICamError, and read
        /// the returned arrays through the struct's Description and NodeName.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_GetGenICamErrorInfo(ref GenICamErrorInfo genICamErrorInfo);

        /// <summary>
        /// The acknowledgement buffer is a bare IntPtr, so the caller allocates and frees it.
        /// NumOfAck goes by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Factory_SendActionCommand(IntPtr FactoryHandle, uint DeviceKey, uint GroupKey, uint GroupMask, IntPtr pAckBufferArray, ref uint NumOfAck);
        #endregion

        #region J_Camera.dll
        /// <summary>
        /// Needs a factory handle from J_Factory_Open and a camera ID string. The handle it returns
        /// is the first argument of the J_Camera calls, including the ones that create streams and
        /// register events.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_Open(IntPtr FactoryHandle, string CameraID, out IntPtr CameraHandle);

        /// <summary>
        /// Adds EDeviceAccessFlags and a UInt32 McIP to the plain open.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_OpenMc(IntPtr FactoryHandle, string CameraID, out IntPtr CameraHandle, EDeviceAccessFlags OpenFlags, UInt32 McIP);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_Close(IntPtr CameraHandle);

        /// <summary>
        /// Reads a feature by its name string in one call, without first fetching a node handle as
        /// the J_Node calls require.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetValueInt64(IntPtr CameraHandle, string NodeName, ref Int64 Value);
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetValueDouble(IntPtr CameraHandle, string NodeName, ref double Value);
        /// <summary>
        /// The value comes back in the builder, and SizeValueStr goes by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetValueString(IntPtr CameraHandle, string NodeName, System.Text.StringBuilder ValueStr, ref UInt32 SizeValueStr);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SetValueInt64(IntPtr CameraHandle, string NodeName, Int64 Value);
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SetValueDouble(IntPtr CameraHandle, string NodeName, double Value);
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_SetValueString(IntPtr CameraHandle, string NodeName, string ValueStr);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_ExecuteCommand(IntPtr CameraHandle, string NodeName);

        /// <summary>
        /// Data is an unmanaged buffer the caller supplies, and Size goes by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_ReadData(IntPtr CameraHandle, Int64 Address, IntPtr Data, ref UInt32 Size);

        /// <summary>
        /// This overload pins the managed byte array for the duration of the call and passes the
        /// address of its first element.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_WriteData(IntPtr CameraHandle, Int64 Address, byte[] Data, ref UInt32 Size);

        /// <summary>
        /// This overload takes memory the caller already holds as an IntPtr, so nothing is pinned
        /// for it.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_WriteData(IntPtr CameraHandle, Int64 Address, IntPtr Data, ref UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetConfigInfo(IntPtr CameraHandle, EConfInfoType InfoType, System.Text.StringBuilder InfoString, ref uint Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNumOfNodes(IntPtr CameraHandle, ref UInt32 NumOfNodes);

        /// <summary>
        /// Index is UInt32 here, while the camera list above takes an Int32.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNodeByIndex(IntPtr CameraHandle, UInt32 Index, out IntPtr NodeHandle);

        /// <summary>
        /// Returns a node handle through out, for the J_Node functions.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNodeByName(IntPtr CameraHandle, string NodeName, out IntPtr NodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNumOfSubFeatures(IntPtr CameraHandle, string ParentNodeName, ref UInt32 NumOfSubFeatures);

        /// <summary>
        /// Sub-features are found by the parent node's name string plus an index, not by a parent
        /// node handle.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetSubFeatureByIndex(IntPtr CameraHandle, string ParentNodeName, UInt32 Index, out IntPtr NodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetFeatureByName(IntPtr CameraHandle, string FeatureNodeName, out IntPtr NodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_InvalidateNodes(IntPtr CameraHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetNumOfDataStreams(IntPtr CameraHandle, ref UInt32 NumOfDataStreams);

        /// <summary>
        /// The DSHandle returned here is the first argument of the J_DataStream calls.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_CreateDataStream(IntPtr CameraHandle, UInt32 Channel, out IntPtr DSHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_CreateDataStreamMc(IntPtr CameraHandle, UInt32 Channel, out IntPtr DSHandle, UInt32 McIP);

        /// <summary>
        /// CharSet.Auto sends SettingsFileName as UTF-16 on Windows, unlike the ANSI strings of
        /// imports without a CharSet. The runtime may also look for an entry point with a W suffix
        /// first.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Camera_SaveSettings(IntPtr CameraHandle, string SettingsFileName, ESaveSettingsFlag SaveFlag);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Camera_LoadSettings(IntPtr CameraHandle, string SettingsFileName, ELoadSettingsFlag LoadFlag);

        /// <summary>
        /// Uses the same StringBuilder-plus-size-by-reference pattern as the other text queries.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_GetSettingsValidationErrorInfo(IntPtr CameraHandle, System.Text.StringBuilder ErrorInfoBuffer, ref uint Size);

        #endregion

        #region J_DataStream
        /// <summary>
        /// The IntPtr parameter means the marshaler pins nothing for Buffer.
        /// J_DataStream_RevokeBuffer later returns it through BufferPtr, so the memory has to stay
        /// allocated and in place until then. Memory from Marshal.AllocHGlobal fits that need; a
        /// managed array that is not pinned can move.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_AnnounceBuffer(IntPtr DSHandle, IntPtr Buffer, UInt32 BufferSize, IntPtr PrivateData, out IntPtr BufferHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_FlushQueue(IntPtr DSHandle, EAcqQueueType QueueType);

        /// <summary>
        /// NumImages is a 64-bit count, passed together with EAcqStartFlags.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_StartAcquisition(IntPtr DSHandle, EAcqStartFlags Flags, ulong NumImages);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_StopAcquisition(IntPtr DSHandle, EAcqStopFlags Flags);

        /// <summary>
        /// Fills a StreamInfoStruct for one EStreamInfoCmd, with Size by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetStreamInfo(IntPtr DSHandle, EStreamInfoCmd Cmd, ref StreamInfoStruct Info, ref UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetBufferID(IntPtr DSHandle, uint Index, out IntPtr BufferHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_Close(IntPtr DSHandle);

        /// <summary>
        /// Returns, through BufferPtr and PrivateDataPtr, the addresses that were given to
        /// J_DataStream_AnnounceBuffer, so the caller can release them afterwards.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_RevokeBuffer(IntPtr DSHandle, IntPtr BufferHandle, ref IntPtr BufferPtr, ref IntPtr PrivateDataPtr);

        /// <summary>
        /// Takes the BufferHandle that J_DataStream_AnnounceBuffer gave back.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_QueueBuffer(IntPtr DSHandle, IntPtr BufferHandle);

        /// <summary>
        /// Fills BufferInfoStruct for one EBufferInfoCmd, with Size by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetBufferInfo(IntPtr DSHandle, IntPtr BufferHandle, EBufferInfoCmd Cmd, ref BufferInfoStruct BufferInfo, ref UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_GetParam(IntPtr DSHandle, EDataStreamParamCmd Cmd, ref StreamParameterStruct StreamParameter, ref UInt32 Size);

        /// <summary>
        /// Takes the parameter struct by ref even when setting, like J_DataStream_GetParam.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_SetParam(IntPtr DSHandle, EDataStreamParamCmd Cmd, ref StreamParameterStruct StreamParameter, ref UInt32 Size);
        #endregion

        #region J_Event.dll
        /// <summary>
        /// The struct comes back through out, so the 556-byte DeviceEventData needs no initialising
        /// first. Size goes by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_GetData(System.IntPtr EventHandle, out DeviceEventData EventData, ref System.UInt32 Size);

        /// <summary>
        /// Writes the queue count into EventInfoData through out.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_GetInfo(System.IntPtr EventHandle, EEventInfoID EventInfoID, out EventInfoData EventInfo, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_Flush(System.IntPtr EventHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_Close(System.IntPtr EventHandle);

        /// <summary>
        /// The overloads are chosen by the third argument's type. A SafeWaitHandle is kept from
        /// being released while the call runs.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_RegisterEvent(System.IntPtr CameraHandle, EDeviceEventType EventType, SafeWaitHandle WaitHandle, out IntPtr EventHandle);

        /// <summary>
        /// This overload takes a condition handle as a plain IntPtr, as made by
        /// J_Event_CreateCondition.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_RegisterEvent(System.IntPtr CameraHandle, EDeviceEventType EventType, System.IntPtr ConditionHandle, out IntPtr EventHandle);

        /// <summary>
        /// Unregisters by event type only; no event handle is passed.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Camera_UnRegisterEvent(System.IntPtr CameraHandle, EDeviceEventType EventType);

        /// <summary>
        /// Same SafeWaitHandle and condition-handle pairing as for cameras, keyed by the stream
        /// handle.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_RegisterEvent(System.IntPtr DSHandle, EDeviceEventType EventType, SafeWaitHandle	WaitHandle, out IntPtr EventHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_RegisterEvent(System.IntPtr DSHandle, EDeviceEventType EventType, System.IntPtr ConditionHandle, out IntPtr EventHandle);

        /// <summary>
        /// Unregisters by stream handle and event type only.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_DataStream_UnRegisterEvent(System.IntPtr DSHandle, EDeviceEventType EventType);

        /// <summary>
        /// The handle comes back through a ref IntPtr, so the caller's variable must be assigned
        /// beforehand.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_CreateCondition(ref IntPtr ConditionHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_SignalCondition(System.IntPtr ConditionHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_ExitCondition(System.IntPtr ConditionHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_ResetCondition(System.IntPtr ConditionHandle);

        /// <summary>
        /// The timeout is a UInt32. The outcome comes back through WaitResult as an
        /// ECondWaitResult.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_WaitForCondition(System.IntPtr ConditionHandle, System.UInt32 timeout, ref ECondWaitResult WaitResult);

        /// <summary>
        /// nCount travels separately from the array, which is marshaled as a pointer to its first
        /// element. nCount must therefore not exceed ConditionHandles.Length.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_WaitForMultipleConditions(System.Int32 nCount, IntPtr[] ConditionHandles, System.UInt32 timeout, ref ECondWaitResult WaitResult);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Event_CloseCondition(System.IntPtr ConditionHandle);
        #endregion

        #region J_Node.dll
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetAccessMode(System.IntPtr NodeHandle, ref EConfAccessMode AccessMode);

        /// <summary>
        /// FullQualified is a UInt32 flag, and the name comes back in Buffer with Size by
        /// reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetName(System.IntPtr NodeHandle, System.Text.StringBuilder Buffer, ref System.UInt32 Size, System.UInt32 FullQualified);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNameSpace(System.IntPtr NodeHandle, ref EConfNameSpace NameSpace);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetVisibility(System.IntPtr NodeHandle, ref EConfVisibility Visibility);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_Invalidate(System.IntPtr NodeHandle);

        /// <summary>
        /// This and the other Is queries return their flags as UInt32 through ref, not as bool.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsCachable(System.IntPtr NodeHandle, ref System.UInt32 IsCachable);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetCachingMode(System.IntPtr NodeHandle, ref EConfCachingMode CachingMode);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetPollingTime(System.IntPtr NodeHandle, ref System.Int64 PollingTime);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetToolTip(System.IntPtr NodeHandle, System.Text.StringBuilder ToolTip, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDescription(System.IntPtr NodeHandle, System.Text.StringBuilder Description, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDisplayName(System.IntPtr NodeHandle, System.Text.StringBuilder DisplayName, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEventID(System.IntPtr NodeHandle, System.Text.StringBuilder EventID, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsStreamable(System.IntPtr NodeHandle,	ref System.UInt32 IsStreamable);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfProperties(IntPtr NodeHandle,	ref uint NumOfProperties);

        /// <summary>
        /// Property names are read by index into a builder. J_Node_GetNumOfProperties gives the
        /// count.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetPropertyNameByIndex(IntPtr NodeHandle,	uint Index,	System.Text.StringBuilder PropertyName,	ref System.UInt32 Size);

        /// <summary>
        /// PropertyName is explicitly marshaled as LPStr. The value and the attribute come back in
        /// two separate builders, each with its own size by reference.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetPropertyByName(IntPtr NodeHandle,	[MarshalAs(UnmanagedType.LPStr)]string PropertyName,System.Text.StringBuilder ValueStr,	ref System.UInt32 SizeValueStr,	System.Text.StringBuilder AttributeStr,	ref System.UInt32 SizeAttributeStr);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_ImposeAccessMode(System.IntPtr NodeHandle, EConfAccessMode AccessMode);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_ImposeVisibility(System.IntPtr NodeHandle, EConfVisibility Visibility);

        /// <summary>
        /// Returns the alias through out, unlike the typed alias getters below, which use ref.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetAlias(System.IntPtr NodeHandle, out IntPtr AliasNodeHandle);

        /// <summary>
        /// The delegate becomes a function pointer only during this call's marshaling. The caller
        /// must keep the NodeChangeDelegate instance referenced while the registration lasts, or it
        /// can be collected.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_RegisterCallback(System.IntPtr NodeHandle, NodeChangeDelegate NodeChangeDelegateFunction);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetType(System.IntPtr NodeHandle,	ref EConfNodeType NodeType);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsSelector(System.IntPtr NodeHandle,	ref System.UInt32 IsSelector);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfSelectedFeatures(System.IntPtr NodeHandle, ref uint NumOfSelectedFeatures);

        /// <summary>
        /// Selected features are fetched by index up to the count from
        /// J_Node_GetNumOfSelectedFeatures.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetSelectedFeatureByIndex(IntPtr NodeHandle,	uint Index, out IntPtr SelectedNodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfSelectingFeatures(IntPtr NodeHandle, ref uint NumOfSelectingFeatures);

        /// <summary>
        /// Selecting features use the same count-then-index pattern.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetSelectingFeatureByIndex(IntPtr NodeHandle,	uint Index, out IntPtr SelectingNodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetRepresentation(System.IntPtr NodeHandle, ref EConfRepresentation Representation);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetUnit(System.IntPtr NodeHandle, System.Text.StringBuilder Unit, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDocuURL(System.IntPtr NodeHandle, System.Text.StringBuilder DocuURL, ref System.UInt32 Size);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIsDeprecated(System.IntPtr NodeHandle, ref System.UInt32 IsDeprecated);


        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMinInt64(System.IntPtr NodeHandle, ref System.Int64 Min);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMaxInt64(System.IntPtr NodeHandle, ref System.Int64 Max);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetInc(System.IntPtr NodeHandle, ref System.Int64 Inc);

        /// <summary>
        /// A C# bool parameter marshals as a 4-byte Win32 BOOL unless MarshalAs says otherwise.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueInt64(System.IntPtr NodeHandle, bool Verify, System.Int64 Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueInt64(System.IntPtr NodeHandle, bool Verify, ref System.Int64 Value);


        /// <summary>
        /// Uses ref rather than out, so C# requires the caller's IntPtr to be assigned before the
        /// call.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetFloatAlias(System.IntPtr NodeHandle, ref IntPtr FloatNodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMinDouble(System.IntPtr NodeHandle, ref double Min);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetMaxDouble(System.IntPtr NodeHandle, ref double Max);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueDouble(System.IntPtr NodeHandle, bool Verify, double Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueDouble(System.IntPtr NodeHandle, bool Verify, ref double Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDisplayNotation(System.IntPtr NodeHandle, ref EDisplayNotation Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetDisplayPrecision(System.IntPtr NodeHandle,	ref System.Int64 Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetFloatHasInc(System.IntPtr NodeHandle,	ref System.UInt32 Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetFloatInc(System.IntPtr NodeHandle, ref double Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetIntAlias(System.IntPtr NodeHandle, ref IntPtr IntegerNodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEnumAlias(System.IntPtr NodeHandle, ref IntPtr EnumNodeHandle);

        /// <summary>
        /// Enumeration entries are read in three steps: the count, then an entry handle by index,
        /// then that entry's Int64 value through J_Node_GetEnumEntryValue.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetNumOfEnumEntries(System.IntPtr NodeHandle, ref System.UInt32 NumOfEnumEntries);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEnumEntryByIndex(System.IntPtr NodeHandle, System.UInt32 Index, out IntPtr EnumNodeHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetEnumEntryValue(System.IntPtr EnumNodeHandle, ref System.Int64 Value);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_ExecuteCommand(System.IntPtr NodeHandle);

        /// <summary>
        /// The completion state comes back as a UInt32 through ref.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetCommandIsDone(System.IntPtr NodeHandle, ref System.UInt32 IsDone);

        /// <summary>
        /// The value is explicitly marshaled as LPStr, an ANSI string.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueString(System.IntPtr NodeHandle, bool Verify, [MarshalAs(UnmanagedType.LPStr)]string ValueStr);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueString(System.IntPtr NodeHandle, bool Verify, System.Text.StringBuilder ValueStr, ref System.UInt32 SizeValueStr);

        /// <summary>
        /// pBuffer is caller-owned unmanaged memory of at least Length bytes.
        /// J_Node_GetRegisterLength gives a length to size it.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_SetValueRegister(System.IntPtr NodeHandle, System.IntPtr pBuffer, ulong Length);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetValueRegister(System.IntPtr NodeHandle, System.IntPtr pBuffer, ulong Length);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetRegisterLength(System.IntPtr NodeHandle, ref ulong pLength);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Node_GetRegisterAddress(System.IntPtr NodeHandle, ref ulong pAddress);
        #endregion

        #region Jai_Image.dll (Advanced classes)
        /// <summary>
        /// CharSet.Auto sends WindowName as UTF-16 on Windows. The window handle comes back through
        /// out and is the first argument of the other view-window calls.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_OpenViewWindow(String WindowName, [MarshalAs(UnmanagedType.Struct)] ref POINT Point, [MarshalAs(UnmanagedType.Struct)] ref SIZE MaxSize, out IntPtr WindowHandle);

        /// <summary>
        /// Takes a window type, a frame RECT and a parent window handle, and otherwise works like
        /// J_Image_OpenViewWindow.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_OpenViewWindowEx(EIVWWindowType WindowType, String WindowName, [MarshalAs(UnmanagedType.Struct)] ref RECT FrameRect, [MarshalAs(UnmanagedType.Struct)] ref SIZE MaxSize, IntPtr hParent, out IntPtr WindowHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CloseViewWindow(IntPtr WindowHandle);
        
        /// <summary>
        /// Without a Bayer algorithm, this name binds to the native J_Image_ShowImage. Gains are
        /// passed as UInt32.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ShowImage(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        /// <summary>
        /// The C# name is the same, but EntryPoint routes this overload to J_Image_ShowImageEx.
        /// Passing an EColorInterpolationAlgorithm is what selects it.
        /// </summary>
        [DllImport("Jai_Factory.dll", EntryPoint = "J_Image_ShowImageEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ShowImage(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, EColorInterpolationAlgorithm BayerAlgorithm, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        /// <summary>
        /// ZoomRatio is a single Int32 here, while the Ex form takes separate doubles for each
        /// axis.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetImageOffset(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref POINT Offset, Int32 ZoomRatio);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetImageOffsetEx(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref POINT Offset, double ZoomRatioX, double ZoomRatioY);

        /// <summary>
        /// The offset and both ratios come back through ref parameters.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetImageOffsetEx(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref POINT Offset, ref double ZoomRatioX, ref double ZoomRatioY);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MoveViewWindow(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref POINT Point);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ResizeChildWindow(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref RECT Rect);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetViewWindowRect(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref RECT Rect);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetFrameWindowRect(IntPtr WindowHandle, [MarshalAs(UnmanagedType.Struct)] ref RECT Rect);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_SetViewWindowTitle(IntPtr WindowHandle, String WindowTitle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetViewWindowOption(IntPtr WindowHandle, EIVWOptionType Option, ref IVWOptionValue OptionValue);

        /// <summary>
        /// Reads back through the same IVWOptionValue union that the setter takes.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetViewWindowOption(IntPtr WindowHandle, EIVWOptionType Option, ref IVWOptionValue OptionValue);

        /// <summary>
        /// CBObject is an opaque IntPtr handed back with callbacks. The delegate must outlive the
        /// registration, since only its function pointer stays on the native side.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetViewWindowCallback(IntPtr WindowHandle, IntPtr CBObject, ImageViewWindowCallBack CallbackDelegate);

        /// <summary>
        /// The callback goes in as a raw IntPtr, and the stream handle returned here is released
        /// with J_Image_CloseStream. J_Image_GetStreamHandle turns it into a DSHandle for the
        /// J_DataStream calls.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_OpenStream(IntPtr CameraHandle, UInt32 Channel, IntPtr CBObject, IntPtr CallbackDelegate, out IntPtr StreamHandle, UInt32 BufferSize, UInt32 McIP);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_OpenStreamLight(IntPtr CameraHandle, UInt32 Channel, out IntPtr StreamHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CloseStream(IntPtr StreamHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetStreamInfo(IntPtr StreamHandle, EStreamInfoCmd Cmd, ref StreamInfoStruct Info, ref UInt32 Size);

        /// <summary>
        /// Maps an image-level stream handle to the data-stream handle inside it.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetStreamHandle(IntPtr StreamHandle, out IntPtr DSHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToDIB([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        /// <summary>
        /// EntryPoint sends this overload to J_Image_FromRawToDIBEx. Only the extra Bayer algorithm
        /// distinguishes it from the one above.
        /// </summary>
        [DllImport("Jai_Factory.dll", EntryPoint = "J_Image_FromRawToDIBEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToDIB([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, EColorInterpolationAlgorithm BayerAlgorithm, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToImage([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        /// <summary>
        /// EntryPoint sends this overload to J_Image_FromRawToImageEx.
        /// </summary>
        [DllImport("Jai_Factory.dll", EntryPoint = "J_Image_FromRawToImageEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FromRawToImage([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, EColorInterpolationAlgorithm BayerAlgorithm, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ConvertImage([MarshalAs(UnmanagedType.Struct)] ref ImageInfo InputImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo OutputImageInfo, EColorConversionPixelFormat ConversionPixelFormat);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetGain(IntPtr StreamHandle, UInt32 RGain, UInt32 GGain, UInt32 BGain);

        /// <summary>
        /// The three gains come back through ref UInt32 parameters.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetGain(IntPtr StreamHandle, ref UInt32 RGain, ref UInt32 GGain, ref UInt32 BGain);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ExecuteWhiteBalance(IntPtr StreamHandle);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocHDR([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo1, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo2, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo);

        /// <summary>
        /// Returns through ref which image is brighter (as a byte), two black levels and a dark
        /// gain, the same kinds of values that J_Image_FuseHDR takes.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_AnalyzeHDR([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo1, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo2, ref byte Image1IsBrighter, ref int BlackLevelImage1, ref int BlackLevelImage2, ref float DarkGain);

        /// <summary>
        /// Takes the brighter image first, then the darker one. LogarithmicOutput is a byte, not a
        /// bool.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FuseHDR([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BrighterImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo DarkerImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo OutputImage, int BrighterBlackLevel, int DarkerBlackLevel, float DarkGain, float DualSlopeGain, byte LogarithmicOutput);

        /// <summary>
        /// Sizes and allocates the tables in LUTInfo from the given ImageInfo. J_Image_FreeLUT
        /// takes the same struct.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocLUT([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, [MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FreeLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo);

        /// <summary>
        /// Converts from a source LUTInfo into a destination LUTInfo, both by ref.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ConvertLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo SourceLUTInfo, [MarshalAs(UnmanagedType.Struct)] ref LUTInfo DestinationLUTInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_LUT([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, [MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateGammaLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, UInt32 ColorIndex, double gamma);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ApplyGammaToLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, UInt32 ColorIndex, double gamma);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateLinearLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, UInt32 ColorIndex, UInt32 X1, UInt32 X2, UInt32 Y1, UInt32 Y2);

        /// <summary>
        /// The two knee points pass as POINT values, not by ref.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateKneeLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, UInt32 ColorIndex, POINT knee1, POINT knee2);

        /// <summary>
        /// The value is addressed by color index and table index, and comes back through ref.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetLUTValue([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, UInt32 ColorIndex, UInt32 LUTIndex, ref UInt32 pLUTValue);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetLUTValue([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, UInt32 ColorIndex, UInt32 LUTIndex, UInt32 LUTValue);

        /// <summary>
        /// CharSet.Auto sends FileName as UTF-16 on Windows.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_SaveLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, String FileName);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_LoadLUT([MarshalAs(UnmanagedType.Struct)] ref LUTInfo LUTInfo, String FileName);

        /// <summary>
        /// Sizes and allocates the bins in HistogramInfo from the given ImageInfo.
        /// J_Image_FreeHistogram takes the same struct.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocHistogram([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, [MarshalAs(UnmanagedType.Struct)] ref HistogramInfo HistogramInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_FreeHistogram([MarshalAs(UnmanagedType.Struct)] ref HistogramInfo HistogramInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ClearHistogram([MarshalAs(UnmanagedType.Struct)] ref HistogramInfo HistogramInfo);

        /// <summary>
        /// Counts only the pixels inside MeasureRect, given as edge coordinates.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_CreateHistogram([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, [MarshalAs(UnmanagedType.Struct)] ref RECT MeasureRect, [MarshalAs(UnmanagedType.Struct)] ref HistogramInfo HistogramInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetHistogramValue([MarshalAs(UnmanagedType.Struct)] ref HistogramInfo HistogramInfo, UInt32 ColorIndex, UInt32 HistogramIndex, ref UInt32 pHistogramValue);

        /// <summary>
        /// Works on a single ImageInfo; there is no separate output struct.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Flip([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, EFlipType flipType);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Rotate([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, ERotateType rotateType);

        /// <summary>
        /// Parameters is an untyped pointer. The helper overloads below fill it with a red, green
        /// or undistort struct matching the EProcessFunctionType they pass.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Processing([MarshalAs(UnmanagedType.Struct)] ref ImageInfo ImageInfo, EProcessFunctionType ProcessingFunction, IntPtr Parameters);

        /// <summary>
        /// Takes separate input and output images. The lens-distortion helper uses this form.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_ProcessingEx([MarshalAs(UnmanagedType.Struct)] ref ImageInfo InputImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo OutputImageInfo, EProcessFunctionType ProcessingFunction, IntPtr Parameters);
        #endregion

        #region Jai_Image.dll

        /// <summary>
        /// Fills BufferInfo from AqImageInfo. J_Image_Free takes the same BufferInfo.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Malloc([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo);
        
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_MallocDIB([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo);

        /// <summary>
        /// EntryPoint routes this overload to J_Image_MallocEx, chosen when a conversion format is
        /// passed.
        /// </summary>
        [DllImport("Jai_Factory.dll", EntryPoint = "J_Image_MallocEx", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Malloc([MarshalAs(UnmanagedType.Struct)] ref ImageInfo AqImageInfo, [MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, EColorConversionPixelFormat ConversionPixelFormat);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_Free([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_SaveFile([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, String FileName);

        /// <summary>
        /// Adds an ESaveFileFormat and a byte encoder parameter to the plain save.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_SaveFileEx([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, String FileName, ESaveFileFormat FileFormat, byte EncoderParameter);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_SaveFileRaw([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, String FileName);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Auto)]
        public static extern EFactoryError J_Image_LoadFileRaw([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, String FileName);

        /// <summary>
        /// Reads one pixel at an integer POINT into a PixelValue union.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetPixel([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, [MarshalAs(UnmanagedType.Struct)] ref POINT Point, [MarshalAs(UnmanagedType.Struct)] ref PixelValue Pixel);

        /// <summary>
        /// Takes double coordinates instead of a POINT.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetPixelEx([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, double XPos, double YPos, [MarshalAs(UnmanagedType.Struct)] ref PixelValue Pixel);

        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_SetPixel([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, [MarshalAs(UnmanagedType.Struct)] ref POINT Point, [MarshalAs(UnmanagedType.Struct)] ref PixelValue Pixel);

        /// <summary>
        /// Averages the pixels inside MeasureRect into a single PixelValue.
        /// </summary>
        [DllImport("Jai_Factory.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern EFactoryError J_Image_GetAverage([MarshalAs(UnmanagedType.Struct)] ref ImageInfo BufferInfo, [MarshalAs(UnmanagedType.Struct)] ref RECT MeasureRect, [MarshalAs(UnmanagedType.Struct)] ref PixelValue RGBAverage);
        #endregion

        #region Helper methods

        /// <summary>
        /// Throws a FactoryErrorException describing the error, unless the error is Success.
        /// </summary>
        public static void ThrowFactoryException(EFactoryError error)
        {
            // Success falls through to break and the method returns normally. Every other value
            // throws, so any import's result can be wrapped, as in
            // ThrowFactoryException(J_Camera_Close(handle)).
            switch (error)
            {
                case EFactoryError.Success:
                    break;
                case EFactoryError.InvalidBufferSize:
                    throw new FactoryErrorException("Invalid Buffer Size");
                case EFactoryError.InvalidHandle:
                    throw new FactoryErrorException("Invalid Handle");
                case EFactoryError.InvalidID:
                    throw new FactoryErrorException("Invalid ID");
                case EFactoryError.AccessDenied:
                    throw new FactoryErrorException("Access Denied");
                case EFactoryError.NoData:
                    throw new FactoryErrorException("No Data");
                case EFactoryError.Error:
                    // The message here is "Error", while GetFactoryErrorString returns "Generic
                    // Error" for the same code.
                    throw new FactoryErrorException("Error");
                case EFactoryError.InvalidParameter:
                    throw new FactoryErrorException("Invalid Parameter");
                case EFactoryError.Timeout:
                    throw new FactoryErrorException("Timeout");
                case EFactoryError.InvalidFilename:
                    throw new FactoryErrorException("Invalid File Name");
                case EFactoryError.InvalidAddress:
                    throw new FactoryErrorException("Invalid Address");
                case EFactoryError.FileIO:
                    throw new FactoryErrorException("File I/O Error");
                case EFactoryError.GenICamError:
                    {
                        // A fresh struct is passed by reference so that the marshaler copies the
                        // library's error text into its arrays. The call's own return value is not
                        // checked, and the throw follows either way.
                        GenICamErrorInfo errorInfo = new GenICamErrorInfo();
                        J_Factory_GetGenICamErrorInfo(ref errorInfo);
                        // A node named Width with the description "out of range" would give
                        // GenICam Error: Node='Width', Description='out of range'.
                        throw new FactoryErrorException("GenICam Error: Node='" + errorInfo.NodeName + "', Description='" + errorInfo.Description + "'");
                    }
                // Reached by every code without a case, including any integer outside the declared
                // members.
                default:
                    throw new FactoryErrorException("Unknown JAI SDK Factory error!");
            }
        }

        /// <summary>
        /// Returns a text describing the error.
        /// </summary>
        public static string GetFactoryErrorString(EFactoryError error)
        {
            // Mirrors ThrowFactoryException case by case but returns the text, with "Success" for
            // zero, so results can be logged without exceptions.
            switch (error)
            {
                case EFactoryError.Success:
                    return "Success";
                case EFactoryError.InvalidBufferSize:
                    return "Invalid Buffer Size";
                case EFactoryError.InvalidHandle:
                    return "Invalid Handle";
                case EFactoryError.InvalidID:
                    return "Invalid ID";
                case EFactoryError.AccessDenied:
                    return "Access Denied";
                case EFactoryError.NoData:
                    return "No Data";
                case EFactoryError.Error:
                    return "Generic Error";
                case EFactoryError.InvalidParameter:
                    return "Invalid Parameter";
                case EFactoryError.Timeout:
                    return "Timeout";
                case EFactoryError.InvalidFilename:
                    return "Invalid File Name";
                case EFactoryError.InvalidAddress:
                    return "Invalid Address";
                case EFactoryError.FileIO:
                    return "File I/O Error";
                case EFactoryError.GenICamError:
                    {
                        GenICamErrorInfo errorInfo = new GenICamErrorInfo();
                        // The error info is read when this string is built, not when the failing
                        // call returned. Another failing call in between would change what it
                        // reports.
                        J_Factory_GetGenICamErrorInfo(ref errorInfo);
                        return "GenICam Error: Node='" + errorInfo.NodeName + "', Description='" + errorInfo.Description + "'";
                    }
                default:
                    return "Unknown JAI SDK Factory error!";
            }
        }

        /// <summary>
        /// Checks whether the native factory library can be loaded.
        /// </summary>
        public static bool IsAvailable()
        {
            try
            {
                // Gives the native side 100 characters of room, and the builder's Capacity goes in
                // as the size.
                System.Text.StringBuilder versionString = new System.Text.StringBuilder(100);
                int size = versionString.Capacity;
                // The returned error code is ignored. The call only makes the runtime load
                // Jai_Factory.dll and resolve the entry point, so any call that completes returns
                // true.
                J_Factory_GetInfo(EFactoryInfoType.Version, versionString, ref size);
                return true;
            }
            catch (DllNotFoundException)
            {
                // Only DllNotFoundException maps to false. Other load failures, such as
                // EntryPointNotFoundException or BadImageFormatException, propagate to the caller.
                return false;
            }
        }

        /// <summary>
        /// Returns the color type information of a pixel format.
        /// </summary>
        public static EPixelTypeColorInfo GetPixelTypeColorInfo(EPixelFormatType pixelType)
        {
            // Keeps only the top byte. GVSP_PIX_MONO8 (0x01080001) gives 0x01000000, which is
            // Monochrome, and GVSP_PIX_RGB8_PACKED (0x02180014) gives RGB. The cast does not check
            // the value, so a code with another top byte yields an unnamed enum value.
            return (EPixelTypeColorInfo)((uint)pixelType & GVSP_PIX_COLOR_MASK);
        }

        /// <summary>
        /// Returns the number of bytes a pixel of the given format occupies.
        /// </summary>
        public static uint GetPixelTypeMemorySize(EPixelFormatType pixelType)
        {
            // Extracts the bit count and rounds it to the nearest byte, rounding halves up: (bits
            // + 4) / 8. That gives 8 → 1, 12 → 2, 16 → 2, 24 → 3, 36 → 5 and 48 → 6. The mask caps
            // the bit count at 255, so the uint arithmetic cannot overflow.
            return ((((uint)pixelType & GVSP_PIX_EFFECTIVE_PIXEL_SIZE_MASK) >> (int)GVSP_PIX_EFFECTIVE_PIXEL_SIZE_SHIFT) + 4) / 8;
        }

        /// <summary>
        /// Runs the red compensation on an image.
        /// </summary>
        public static EFactoryError J_Image_Processing(ref ImageInfo ImageInfoRef, RedCompensationStruct RedCompensationParameters, bool UseMultiProcessor)
        {
            // Marshal.SizeOf of the red struct is 404 bytes: the count plus ten 40-byte ROI
            // entries.
            IntPtr parameterPtr = Marshal.AllocHGlobal(Marshal.SizeOf(RedCompensationParameters));
            EFactoryError result;
            try
            {
                // fDeleteOld is false because the block is newly allocated and holds no earlier
                // structure to release. This step throws if the ROI array does not have exactly 10
                // entries.
                Marshal.StructureToPtr(RedCompensationParameters, parameterPtr, false);
                // Chooses RedCompensationMulti or RedCompensation, both passed to the extern with
                // a single ImageInfo.
                if (UseMultiProcessor)
                    result = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.RedCompensationMulti, parameterPtr);
                else
                    result = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.RedCompensation, parameterPtr);
            }
            finally
            {
                // Runs even when marshaling or the native call throws. The pointer the native side
                // receives is therefore valid only during the call.
                Marshal.FreeHGlobal(parameterPtr);
            }
            // The error code is returned, not thrown, so the caller decides whether to pass it to
            // ThrowFactoryException.
            return result;
        }

        /// <summary>
        /// Runs the green compensation on an image.
        /// </summary>
        public static EFactoryError J_Image_Processing(ref ImageInfo ImageInfoRef, GreenCompensationStruct GreenCompensationParameters, bool UseMultiProcessor)
        {
            // Allocates the same 404 bytes as the red overload, since both structs share one
            // layout.
            IntPtr parameterPtr = Marshal.AllocHGlobal(Marshal.SizeOf(GreenCompensationParameters));
            EFactoryError result;
            try
            {
                Marshal.StructureToPtr(GreenCompensationParameters, parameterPtr, false);
                // Chooses GreenCompensationMulti or GreenCompensation. Everything else matches the
                // red overload.
                if (UseMultiProcessor)
                    result = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.GreenCompensationMulti, parameterPtr);
                else
                    result = J_Image_Processing(ref ImageInfoRef, EProcessFunctionType.GreenCompensation, parameterPtr);
            }
            finally
            {
                // The block is freed whatever the result, as in the red overload.
                Marshal.FreeHGlobal(parameterPtr);
            }
            return result;
        }

        /// <summary>
        /// Corrects the lens distortion of an image into an output image.
        /// </summary>
        public static EFactoryError J_Image_Processing(ref ImageInfo InputImageInfoRef, ref ImageInfo OutputImageInfoRef, UndistortStruct UndistortParameters, bool UseMultiProcessor)
        {
            // The undistort parameters, with the map that J_Image_ProcessingInit stored in them,
            // are copied into a temporary block for the call.
            IntPtr parameterPtr = Marshal.AllocHGlobal(Marshal.SizeOf(UndistortParameters));
            // The struct arrives by value, and nothing is copied back. Any change the native side
            // makes to the block is discarded when it is freed.
            EFactoryError result;
            try
            {
                // The copy includes the private map pointer, so the struct passed in must be the
                // one that J_Image_ProcessingInit wrote back. A default struct sends IntPtr.Zero
                // as the map.
                Marshal.StructureToPtr(UndistortParameters, parameterPtr, false);
                // Unlike the red and green overloads, this calls J_Image_ProcessingEx with
                // separate input and output images, choosing LensDistortionMulti or
                // LensDistortion.
                if (UseMultiProcessor)
                    result = J_Image_ProcessingEx(ref InputImageInfoRef, ref OutputImageInfoRef, EProcessFunctionType.LensDistortionMulti, parameterPtr);
                else
                    result = J_Image_ProcessingEx(ref InputImageInfoRef, ref OutputImageInfoRef, EProcessFunctionType.LensDistortion, parameterPtr);
            }
            finally
            {
                // Frees only the temporary copy. The map itself stays in place for later calls.
                Marshal.FreeHGlobal(parameterPtr);
            }
            return result;
        }

        /// <summary>
        /// Initializes the lens distortion map.
        /// </summary>
        public static EFactoryError J_Image_ProcessingInit(ref ImageInfo InputImageInfoRef, ref UndistortStruct UndistortParameters)
        {
            // The struct is copied into a temporary block for the call, and copied back so that it
            // keeps the map the native side wrote into the block.
            IntPtr parameterPtr = Marshal.AllocHGlobal(Marshal.SizeOf(UndistortParameters));
            // Both the parameters and the image go by ref. The struct's ref is what lets the
            // filled-in map reach the caller.
            EFactoryError result;
            try
            {
                Marshal.StructureToPtr(UndistortParameters, parameterPtr, false);
                // Calls the single-image extern with LensDistortionMapInit.
                result = J_Image_Processing(ref InputImageInfoRef, EProcessFunctionType.LensDistortionMapInit, parameterPtr);
                // Runs whatever the result, so the caller's struct is overwritten with the block's
                // current contents, including the map pointer the native side may have written. If
                // the call left the block untouched, this is the same data that went in.
                UndistortParameters = (UndistortStruct)Marshal.PtrToStructure(parameterPtr, typeof(UndistortStruct));
            }
            finally
            {
                // Releases the temporary block only; the map now referenced from the caller's
                // struct is released through J_Image_ProcessingFree.
                Marshal.FreeHGlobal(parameterPtr);
            }
            return result;
        }

        /// <summary>
        /// Frees the lens distortion map.
        /// </summary>
        public static EFactoryError J_Image_ProcessingFree(ref ImageInfo InputImageInfoRef, ref UndistortStruct UndistortParameters)
        {
            // The map is freed through the same processing entry point as it was initialised,
            // selected by LensDistortionMapFree. The struct is again passed as a temporary copy,
            // and copied back so that it no longer holds the freed map.
            IntPtr parameterPtr = Marshal.AllocHGlobal(Marshal.SizeOf(UndistortParameters));
            EFactoryError result;
            try
            {
                Marshal.StructureToPtr(UndistortParameters, parameterPtr, false);
                // Calls the single-image extern with LensDistortionMapFree, the same entry point
                // Init used.
                result = J_Image_Processing(ref InputImageInfoRef, EProcessFunctionType.LensDistortionMapFree, parameterPtr);
                // Copies the block back so that the caller's struct reflects whatever the native
                // side left in the map field after freeing.
                UndistortParameters = (UndistortStruct)Marshal.PtrToStructure(parameterPtr, typeof(UndistortStruct));
            }
            finally
            {
                Marshal.FreeHGlobal(parameterPtr);
            }
            // As with the other helpers, the error code is returned rather than thrown.
            return result;
        }
        #endregion
    }
}
