/*
 * Starts and stops image acquisition for a camera. StartImageAcquisition picks an acquisition size
 * from the Width and Height nodes and reads the pixel format. It can open a live view window,
 * either top-level or inside a given child control, then builds the data stream and its worker
 * thread and starts camera acquisition. CreateStreamThread opens the stream once, fills it with
 * pinned 16-byte aligned buffers through PrepareBuffer, and runs a StreamWork thread.
 * StopImageAcquisitionEx undoes this through TerminateStreamThread and UnPrepareBuffer, saves the
 * window geometry when restore is on and closes the view window; these calls share StreamHandle,
 * WindowHandle, m_Work, m_iValidBuffers and the buffer lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace SyviRel
{
    using static Jai_FactoryWrapper;

    public partial class CCamera
    {
        //-------------------------------------------------------------------
        // Methods
        //-------------------------------------------------------------------

        public EFactoryError StartImageAcquisition(bool ShowWindow, uint BufferCount, uint McIP, IntPtr ChildWindowHandle)
        {
            // Only the window branch overwrites this Success value, so with ShowWindow false, or
            // with a window already open, the later checks pass.
            EFactoryError factoryError = EFactoryError.Success;

            // Stored so StopImageAcquisitionEx can tell a child view window from a top-level one
            // and save geometry only for the latter.
            _ChildWindowHandle = ChildWindowHandle;

            // With no data stream there is nothing to acquire; apart from the child handle, no
            // state has been changed before this return.
            if (_NumOfDataStreams == 0)
            {
                return EFactoryError.Error;
            }

            // Receiver and peripheral device classes are rejected before any node is read.
            if (DeviceClass == EDeviceClass.Receiver || DeviceClass == EDeviceClass.Peripheral)
            {
                return EFactoryError.Error;
            }

            int width = 0;
            int height = 0;
            CNode nodeWidth = GetNode("Width");
            CNode nodeHeight = GetNode("Height");
            CNode nodePayloadSize = GetNode("PayloadSize");

            // With a width or height maximum of 16383 or more, the current width and height are
            // used; otherwise the node maximums size the acquisition and the window.
            if ((Convert.ToInt32(nodeWidth.Max) >= 16383 || Convert.ToInt32(nodeHeight.Max) >= 16383) || Convert.ToInt32(nodeWidth.Max) >= 65535 || Convert.ToInt32(nodeHeight.Max) >= 65535)
            {
                width = Convert.ToInt32(nodeWidth.Value);
                height = Convert.ToInt32(nodeHeight.Value);
            }
            else
            {
                width = Convert.ToInt32(nodeWidth.Max);
                height = Convert.ToInt32(nodeHeight.Max);
            }

            // AcquisitionSize keeps the chosen size; for example node maximums of 1920 by 1080 are
            // below the threshold, so 1920 by 1080 is used even when the current Width and Height
            // are smaller.
            AcquisitionSize.Width = width;
            AcquisitionSize.Height = height;

            // The pixel format is read from the raw node handle as a 64-bit value and cast to the
            // enum; a failure in either call returns that error before any window or stream
            // exists.
            factoryError = J_Camera_GetNodeByName(CameraHandle, "PixelFormat", out IntPtr hNode);
            if (factoryError != EFactoryError.Success)
            {
                return factoryError;
            }

            long pixelType = 0L;
            factoryError = J_Node_GetValueInt64(hNode, false, ref pixelType);
            if (factoryError != EFactoryError.Success)
            {
                return factoryError;
            }

            EPixelFormatType currentPixelFormatType = (EPixelFormatType)pixelType;
            GetPixelTypeMemorySize(currentPixelFormatType);
            // The acquisition size is passed to the view window as its maximum image size.
            SIZE maxSize = new SIZE(width, height);
            // One option value is reused for both window options; only its BooleanValue is set
            // each time.
            IVWOptionValue optionValue = default;

            if (ShowWindow)
            {
                // The title is the model name, with " - " and the user name appended when the user
                // name is not empty.
                string windowTitle = ModelName;
                if (!UserName.Equals(""))
                {
                    windowTitle += " - " + UserName;
                }

                int windowWidth = 0;
                int windowHeight = 0;
                RECT liveWindowRect = new RECT(0, 0, 100, 100);

                // A window is opened only when none exists yet; an already open window is reused
                // unchanged.
                if (WindowHandle == IntPtr.Zero)
                {
                    if (ChildWindowHandle == IntPtr.Zero)
                    {
                        // A fresh size is computed when no rectangle is saved (width and height
                        // both zero) or restoring is off; otherwise the saved rectangle is used as
                        // is.
                        if ((_LiveVideoWindowRectangle.Width == 0 && _LiveVideoWindowRectangle.Height == 0) || !_RestoreLiveVideoWindow)
                        {
                            // The image width plus two 3D borders must fit the primary working
                            // area; for example a working area of 1920, borders of 2 and an image
                            // width of 2448 give 2452, which is too wide, so the window width
                            // becomes 1916.
                            if (width + 2 * SystemInformation.Border3DSize.Width <= Screen.PrimaryScreen.WorkingArea.Width)
                            {
                                windowWidth = width;
                            }
                            else
                            {
                                windowWidth = (Screen.PrimaryScreen.WorkingArea.Width - 2 * SystemInformation.Border3DSize.Width);
                            }

                            // Height gets the same clamp, but with one 3D border plus the caption
                            // height, since the title bar sits above the image.
                            if (height + SystemInformation.Border3DSize.Height + SystemInformation.CaptionHeight <= Screen.PrimaryScreen.WorkingArea.Height)
                            {
                                windowHeight = height;
                            }
                            else
                            {
                                windowHeight = (Screen.PrimaryScreen.WorkingArea.Height - SystemInformation.Border3DSize.Height - SystemInformation.CaptionHeight);
                            }

                            liveWindowRect = new RECT(0, 0, windowWidth, windowHeight);

                            // With restoring on, the computed size becomes the saved rectangle at
                            // the origin and is persisted, so the next start takes the
                            // saved-rectangle branch.
                            if (_RestoreLiveVideoWindow)
                            {
                                _LiveVideoWindowRectangle.X = 0;
                                _LiveVideoWindowRectangle.Y = 0;
                                _LiveVideoWindowRectangle.Width = windowWidth;
                                _LiveVideoWindowRectangle.Height = windowHeight;
                                SaveFrameWindow();
                            }
                        }
                        else
                        {
                            // RECT takes left, top, right and bottom, so the saved position and
                            // size are turned into corner coordinates here.
                            liveWindowRect = new RECT(_LiveVideoWindowRectangle.X, _LiveVideoWindowRectangle.Y, _LiveVideoWindowRectangle.X + _LiveVideoWindowRectangle.Width, _LiveVideoWindowRectangle.Y + _LiveVideoWindowRectangle.Height);
                        }

                        // A zero parent handle makes the window top-level; the stretch flag only
                        // selects the stretching window type.
                        if (_StretchLiveVideo)
                        {
                            factoryError = J_Image_OpenViewWindowEx(EIVWWindowType.OverlappedStretch, windowTitle, ref liveWindowRect, ref maxSize, IntPtr.Zero, out WindowHandle);
                        }
                        else
                        {
                            factoryError = J_Image_OpenViewWindowEx(EIVWWindowType.Overlapped, windowTitle, ref liveWindowRect, ref maxSize, IntPtr.Zero, out WindowHandle);
                        }

                        if (factoryError != EFactoryError.Success)
                        {
                            return factoryError;
                        }

                        // Mouse zoom and cursor display follow the stored flags, and
                        // myViewWindowEventDelegate is registered to receive the window's events.
                        optionValue.BooleanValue = _EnableMouseZoom;
                        factoryError = J_Image_SetViewWindowOption(WindowHandle, EIVWOptionType.MouseZoom, ref optionValue);
                        optionValue.BooleanValue = _EnableMouseCursorDisplay;
                        factoryError = J_Image_SetViewWindowOption(WindowHandle, EIVWOptionType.MouseCursor, ref optionValue);
                        factoryError = J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);
                        // frameWindowReadFromVL keeps the frame rectangle reported right after
                        // opening; StopImageAcquisitionEx compares the later frame size against it
                        // to find how far the user resized the window.
                        factoryError = J_Image_GetFrameWindowRect(WindowHandle, ref frameWindowReadFromVL);

                        if (factoryError != EFactoryError.Success)
                        {
                            return factoryError;
                        }
                    }
                    else // create a view window in child window
                    {
                        // The child view fills the control's current client size, starting at 0,0
                        // in the child's coordinates, and the child window becomes its parent.
                        Control childControl = Control.FromChildHandle(ChildWindowHandle);
                        RECT childWindowRect = new RECT(0, 0, childControl.Width, childControl.Height);

                        if (_StretchLiveVideo)
                        {
                            factoryError = J_Image_OpenViewWindowEx(EIVWWindowType.ChildStretch, windowTitle, ref childWindowRect, ref maxSize, ChildWindowHandle, out WindowHandle);
                        }
                        else
                        {
                            factoryError = J_Image_OpenViewWindowEx(EIVWWindowType.Child, windowTitle, ref childWindowRect, ref maxSize, ChildWindowHandle, out WindowHandle);
                        }

                        if (factoryError != EFactoryError.Success)
                        {
                            return factoryError;
                        }

                        optionValue.BooleanValue = _EnableMouseZoom;
                        factoryError = J_Image_SetViewWindowOption(WindowHandle, EIVWOptionType.MouseZoom, ref optionValue);
                        optionValue.BooleanValue = _EnableMouseCursorDisplay;
                        factoryError = J_Image_SetViewWindowOption(WindowHandle, EIVWOptionType.MouseCursor, ref optionValue);
                        factoryError = J_Image_SetViewWindowCallback(WindowHandle, IntPtr.Zero, myViewWindowEventDelegate);

                        if (factoryError != EFactoryError.Success)
                        {
                            return factoryError;
                        }
                    }
                }
            }
            else
            {
                // Clearing the handle makes the image-offset step below and the close step in
                // StopImageAcquisitionEx both skip the window.
                WindowHandle = IntPtr.Zero;
            }

            if (factoryError != EFactoryError.Success)
            {
                StopImageAcquisition();
                return EFactoryError.Error;
            }

            // Channel 0 is used and each buffer is sized from the PayloadSize node; on failure
            // StopImageAcquisition removes the window and any partly built stream.
            if (!CreateStreamThread(0, Convert.ToUInt32(nodePayloadSize.Value), BufferCount, McIP))
            {
                StopImageAcquisition();
                return EFactoryError.Error;
            }

            // Camera acquisition starts only after the stream thread exists and its buffers are
            // queued, so the stream is ready for incoming frames.
            StartAcquisition();
            _IsAcquisitionRunning = true;

            if (WindowHandle != IntPtr.Zero)
            {
                if (_StretchLiveVideo)
                {
                    // In stretch mode the stored ImageOffset and zoom ratios are applied again,
                    // and this call's result becomes the method's return value.
                    factoryError = J_Image_SetImageOffsetEx(WindowHandle, ref ImageOffset, ZoomRatioX, ZoomRatioY);
                }
            }

            return factoryError;
        }

        /// <summary>
        /// Returns true when a stream thread is already running or has been started, and false when
        /// StreamEvent is set, the stream cannot be opened or no buffer can be prepared.
        /// </summary>
        private bool CreateStreamThread(uint Channel, uint BufferSize, uint BufferCount, uint McIP)
        {
            StreamParameterStruct param;
            uint paramSize;

            // StreamEvent is tested without waiting; TerminateStreamThread waits on it and then
            // resets it, and while it is set no thread is started.
            if (StreamEvent.WaitOne(0))
            {
                return false;
            }

            // A live thread is reused rather than doubled: its acquisition count is updated, and
            // for a nonzero count the frame counter is also reset to 0 so counting starts again.
            if (m_streamThread != null && m_streamThread.IsAlive)
            {
                if (_AcquisitionCount == 0)
                {
                    if (m_Work != null)
                    {
                        m_Work.AcquisitionCount = _AcquisitionCount;
                    }
                    return true;
                }
                else if (m_Work != null)
                {
                    m_Work.iFrameCounter = 0;
                    m_Work.AcquisitionCount = _AcquisitionCount;
                    return true;
                }
            }

            // The stream is opened only when no handle exists, so an existing stream keeps the
            // parameters it was given when opened.
            if (StreamHandle == IntPtr.Zero)
            {
                // The multicast variant is used whenever a multicast address is given or the
                // camera is in read-only mode.
                if (McIP == 0 && !bReadOnly)
                {
                    if (J_Camera_CreateDataStream(CameraHandle, Channel, out StreamHandle) != EFactoryError.Success)
                    {
                        return false;
                    }
                }
                else
                {
                    if (J_Camera_CreateDataStreamMc(CameraHandle, Channel, out StreamHandle, McIP) != EFactoryError.Success)
                    {
                        return false;
                    }
                }

                param = new StreamParameterStruct();

                if (EnablePacketResend)
                {
                    param.CanResend = 1;
                }
                else
                {
                    param.CanResend = 0;
                }

                // paramSize is passed by reference, so it is set to 4, the byte size of the single
                // value, again before each parameter call.
                paramSize = 4;
                J_DataStream_SetParam(StreamHandle, EDataStreamParamCmd.CanResend, ref param, ref paramSize);

                if (PassCorruptFrames)
                {
                    param.PassCorruptFrames = 1;
                }
                else
                {
                    param.PassCorruptFrames = 0;
                }

                paramSize = 4;
                J_DataStream_SetParam(StreamHandle, EDataStreamParamCmd.PassCorruptFrames, ref param, ref paramSize);
            }

            // With no buffer prepared the stream is closed and its handle cleared, so the next
            // call opens a new stream.
            if (PrepareBuffer(BufferSize, BufferCount) == 0)
            {
                J_DataStream_Close(StreamHandle);
                StreamHandle = IntPtr.Zero;
                return false;
            }

            // EnableThread true keeps the worker loop running until TerminateStreamThread clears
            // it; the worker reads the stream handle, camera and counters from this object.
            m_Work = new StreamWork
            {
                DataStreamHandle = StreamHandle,
                EnableThread = true,
                camera = this,
                iFrameCounter = 0,
                AcquisitionCount = _AcquisitionCount
            };

            ThreadStart myThreadStarter = new ThreadStart(m_Work.StreamThread);
            m_streamThread = new Thread(myThreadStarter);

            if (m_streamThread != null)
            {
                m_streamThread.Start();
                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();

                // Polls every millisecond for the worker's AcquisitionStarted flag, for about one
                // second at most; after a timeout the method still returns true.
                while (!m_Work.AcquisitionStarted)
                {
                    if (stopwatch.ElapsedMilliseconds >= 1000)
                    {
                        break;
                    }
                    Thread.Sleep(1);
                }

                return true;
            }
            else
            {
                J_DataStream_Close(StreamHandle);
                return false;
            }
        }

        /// <summary>
        /// Does nothing and returns false when no stream is open.
        /// </summary>
        private bool TerminateStreamThread()
        {
            if (StreamHandle == IntPtr.Zero)
            {
                return false;
            }

            // The order matters: the loop flag is cleared, a worker blocked on the new-image
            // condition is woken, and only then is the stream acquisition killed.
            m_Work.EnableThread = false;

            if (m_Work.NewImageCondition != IntPtr.Zero)
            {
                J_Event_ExitCondition(m_Work.NewImageCondition);
            }

            J_DataStream_StopAcquisition(StreamHandle, EAcqStopFlags.KILL);

            // Waits up to 200 ms for the worker's signal, then resets the event so a later
            // CreateStreamThread is not refused.
            StreamEvent.WaitOne(200);
            StreamEvent.Reset();

            // The last image is copied into a new managed array pinned by LastImageInfoGch before
            // the acquisition buffers are freed below; the previous pin is released first, and if
            // the array cannot be allocated, LastImageInfo is left as it was.
            if (LastImageInfo.ImageBuffer != IntPtr.Zero)
            {
                try
                {
                    ImageInfo image = new ImageInfo();
                    byte[] bufs = new byte[LastImageInfo.ImageSize];

                    // Copy the image(ImageInfo)
                    Marshal.Copy(LastImageInfo.ImageBuffer, bufs, 0, Convert.ToInt32(LastImageInfo.ImageSize));
                    if (LastImageInfoGch.IsAllocated)
                    {
                        LastImageInfoGch.Free();
                    }
                    LastImageInfoGch = GCHandle.Alloc(bufs, GCHandleType.Pinned);

                    image.ImageBuffer = LastImageInfoGch.AddrOfPinnedObject();
                    image.ImageSize = LastImageInfo.ImageSize;
                    image.SizeX = LastImageInfo.SizeX;
                    image.SizeY = LastImageInfo.SizeY;
                    image.OffsetX = LastImageInfo.OffsetX;
                    image.OffsetY = LastImageInfo.OffsetY;
                    image.PixelFormat = LastImageInfo.PixelFormat;
                    image.BlockID = LastImageInfo.BlockID;

                    // Update member
                    LastImageInfo = image;
                }
                catch (OutOfMemoryException)
                {
                    // failed by OutOfMemoryException
                }
            }

            // Same copy for the last raw image, pinned by its own handle.
            if (LastRawImageInfo.ImageBuffer != IntPtr.Zero)
            {
                try
                {
                    ImageInfo image = new ImageInfo();
                    byte[] bufs = new byte[LastRawImageInfo.ImageSize];

                    // Copy the image(ImageInfo)
                    Marshal.Copy(LastRawImageInfo.ImageBuffer, bufs, 0, Convert.ToInt32(LastRawImageInfo.ImageSize));
                    if (LastRawImageInfoGch.IsAllocated)
                    {
                        LastRawImageInfoGch.Free();
                    }
                    LastRawImageInfoGch = GCHandle.Alloc(bufs, GCHandleType.Pinned);

                    image.ImageBuffer = LastRawImageInfoGch.AddrOfPinnedObject();
                    image.ImageSize = LastRawImageInfo.ImageSize;
                    image.SizeX = LastRawImageInfo.SizeX;
                    image.SizeY = LastRawImageInfo.SizeY;
                    image.OffsetX = LastRawImageInfo.OffsetX;
                    image.OffsetY = LastRawImageInfo.OffsetY;
                    image.PixelFormat = LastRawImageInfo.PixelFormat;
                    image.BlockID = LastRawImageInfo.BlockID;

                    // Update member
                    LastRawImageInfo = image;
                }
                catch (OutOfMemoryException)
                {
                    // failed by OutOfMemoryException
                }
            }

            // Buffers are revoked only after both copies, and the stream is closed afterwards.
            UnPrepareBuffer();

            // The handle is cleared so the next CreateStreamThread opens and configures a new
            // stream.
            if (StreamHandle != IntPtr.Zero)
            {
                J_DataStream_Close(StreamHandle);
                StreamHandle = IntPtr.Zero;
            }

            m_streamThread = null;
            return true;
        }

        /// <summary>
        /// Returns at once when buffers already exist; otherwise each buffer is allocated, pinned,
        /// aligned, announced and queued, stopping at the first failure, so the count returned can
        /// be less than BufferCount.
        /// </summary>
        private int PrepareBuffer(uint BufferSize, uint BufferCount)
        {
            if (m_iValidBuffers != 0)
            {
                return m_iValidBuffers;
            }

            // Allocate buffer and Queue buffer
            for (int i = 0; i < (int)BufferCount; i++)
            {
                try
                {
                    // Allocate buffer for image(16 byte space as offset)
                    byte[] bBuffer = new byte[BufferSize + 15];

                    // Get address of the buffer
                    GCHandle gch = GCHandle.Alloc(bBuffer, GCHandleType.Pinned);
                    long bufferAddress = gch.AddrOfPinnedObject().ToInt64();
                    long alignedAddress = bufferAddress;

                    // 16-byte align
                    long misalignment = bufferAddress & 0x0F;
                    if (misalignment > 0)
                    {
                        // Rounds the address up to the next 16-byte boundary. For example, an
                        // address ending in 0x...A4 has misalignment 4 and moves up 12 bytes to
                        // 0x...B0. The 15 spare bytes allocated above ensure BufferSize bytes
                        // still fit after this shift.
                        alignedAddress = bufferAddress + (0x10 - misalignment);
                    }

                    // Create IntPtr for Announce buffer
                    IntPtr alignedBuffer = new IntPtr(alignedAddress);

                    // Announce buffer
                    IntPtr hBuffer = IntPtr.Zero;
                    // On an announce or queue failure this buffer's pin is released and the loop
                    // ends, while the buffers already prepared are kept.
                    if (J_DataStream_AnnounceBuffer(StreamHandle, alignedBuffer, BufferSize, IntPtr.Zero, out hBuffer) != EFactoryError.Success)
                    {
                        gch.Free();
                        break;
                    }

                    // Queue buffer
                    if (J_DataStream_QueueBuffer(StreamHandle, hBuffer) != EFactoryError.Success)
                    {
                        gch.Free();
                        break;
                    }

                    // Store to member object
                    AcqBufferList.Add(gch);
                    // The pin and the buffer handle are stored at the same index, so
                    // UnPrepareBuffer can revoke each handle and free its matching pin.
                    AcqBufferIDList.Add(hBuffer);

                    // Add number of buffer
                    m_iValidBuffers++;
                }
                catch (OutOfMemoryException)
                {
                    // Stop allocating
                    break;
                }
            }

            return m_iValidBuffers;
        }

        private bool UnPrepareBuffer()
        {
            IntPtr ipBuffer = IntPtr.Zero;
            IntPtr ipBufferToken = IntPtr.Zero;

            // The first flush moves queued buffers to the output queue and the second discards
            // them, so no buffer is still queued when it is revoked.
            J_DataStream_FlushQueue(StreamHandle, EAcqQueueType.INPUT_TO_OUTPUT);
            J_DataStream_FlushQueue(StreamHandle, EAcqQueueType.OUTPUT_DISCARD);

            // Each announced buffer is revoked, then its pinned array is released.
            for (int i = 0; i < m_iValidBuffers; i++)
            {
                // Revoke buffer
                J_DataStream_RevokeBuffer(StreamHandle, AcqBufferIDList[i], ref ipBuffer, ref ipBufferToken);
                if (AcqBufferList[i].IsAllocated)
                {
                    AcqBufferList[i].Free();
                }
            }

            AcqBufferList.Clear();
            AcqBufferIDList.Clear();

            // Forces a collection of the arrays that were just unpinned.
            GC.Collect();

            // With the count back at zero, the next PrepareBuffer allocates a new set.
            m_iValidBuffers = 0;
            return true;
        }

        public void StopImageAcquisition()
        {
            // Any error from the stop is dropped here.
            StopImageAcquisitionEx();
        }

        public EFactoryError StopImageAcquisitionEx()
        {
            EFactoryError factoryError = EFactoryError.Success;
            // If stopping camera acquisition fails, the method returns at once, leaving the stream
            // and window open and the running flag set.
            factoryError = StopAcquisition();

            if (factoryError != EFactoryError.Success)
            {
                return factoryError;
            }

            if (StreamHandle != IntPtr.Zero)
            {
                TerminateStreamThread();
            }

            if (WindowHandle != IntPtr.Zero)
            {
                // Geometry is saved only for a top-level window with restoring on.
                if (_ChildWindowHandle == IntPtr.Zero && _RestoreLiveVideoWindow)
                {
                    RECT liveWindowLocation = new RECT();
                    factoryError = J_Image_GetFrameWindowRect(WindowHandle, ref liveWindowLocation);
                    if (factoryError != EFactoryError.Success)
                    {
                        return factoryError;
                    }

                    // Only a position with positive left and top is saved; a window moved to the
                    // screen edge or past it keeps the previous saved rectangle.
                    if (liveWindowLocation.Left > 0 && liveWindowLocation.Top > 0)
                    {
                        _LiveVideoWindowRectangle.X = liveWindowLocation.Left;
                        _LiveVideoWindowRectangle.Y = liveWindowLocation.Top;
                        // The saved size changes by how much the frame changed since it was last
                        // read; for example a saved width of 800, a frame read at 816 and now 916
                        // gives a saved width of 900.
                        _LiveVideoWindowRectangle.Width = _LiveVideoWindowRectangle.Width + liveWindowLocation.Width - frameWindowReadFromVL.Width;
                        _LiveVideoWindowRectangle.Height = _LiveVideoWindowRectangle.Height + liveWindowLocation.Height - frameWindowReadFromVL.Height;
                        frameWindowReadFromVL = liveWindowLocation;
                        SaveFrameWindow();
                    }
                }

                // If closing fails, the method returns with WindowHandle still set and the running
                // flag unchanged.
                factoryError = J_Image_CloseViewWindow(WindowHandle);
                if (factoryError != EFactoryError.Success)
                {
                    return factoryError;
                }

                WindowHandle = IntPtr.Zero;
            }

            _IsAcquisitionRunning = false;

            return factoryError;
        }
    }
}
