using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using System.Diagnostics;

namespace SyviRel
{
public partial class CCamera
{
    /// <summary>
    /// Runs once per delivered frame, in a fixed order. The new-image delegate sees the frame
    /// before any change. White balance, the mono reinterpretation, the save conversion, recording
    /// and the raw copy all read the data before the LUT, rotation and flips alter it. Display and
    /// the counters come last, so LastImageInfo ends up describing the transformed frame.
    /// </summary>
    private void HandleImage(ref Jai_FactoryWrapper.ImageInfo ImageInfo)
    {
        if (m_NewImageDelegate != null)
        {
            // The delegate gets the frame by ref, so any change it makes to ImageInfo carries into
            // every later step.
            m_NewImageDelegate(ref ImageInfo);
        }

        if (bProcessWhiteBalance)
        {
            // White balance reads the frame before the mono reinterpretation, so the gains come
            // from the Bayer format the camera delivered.
            ProcessWhiteBalance(ref ImageInfo);
            // Clearing the flag is the signal that ExecuteWhiteBalance polls for. It is cleared
            // even when ProcessWhiteBalance returns false, so a failed pass also ends that wait.
            bProcessWhiteBalance = false;
        }

        // treat bayer frames as mono frames when no colour interpolation is wanted
        if (!b_ColorInterpolate)
        {
            // if this camera's filter is a black-and-white filter, then we need to transform the pixel format from
            // a bayer one into a mono one: rather than satureate, we transofrms bayer into mono images.  In that use
            // case, we must change the pixeltype to mono type otherwise the 'rgb conversion technique' will screw up
            // the image, so let's make sure about it..
            Jai_FactoryWrapper.EPixelFormatType PixelFormat = ImageInfo.PixelFormat;
            // These range tests depend on the four Bayer orders of each bit depth lying next to
            // each other in EPixelFormatType. Reordering the enum would let frames slip through
            // unconverted.
            if (PixelFormat >= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR8 && PixelFormat <= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYBG8)
            {
                // Only the format tag changes; the pixel bytes are left as they are.
                ImageInfo.PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
            }
            else if (PixelFormat >= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR10_PACKED && PixelFormat <= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYBG10_PACKED)
            {
                ImageInfo.PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO10_PACKED;
            }
            else if (PixelFormat >= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR12_PACKED && PixelFormat <= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYBG12_PACKED)
            {
                ImageInfo.PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO12_PACKED;
            }
            else if (PixelFormat >= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR10 && PixelFormat <= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYBG10)
            {
                ImageInfo.PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO10;
            }
            else if (PixelFormat >= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR12 && PixelFormat <= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYBG12)
            {
                ImageInfo.PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO12;
            }
            else if (PixelFormat >= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR16 && PixelFormat <= Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYBG16)
            {
                ImageInfo.PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO16;
            }
        }

        if (SaveNextImage == true)
        {
            // The conversion uses the current RGB gains and interpolation algorithm, so a saved
            // image matches what is shown with those settings.
            Jai_FactoryWrapper.J_Image_Malloc(ref ImageInfo, ref ConvertedImageInfo);
            Jai_FactoryWrapper.J_Image_FromRawToImage(ref ImageInfo, ref ConvertedImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
            SaveNextImage = false;
        }

        // Asynch Image Recording (must be done before image modifications)
        lock (_RecordedImagesLock)       // recording can be started/stopped and ImageRecord() can be called from different threads
        {
            if (_ImageRecordingRunning == true)
            {
                // A frame is recorded unless the skip counter below claims it.
                bool SkipFrame = false;

                // check for image skipping
                // Skipping mode skips n-1 Images then take 1 (if _ImagesSkipCount=2 and _ImagesSkippedCount=1 then skip=false, recordImage=true, reset skippedCount=0)
                if (_ImagesSkipCount > 0)
                {
                    // we are waiting to skip images until next capture
                    if (_ImagesSkippedCount < _ImagesSkipCount)
                    {
                        // With _ImagesSkipCount = 2 the counter goes 0->1 (skip), 1->2 (skip),
                        // then resets to 0 and records. That keeps one frame in three, i.e. one in
                        // _ImagesSkipCount + 1.
                        SkipFrame = true;
                        _ImagesSkippedCount++;
                    }
                    else
                    {
                        _ImagesSkippedCount = 0;
                    }
                }

                if (SkipFrame == false)
                {
                    // The recorded entry gets its own copy of the pixel data, because the driver's
                    // buffer behind ImageInfo.ImageBuffer is reused for later frames.
                    Jai_FactoryWrapper.ImageInfo ImageInfoCopy = new Jai_FactoryWrapper.ImageInfo();
                    ImageInfoCopy.PixelFormat = ImageInfo.PixelFormat;
                    ImageInfoCopy.SizeX = ImageInfo.SizeX;
                    ImageInfoCopy.SizeY = ImageInfo.SizeY;
                    ImageInfoCopy.ImageSize = ImageInfo.ImageSize;
                    ImageInfoCopy.OffsetX = ImageInfo.OffsetX;
                    ImageInfoCopy.OffsetY = ImageInfo.OffsetY;
                    ImageInfoCopy.TimeStamp = ImageInfo.TimeStamp;
                    ImageInfoCopy.MissingPackets = ImageInfo.MissingPackets;
                    ImageInfoCopy.AwaitDelivery = ImageInfo.AwaitDelivery;
                    ImageInfoCopy.BlockID = ImageInfo.BlockID;

                    //////////////////////////////////////////////////////
                    // Here we make a copy of the rawimage to recordBuffer
                    //////////////////////////////////////////////////////
                    // copy image buffer  (using a c-style buffer might have performance benefit over using a buffer of managed memory)
                    byte[] image;
                    try
                    {
                        image = new byte[ImageInfo.ImageSize];
                    }
                    catch (System.OutOfMemoryException)
                    {
                        // When the allocation fails, the target count is set to the number already
                        // stored. The recording then ends cleanly with what it has.
                        _ImagesToBeRecordedCount = _TotalRecordedImageCount;
                        _ImageRecordingRunning = false;
                        image = null;
                    }
                    if (image != null)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(ImageInfo.ImageBuffer, image, 0, Convert.ToInt32(ImageInfo.ImageSize));

                        // The array is pinned so ImageBuffer in the stored ImageInfo stays valid
                        // while the GC runs. Each handle must be freed once its image is no longer
                        // needed, or the array stays pinned and in memory.
                        GCHandle hImage = GCHandle.Alloc(image, GCHandleType.Pinned);
                        ImageInfoCopy.ImageBuffer = hImage.AddrOfPinnedObject();                    // buffer pointer pointing to our destination buffer

                        // _RecordedImageList and _RecordedImageListGCHandles are kept
                        // index-aligned: entry i of one holds the pointer pinned by entry i of the
                        // other. Every add or remove must touch both lists.
                        if (_AsyncImageRecordingMode == AsyncImageRecordingMode.List)
                        {
                            // store a copy of the ImageInfo (that points to the data buffer which is being stored in RecordedImageListGCHandles)
                            _RecordedImageList.Add(ImageInfoCopy);
                            // Add image handle
                            _RecordedImageListGCHandles.Add(hImage);                         // keep a handle to each allocated image as we need to free it afterwards.
                            // In List mode this count drives the stop test further down.
                            _TotalRecordedImageCount++;
                        }
                        else if (_AsyncImageRecordingMode == AsyncImageRecordingMode.CyclicBuffer)
                        {
                            // we are just starting to record
                            if (_ImagesToBeRecordedCount > _RecordedImageList.Count)
                            {
                                // The ring fills until it holds _ImagesToBeRecordedCount images,
                                // and after that it only rotates.
                                _RecordedImageList.Add(ImageInfoCopy);
                                _RecordedImageListGCHandles.Add(hImage);                     // keep a handle to each allocated image as we need to free it afterwards.
                                _TotalRecordedImageCount++;

                            }
                            // we are recording indefinitly
                            else
                            {
                                // remove the first (oldest) image in the list
                                _RecordedImageList.RemoveAt(0);
                                // Once full, the list stays at that size: the oldest entry goes
                                // out and the new one comes in. _TotalRecordedImageCount no longer
                                // grows in this mode.
                                _RecordedImageList.Add(ImageInfoCopy);
                                // release the memory buffer associated with the element being removed from the list
                                _RecordedImageListGCHandles[0].Free();
                                _RecordedImageListGCHandles.RemoveAt(0);
                                _RecordedImageListGCHandles.Add(hImage);                     // keep a handle to each allocated image as we need to free it afterwards.
                            }
                        }
                    }
                    else
                    {
                        // Reached only when the allocation above failed; it ends the recording the
                        // same way.
                        _ImagesToBeRecordedCount = _TotalRecordedImageCount;
                        _ImageRecordingRunning = false;
                    }
                }

                // stop Recording if we have recorded enough images (in CyclicBuffer mode, we never stop by ourselves)
                if ((_AsyncImageRecordingMode == AsyncImageRecordingMode.List) && (_ImagesToBeRecordedCount == _TotalRecordedImageCount ))
                {
                    // List mode stops once the stored count reaches the target. CyclicBuffer mode
                    // only stops on an allocation failure or from outside.
                    _ImageRecordingRunning = false;
                }

                // This sits inside the running branch, so the done event fires once, on the frame
                // where recording stops.
                if ((m_AsyncImageRecordingDoneEvent != null) && (_ImageRecordingRunning == false))
                {
                    // BeginInvoke runs the handler on a thread-pool thread, so the frame callback
                    // does not wait on the handler while holding _RecordedImagesLock.
                    m_AsyncImageRecordingDoneEvent.BeginInvoke(_TotalRecordedImageCount, null, null);
                }
            }
        }

        // keep a copy of the raw image available as a (byte) managed memory buffer
        // (to be accessed from the developping enviroment with GetPixelValue)
        try
        {
            // allocate the unmanaged image storage if not done already
            if (LastRawImageInfo.ImageBuffer == IntPtr.Zero)
            {
                // copy the image to a byte array
                Jai_FactoryWrapper.ImageInfo InfoCopy = new Jai_FactoryWrapper.ImageInfo();
                byte[] image = new byte[ImageInfo.ImageSize];
                System.Runtime.InteropServices.Marshal.Copy(ImageInfo.ImageBuffer, image, 0, Convert.ToInt32(ImageInfo.ImageSize));
                // pin the buffer so that it does not move around in memory
                if (LastRawImageInfoGch.IsAllocated)
                    LastRawImageInfoGch.Free();
                // The old handle is freed before it is replaced, so only one raw-copy array is
                // pinned at a time.
                LastRawImageInfoGch = GCHandle.Alloc(image, GCHandleType.Pinned);
                InfoCopy.ImageBuffer = LastRawImageInfoGch.AddrOfPinnedObject();
                // copy other image data
                InfoCopy.ImageSize = ImageInfo.ImageSize;
                InfoCopy.SizeX = ImageInfo.SizeX;
                InfoCopy.SizeY = ImageInfo.SizeY;
                InfoCopy.OffsetX = ImageInfo.OffsetX;
                InfoCopy.OffsetY = ImageInfo.OffsetY;
                InfoCopy.PixelFormat = ImageInfo.PixelFormat;
                InfoCopy.BlockID = ImageInfo.BlockID;

                LastRawImageInfo = InfoCopy;
            }

            // update the image if the buffer size has changed
            else if (LastRawImageInfo.ImageSize != ImageInfo.ImageSize)
            {
                // copy the image to a byte array
                Jai_FactoryWrapper.ImageInfo InfoCopy = new Jai_FactoryWrapper.ImageInfo();
                byte[] image = new byte[ImageInfo.ImageSize];
                System.Runtime.InteropServices.Marshal.Copy(ImageInfo.ImageBuffer, image, 0, Convert.ToInt32(ImageInfo.ImageSize));
                // pin the buffer so that it does not move around in memory
                if (LastRawImageInfoGch.IsAllocated)
                    LastRawImageInfoGch.Free();
                LastRawImageInfoGch = GCHandle.Alloc(image, GCHandleType.Pinned);
                InfoCopy.ImageBuffer = LastRawImageInfoGch.AddrOfPinnedObject();
                // copy other image data
                InfoCopy.ImageSize = ImageInfo.ImageSize;
                InfoCopy.SizeX = ImageInfo.SizeX;
                InfoCopy.SizeY = ImageInfo.SizeY;
                InfoCopy.OffsetX = ImageInfo.OffsetX;
                InfoCopy.OffsetY = ImageInfo.OffsetY;
                InfoCopy.PixelFormat = ImageInfo.PixelFormat;
                InfoCopy.BlockID = ImageInfo.BlockID;

                LastRawImageInfo = InfoCopy;
            }
            else
            {
                // copy ImageInfo
                LastRawImageInfo.ImageSize = ImageInfo.ImageSize;
                LastRawImageInfo.SizeX = ImageInfo.SizeX;
                LastRawImageInfo.SizeY = ImageInfo.SizeY;
                LastRawImageInfo.OffsetX = ImageInfo.OffsetX;
                LastRawImageInfo.OffsetY = ImageInfo.OffsetY;
                LastRawImageInfo.PixelFormat = ImageInfo.PixelFormat;
                LastRawImageInfo.BlockID = ImageInfo.BlockID;
                // copy image data from last image
                Marshal.Copy(ImageInfo.ImageBuffer, (byte[])LastRawImageInfoGch.Target, 0, Convert.ToInt32(ImageInfo.ImageSize));
            }
        }
        catch (System.OutOfMemoryException)
        {
        }

        // data transformation are allowed to change the image data
        if (_bEnableLUT && (_LUT.LutR != IntPtr.Zero))
        {
            // The LUT is applied only after a LUT table has been set, even when enabled.
            Jai_FactoryWrapper.J_Image_LUT(ref ImageInfo, ref _LUT);
        }

        if (_bRotateImage == true)
        {
            // Rotation, and the flips after it, change the image in place. That is why recording
            // and the raw copy had to run first.
            Jai_FactoryWrapper.J_Image_Rotate(ref ImageInfo, _ImageRotateType);
        }

        if (_bFlipImageHorizontally == true)
        {
            Jai_FactoryWrapper.J_Image_Flip(ref ImageInfo, Jai_FactoryWrapper.EFlipType.FlipHorizontally);
        }
        if (_bFlipImageVertically == true)
        {
            Jai_FactoryWrapper.J_Image_Flip(ref ImageInfo, Jai_FactoryWrapper.EFlipType.FlipVertically);
        }

        // A frame is displayed when a window is set and at least one of these holds: skipping is
        // off, fewer than two frames await delivery, or _AcquisitionCount is non-zero. The last
        // case means a counted acquisition shows every frame even when busy.
        if ((WindowHandle != IntPtr.Zero) && ((_SkipImageDisplayWhenBusy == false) || (NumFramesAwaitingDelivery < 2) || (_AcquisitionCount != 0)))
        {
            // TryEnter drops the display of this frame rather than block the frame callback while
            // another thread holds displayLock.
            if (Monitor.TryEnter(displayLock))
            {
                Jai_FactoryWrapper.J_Image_ShowImage(WindowHandle, ref ImageInfo, myColorInterpolationAlgorithm, rgbSetting.RGain, rgbSetting.GGain, rgbSetting.BGain);
                Monitor.Exit(displayLock);
                // FramesDisplayed and FramesCounted are updated under the frame counter timer's
                // lock, because the timer reads and resets them on another thread.
                lock (myFrameCounterTimer)
                {
                    FramesDisplayed++;
                }
            }
        }
        lock (myFrameCounterTimer)
        {
            FramesCounted++;
        }

        _FrameCounter++;
        _TimeStamp = ImageInfo.TimeStamp;
        _MissingPackets = ImageInfo.MissingPackets;
        _TotalMissingPackets += _MissingPackets;
        _BlockId = ImageInfo.BlockID;
        _ImageSize = ImageInfo.ImageSize;
        _SizeX = ImageInfo.SizeX;
        _SizeY = ImageInfo.SizeY;
        _OffsetX = ImageInfo.OffsetX;
        _OffsetY = ImageInfo.OffsetY;

        // This copy still points at the driver's buffer, after the LUT, rotation and flips. The
        // untouched raw data is in LastRawImageInfo.
        LastImageInfo = ImageInfo;
        _IsLastFrameAvailable = true;
    }

    #region Asynchronous Image Recording

    /// <summary>
    /// Starts recording copies of the next frames in the background. An earlier recording is
    /// freed first. In List mode count frames are recorded and the recording stops by itself; in
    /// CyclicBuffer mode the newest count frames are kept until StopAsyncImageRecording. Between
    /// two recorded frames skipCount frames are passed over.
    /// </summary>
    public void StartAsyncImageRecording(int count, AsyncImageRecordingMode mode, int skipCount)
    {
        lock (_RecordedImagesLock)
        {
            FreeAsyncRecordedImages();
            _ImagesToBeRecordedCount = count;
            _ImagesSkipCount = skipCount;
            _ImagesSkippedCount = 0;
            _TotalRecordedImageCount = 0;
            _AsyncImageRecordingMode = mode;
            _ImageRecordingRunning = true;
        }
    }

    /// <summary>
    /// Stops the recording. What was recorded is kept until it is freed.
    /// </summary>
    public void StopAsyncImageRecording()
    {
        lock (_RecordedImagesLock)
        {
            _ImageRecordingRunning = false;
        }
    }

    /// <summary>
    /// Gives a recorded image, the oldest at index 0. Its buffer stays valid until the recorded
    /// images are freed.
    /// </summary>
    public Jai_FactoryWrapper.ImageInfo GetAsyncRecordedImage(int index)
    {
        lock (_RecordedImagesLock)
        {
            return _RecordedImageList[index];
        }
    }

    /// <summary>
    /// Unpins and releases every recorded image.
    /// </summary>
    private void FreeAsyncRecordedImages()
    {
        lock (_RecordedImagesLock)
        {
            foreach (GCHandle hImage in _RecordedImageListGCHandles)
            {
                hImage.Free();
            }
            _RecordedImageListGCHandles.Clear();
            _RecordedImageList.Clear();
        }
    }

    #endregion

    // Overload the old SetGain function to automatically save the new gain settings
    // to the file located in the JAI_SDK_DATA directory and named "RGB_" + <camera-id> + ".xml"
    // Note that we do not change the value of the Jai camera's gain control here!  Changes to the Jai
    // white balance are stored in the RGB gain, not in the Jai camera gain reg.
    // The <camera-id> is created from the 6 byte Jai camera MAC address.
    public void SetGain(uint redGain, uint greenGain, uint blueGain)
    {
        // Set gains
        rgbSetting.RGain = redGain;
        rgbSetting.GGain = greenGain;
        rgbSetting.BGain = blueGain;

        // Save the new settings passed into this function
        if (_IsBayerCamera)
        {
            // Gains are persisted only for Bayer cameras, in a file under JAI_SDK_DATA named from
            // the MAC address.
            RGBSettings.SaveSettings(ref rgbSetting, Environment.GetEnvironmentVariable("JAI_SDK_DATA") + "\\RGB_" + _MACAddress + ".xml");
        }
    }

    // Returns a copy of the currently loaded gain settings.
    public void GetGain(ref uint redGain, ref uint greenGain, ref uint blueGain)
    {
        redGain = rgbSetting.RGain;
        greenGain = rgbSetting.GGain;
        blueGain = rgbSetting.BGain;
    }

    /// <summary>
    /// Computes gains so that the red and blue averages of the chosen region match green, with 4096
    /// meaning a gain of 1.0. For example, averages G=2000, R=1000, B=4000 give a red gain of 8192,
    /// green 4096 and blue 2048.
    /// </summary>
    private bool ProcessWhiteBalance(ref Jai_FactoryWrapper.ImageInfo ImageInfo)
    {
        Jai_FactoryWrapper.ImageInfo ConvertedImageInfo = new Jai_FactoryWrapper.ImageInfo();

        // The RECT is built as left, top, right, bottom from the stored AWB region.
        Jai_FactoryWrapper.RECT TheSubRegion = new Jai_FactoryWrapper.RECT(AWB_XOffset, AWB_YOffset, AWB_XOffset + AWB_Width, AWB_YOffset + AWB_Height);

        Jai_FactoryWrapper.PixelValue AveragePixel = new Jai_FactoryWrapper.PixelValue();

        // Returns false only when the work buffer cannot be allocated. A failed conversion or
        // average, or a zero red or blue average, leaves the gains unchanged and still returns
        // true.
        if (Jai_FactoryWrapper.J_Image_Malloc(ref ImageInfo, ref ConvertedImageInfo) != Jai_FactoryWrapper.EFactoryError.Success)
            return false;

        // convert raw image to colour image for calculating sub averages.
        if (Jai_FactoryWrapper.J_Image_FromRawToImage(ref ImageInfo, ref ConvertedImageInfo, Jai_FactoryWrapper.EColorInterpolationAlgorithm.BayerStandard, 4096, 4096, 4096) == Jai_FactoryWrapper.EFactoryError.Success)
        {
            // X - And Y - Axis of the rectangle should be passed starting from 1. e.g. To calculate average of whole image.
            // Start XAxis = 1, Start YAxis = 1, End XAxis = Image Width, End YAxis = Image Height

            if (Jai_FactoryWrapper.J_Image_GetAverage(ref ConvertedImageInfo, ref TheSubRegion, ref AveragePixel) == Jai_FactoryWrapper.EFactoryError.Success
                && AveragePixel.BGR48_R != 0 && AveragePixel.BGR48_B != 0)
            {
                // calculate and save the new gains
                SetGain((uint)(AveragePixel.BGR48_G * 4096 / AveragePixel.BGR48_R), // red gain
                      4096,                                                             // green gain
                      (uint)(AveragePixel.BGR48_G * 4096 / AveragePixel.BGR48_B));      // blue gain
            }
        }

        // The converted buffer is freed on every path after a successful allocation.
        Jai_FactoryWrapper.J_Image_Free(ref ConvertedImageInfo);

        return true;
    }

    /// <summary>
    /// Sets the region and arms white balance for the next frame, then waits for HandleImage to
    /// process it.
    /// </summary>
    public void ExecuteWhiteBalance(int AWBXOffset, int AWBYOffset, int AWBWidth, int AWBHeight)
    {
        // Without a running acquisition no frame would arrive to clear the flag, so the call
        // returns at once.
        if (!_IsAcquisitionRunning)
            return;

        AWB_XOffset = AWBXOffset;
        AWB_YOffset = AWBYOffset;
        AWB_Width = AWBWidth;
        AWB_Height = AWBHeight;

        bProcessWhiteBalance = true;

        // This is a hack to make it behave synchronously.. ideally we should do this in HandleImage
        // but we're kind of deep in callbacks there so I just hack it to make it synchronous.
        Stopwatch sw = new Stopwatch();
        sw.Start();
        // After these many seconds, we should abort..
        while (bProcessWhiteBalance && sw.ElapsedMilliseconds < 5000)
        {
            System.Threading.Thread.Sleep(10); // Sleep 10ms and check again if its done..
        }
    }
    ////////////////////////////////////////////////////////////////////////////////////////
    // Connection Event Methods: Event Thread - State Machine
    ////////////////////////////////////////////////////////////////////////////////////////
    #region Connection Event Methods
    // Connection Event thread tasks

    private bool CreateConnectionStatusThread()
    {
        ThreadStart myThreadStarter;
        // Only one connection thread may exist; a second call returns false until termination sets
        // the field back to null.
        if (m_connectionThread != null)
        {
            return false;
        }

        // allocate new event
        if (ConnectionEvent == null)
        {
            ConnectionEvent = new AutoResetEvent(false);
        }
        else
        {
            // Reset clears any stale signal left by an earlier thread, so the WaitOne in
            // TerminateConnectionStatusThread waits for this one.
            ConnectionEvent.Reset();
        }

        // allocate new thread and start it
        m_ConnectionStatusWork = new ConnectionStatusWork();
        m_ConnectionStatusWork.EnableThread = true;
        m_ConnectionStatusWork.camera = this;
        myThreadStarter = new ThreadStart(m_ConnectionStatusWork.ConnectionStatusThread);
        m_connectionThread = new Thread(myThreadStarter);
        if (m_connectionThread != null)
        {
            m_connectionThread.Start();
            return true;
        }

        return false;
    }

    private bool TerminateConnectionStatusThread()
    {
        if (m_ConnectionStatusWork == null)
        {
            return false;
        }
        // shutdown thread
        m_ConnectionStatusWork.EnableThread = false;
        // EnableThread is cleared first, then the blocking wait is released. The thread then sees
        // the flag and exits instead of waiting again.
        Jai_FactoryWrapper.J_Event_ExitCondition(m_ConnectionStatusWork.ConnectionCondition);
        // wait for thread to stop
        ConnectionEvent.WaitOne();
        // release thread
        m_connectionThread = null;
        return true;
    }


    /// <summary>
    /// Stores the status before calling the delegate, so a handler that reads the camera's status
    /// sees the new value.
    /// </summary>
    private void HandleConnectionStatus(CCamera camera, Jai_FactoryWrapper.EDeviceConnectionType connectionStatus)
    {
        _ConnectionStatus = connectionStatus;

        if (m_NewConnectionStatusDelegate != null)
        {
            m_NewConnectionStatusDelegate(camera, _ConnectionStatus);
        }

    }

    #endregion

    public string GetScriptErrorString()
    {
        return m_ScriptErrorString;
    }

    /// <summary>
    /// Walks every command and collects all problems in one summary rather than stopping at the
    /// first. Range warnings are recorded but do not make the script invalid. The method also
    /// changes its inputs: selector nodes take the script's values, and TRUE/FALSE become 1/0.
    /// </summary>
    public bool ValidateScript(Script script)
    {
        bool scriptValid = true;
        bool warningOnly = false;
        string errorSummary = "Script Validation Error:";
        int index = -1;
        CNode aNode = null;
        foreach (Command cmd in script.CommandList)
        {
            index++;
            // Check for SLEEP command
            if (cmd.FeatureName.ToUpper().Equals("#SLEEP"))
            {
                try
                {
                    Int32.Parse(cmd.FeatureValue);
                    // A #Sleep value only has to parse as an Int32; negative values pass.
                    continue; // nothing to do - value can be any legal integer
                }
                catch (Exception)
                {
                    errorSummary = errorSummary + "\nError: #Sleep value '" + cmd.FeatureValue + "' at index=" + index + " is an incorrect integer value!";
                    scriptValid = false;
                    continue;
                }
            }

            // Check for Start Image Acquisition
            if (cmd.FeatureName.ToUpper().Equals("#STARTIMAGEACQUISITION"))
            {
                // Check parameter is the right type
                try
                {
                    string[] parameters = cmd.FeatureValue.Split(new char[] { ',' });
                    // A value with two parts must parse as a bool and then a uint.
                    if (parameters.Length == 2)
                    {
                        bool.Parse(parameters[0]);     // show window
                        uint.Parse(parameters[1]);     // buffer count
                        // Note: do not test uint.Parse < uint.MaxValue; uints() starting with a - sign will still parse as a successfull integer
                    }
                    continue; // nothing to do - values can be any legal integer
                }
                catch (Exception)
                {
                    errorSummary = errorSummary + "\nError: #StartImageAquisition value '" + cmd.FeatureValue + "' at index=" + index + " is an incorrect value!";
                    scriptValid = false;
                    continue;
                }
            }
            // Check for Stop Image Acquisition
            if (cmd.FeatureName.ToUpper().Equals("#STOPIMAGEACQUISITION"))
            {
                continue;
            }

            // Check cameraState contains legal features
            aNode = GetNode(cmd.FeatureName);
            if (aNode != null)
            {
                Jai_FactoryWrapper.EConfNodeType nodeType = aNode.NodeType;
                switch (nodeType)
                {
                    case Jai_FactoryWrapper.EConfNodeType.IInteger:
                        {
                            // Check for legal integer value
                            try
                            {
                                long cmdVal = Int64.Parse(cmd.FeatureValue);
                                // A value outside Min..Max only produces a warning, so the script
                                // stays valid.
                                if ((cmdVal < Convert.ToInt64(aNode.Min)) || (cmdVal > Convert.ToInt64(aNode.Max)))
                                {
                                    errorSummary = errorSummary + "\nWarning: Feature '" + cmd.FeatureName + "' with value '" + cmd.FeatureValue + "' at index=" + index + " is outside the legal range of the feature [" + aNode.Min + "-" + aNode.Max + "]!";
                                    warningOnly = true;
                                }
                            }
                            catch (Exception)
                            {
                                errorSummary = errorSummary + "\nError: Feature '" + cmd.FeatureName + "' with value '" + cmd.FeatureValue + "' at index=" + index + " is not recognized as an integer value!";
                                scriptValid = false;
                            }
                            if (aNode.IsSelector)
                            {
                                // if this is a selector, we need to update the local camera config with the new params.
                                // This allows subsequent setting of enum features based on specific selector values.
                                aNode.Value = cmd.FeatureValue;
                            }
                            break;
                        }
                    case Jai_FactoryWrapper.EConfNodeType.IFloat:
                        {
                            // Check for legal double value
                            try
                            {
                                double cmdVal = Double.Parse(cmd.FeatureValue);
                                if ((cmdVal < Convert.ToDouble(aNode.Min)) || (cmdVal > Convert.ToDouble(aNode.Max)))
                                {
                                    errorSummary = errorSummary + "\nWarning: Feature '" + cmd.FeatureName + "' with value '" + cmd.FeatureValue + "' at index=" + index + " is outside the legal range of the feature [" + aNode.Min + "-" + aNode.Max + "]!";
                                    warningOnly = true;
                                }
                            }
                            catch (Exception)
                            {
                                errorSummary = errorSummary + "\nError: Feature '" + cmd.FeatureName + "' with value '" + cmd.FeatureValue + "' at index=" + index + " is not recognized as an double value!";
                                scriptValid = false;
                            }
                            break;
                        }
                    case Jai_FactoryWrapper.EConfNodeType.IStringReg:
                    case Jai_FactoryWrapper.EConfNodeType.ICommand:
                        {
                            // no check to be done on these types
                            continue;
                        }

                    case Jai_FactoryWrapper.EConfNodeType.IEnumeration:
                    case Jai_FactoryWrapper.EConfNodeType.ISelector:
                        {
                                // Check for legal enum Name (as string) - iterate through the enumeration list to find name or display name..
                                bool validEnumFound = false;
                            foreach (CNode.IEnumValue anEnum in aNode.EnumValues)
                            {
                                // A match on either the Name or the DisplayName is accepted.
                                if (anEnum.Name.Equals(cmd.FeatureValue))
                                {
                                    validEnumFound = true;
                                    break;
                                }
                                if (anEnum.DisplayName.Equals(cmd.FeatureValue))
                                {
                                    validEnumFound = true;
                                    break;
                                }

                            }
                            // Check for legal enum Value (as integer)
                            if (!validEnumFound)
                            {
                                try
                                {
                                    // After that, a numeric entry value is accepted.
                                    long enumVal = Int64.Parse(cmd.FeatureValue);
                                    foreach (CNode.IEnumValue anEnum in aNode.EnumValues)
                                    {
                                        if (anEnum.Value == enumVal)
                                        {
                                            validEnumFound = true;
                                            break;
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // not a normal error handling.. failure is handled below.
                                    scriptValid = false;
                                }
                            }
                            if (validEnumFound == false)
                            {
                                scriptValid = false;
                                errorSummary = errorSummary + "\nError: Feature '" + cmd.FeatureName + "' with value '" + cmd.FeatureValue + "' at index=" + index + " is not recognized as a legal enumeration value!";
                            }
                            if (aNode.IsSelector)
                            {
                                // if this is a selector, we need to update the local camera config with the new params.
                                // This allows subsequent setting of enum features based on specific selector values.
                                aNode.Value = cmd.FeatureValue;
                            }
                            break;
                        }

                    case Jai_FactoryWrapper.EConfNodeType.IBoolean:
                        {
                            // Check for legal boolean input value
                            if (!cmd.FeatureValue.Equals("1") && !cmd.FeatureValue.Equals("0") && !cmd.FeatureValue.ToUpper().Equals("TRUE") && !cmd.FeatureValue.ToUpper().Equals("FALSE"))
                            {
                                errorSummary = errorSummary + "\nError: Feature '" + cmd.FeatureName + "' with value '" + cmd.FeatureValue + "' at index=" + index + " is not recognized as a boolean value '0', '1', 'TRUE' or 'FALSE'!";
                                scriptValid = false;
                            }
                            else
                            {
                                // convert boolean values to 0 or 1
                                if (cmd.FeatureValue.ToUpper().Equals("TRUE"))
                                {
                                    // The command itself is rewritten to 1 or 0, so whatever runs
                                    // the script later sees only the numeric form.
                                    cmd.FeatureValue = "1";
                                }
                                else if (cmd.FeatureValue.ToUpper().Equals("FALSE"))
                                {
                                    cmd.FeatureValue = "0";
                                }
                            }
                            break;
                        }
                    default:
                        {
                            // Any more cases fall here!
                            continue;
                        }
                }
            }
            else
            {
                errorSummary = errorSummary + "\nError: Feature '" + cmd.FeatureName + "' at index=" + index + " is not found in this camera!";
                scriptValid = false;
                continue;
            }
        }  // end foreach thru the list of commands in the script file

        // keep the error summary available to the caller
        if (!scriptValid || warningOnly)
        {
            m_ScriptErrorString = errorSummary;                     // this variable can also be access through GetScriptErrorString()
        }
        else
        {
            m_ScriptErrorString = ""; // reset m_ScriptError to show that we're valid
        }

        return scriptValid;
    }


    private bool CreateGEVEventThread()
    {
        ThreadStart myThreadStarter;


        // Reset the thread
        if (m_GEVEventThread != null)
        {
            return false;
        }

        if (GEVEventEvent == null)
        {
            GEVEventEvent = new AutoResetEvent(false);
        }
        else
        {
            GEVEventEvent.Reset();
        }

        // Create the event thread
        m_GEVEventWork = new GEVEventWork();
        m_GEVEventWork.EnableThread = true;
        m_GEVEventWork.camera = this;
        myThreadStarter = new ThreadStart(m_GEVEventWork.GEVEventThread);
        m_GEVEventThread = new Thread(myThreadStarter);
        // Only one event thread may exist; the AutoResetEvent is reused and cleared the same way
        // as for the connection thread.
        if (m_GEVEventThread != null)
        {
            m_GEVEventThread.Start();
            return true;
        }

        return false;
    }

    private bool TerminateGEVEventThread()
    {
        if (m_GEVEventWork != null)
        {
            m_GEVEventWork.EnableThread = false;

            /* Cancel a blocking wait-call to stop the thread immediatly */
            Jai_FactoryWrapper.J_Event_ExitCondition(m_GEVEventWork.GEVEventCondition);

            // Wait for thread to die
            GEVEventEvent.WaitOne();

            // Release thread
            m_GEVEventThread = null;
        }

        return true;
    }

    internal void HandleGEVEvent(CCamera camera, UInt16 EventID, UInt16 StreamChannelIndex, UInt16 BlockID, UInt64 Timestamp, byte[] EventData)
    {
        if (m_GEVEventDelegate != null)
        {
            m_GEVEventDelegate(camera, EventID, StreamChannelIndex, BlockID, Timestamp, EventData);
        }
    }

    /// <summary>
    /// Every registered node whose handle matches gets the delegate call, so a node listed twice is
    /// reported twice.
    /// </summary>
    private bool HandleNodeEvent(IntPtr nodeHandle)
    {
        foreach (CNode conf in _NodeEventList)
        {
            if (conf.NodeHandle == nodeHandle)
            {
                if (m_NodeEventDelegate != null)
                {
                    m_NodeEventDelegate(conf);
                }
            }
        }

        return true;
    }


    private bool GenerateTestScript(string filename)
    {
        Script newScript = new Script();
        Command cmd;

        cmd = new Command("GainRaw", "0");
        newScript.CommandList.Add(cmd);

        cmd = new Command("#Sleep", "1000");
        newScript.CommandList.Add(cmd);

        cmd = new Command("GainRaw", "10");
        newScript.CommandList.Add(cmd);

        cmd = new Command("#Sleep", "1000");
        newScript.CommandList.Add(cmd);

        cmd = new Command("GainRaw", "20");
        newScript.CommandList.Add(cmd);

        cmd = new Command("#Sleep", "1000");
        newScript.CommandList.Add(cmd);

        cmd = new Command("GainRaw", "30");
        newScript.CommandList.Add(cmd);

        cmd = new Command("#Sleep", "1000");
        newScript.CommandList.Add(cmd);

        cmd = new Command("GainRaw", "40");
        newScript.CommandList.Add(cmd);

        cmd = new Command("#Sleep", "1000");
        newScript.CommandList.Add(cmd);

        cmd = new Command("GainRaw", "50");
        newScript.CommandList.Add(cmd);

        Script.SaveScript(filename, newScript);

        return true;
    }

    // Provides access to the progress value used when scripting. Returns -1 if no scripting is running
    public int GetScriptProgress()
    {
        // Returns -1 when no script thread exists or it has finished.
        if ((m_ScriptThread == null) || (m_ScriptThread.IsAlive == false))
        {
            return (-1);
        }
        return (m_ScriptWork.Progress);
    }



};
}
