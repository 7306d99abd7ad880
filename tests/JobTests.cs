/*
 * Drives the library through its public API, mostly against a StandIn whose Factory lists a colour
 * camera (s.Color) and a mono camera (s.Mono), and whose Open helper opens a camera and returns
 * it. Asynchronous results such as frames, script progress and callbacks are awaited with WaitFor,
 * and callback state is locked wherever the callback and the test thread both touch it. Files go
 * into DataFolder, where the gain and window placement files are named after the camera's MAC
 * address, so tests delete them first. Acquisition is started before frames are counted or saved,
 * and stopped before values are compared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SyviRel;
using Xunit;
using static SyviRel.Tests.StandIn;

namespace SyviRel.Tests
{
    /// <summary>
    /// One short test for each job of the library, through its public API on the stand-in.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void Job01_OpenTheFactoryReadItsInformationAndCloseIt()
        {
            Assert.True(Jai_FactoryWrapper.IsAvailable());
            // A bare CFactory is opened and closed by hand: Close returns Success and sets
            // FactoryHandle back to IntPtr.Zero.
            CFactory factory = new CFactory();
            Assert.Equal(Success, factory.Open());
            Assert.NotEqual(IntPtr.Zero, factory.FactoryHandle);
            Assert.Contains("stand-in", factory.Manufacturer);
            Assert.NotEmpty(factory.Version);
            Assert.NotEmpty(factory.BuildDate);
            Assert.NotEmpty(factory.BuildTime);
            Assert.Equal(Success, factory.Close());
            Assert.Equal(IntPtr.Zero, factory.FactoryHandle);

            // The overload taking a file path opens a second factory, which the using block
            // disposes and so closes.
            using (CFactory other = new CFactory())
            {
                Assert.Equal(Success, other.Open(Path.Combine(DataFolder, "registry.txt")));
            }
        }

        [Fact]
        public void Job02_FindCamerasOneEntryPerMacAddressWithThePreferredDriver()
        {
            using (StandIn s = new StandIn(CFactory.EDriverType.FilterDriver))
            {
                s.Factory.EnableAutoForceIP = false;
                // With FilterDriver preferred, each of the three cameras appears once through the
                // filter driver, whose interface IDs start with FD::.
                s.Factory.UpdateCameraList(CFactory.EDriverType.FilterDriver);
                Assert.Equal(3u, s.Factory.NumOfCameras);
                CCamera color = s.Color;
                Assert.Equal(CFactory.EDriverType.FilterDriver, color.DriverType);
                Assert.StartsWith("FD::", color.InterfaceID);
                Assert.Equal("SyviRel stand-in", color.Manufacturer);
                Assert.Equal("02-53-59-00-00-11", color.MACAddress);
                Assert.Equal("192.168.10.11", color.IPAddress);
                Assert.Equal("ColourCam", color.UserName);
                Assert.Equal("C0001", color.SerialNumber);
                Assert.NotEmpty(color.CameraID);
                Assert.False(color.IsOpen);

                // Rescanning with SocketDriver preferred replaces the list: there are still three
                // entries, and s.Color now reports the socket driver.
                s.Factory.UpdateCameraList(CFactory.EDriverType.SocketDriver);
                Assert.Equal(3u, s.Factory.NumOfCameras);
                Assert.Equal(CFactory.EDriverType.SocketDriver, s.Color.DriverType);

                // Undefined sets no preference, so a camera reachable through both drivers is
                // listed once per driver: four entries, two of them with the colour camera's MAC.
                s.Factory.UpdateCameraList(CFactory.EDriverType.Undefined);
                Assert.Equal(4u, s.Factory.NumOfCameras);
                Assert.Equal(2, s.Factory.CameraList.Count(c => c.MACAddress == "02-53-59-00-00-11"));
            }
        }

        [Fact]
        public void Job03_SendAnActionCommandWithAndWithoutAcknowledgements()
        {
            using (StandIn s = new StandIn())
            {
                // Both cameras get device key 0x1234 and group key 1, but different group masks (1
                // for colour, 2 for mono), so the mask sent decides which cameras answer.
                CCamera color = s.Open(s.Color), mono = s.Open(s.Mono);
                foreach (CCamera camera in new[] { color, mono })
                {
                    camera.GetNode("ActionDeviceKey").Value = 0x1234L;
                    camera.GetNode("ActionGroupKey").Value = 1L;
                }
                color.GetNode("ActionGroupMask").Value = 1L;
                mono.GetNode("ActionGroupMask").Value = 2L;

                Jai_FactoryWrapper.ActionCommandAck[] acks = null;
                Assert.Equal(Success, s.Factory.SendActionCommand(0x1234, 1, 1, ref acks, 4));
                Assert.Single(acks);
                Assert.Equal(0xC0A80A0Bu, acks[0].IPAddress);

                // Mask 3 overlaps both 1 and 2, so both cameras acknowledge and acks is replaced
                // by a two-element array.
                Assert.Equal(Success, s.Factory.SendActionCommand(0x1234, 1, 3, ref acks, 4));
                Assert.Equal(2, acks.Length);

                // The overload without an acks array sends the same command without collecting
                // acknowledgements.
                Assert.Equal(Success, s.Factory.SendActionCommand(0x1234, 1, 3));
            }
        }

        [Fact]
        public void Job04_OpenAndCloseACamera()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Color;
                // While the camera is closed, the Config properties return the text Camera
                // Connection Not Open instead of values from the camera.
                Assert.Equal("Camera Connection Not Open", camera.ConfigModelName);

                Assert.Equal(Success, camera.Open());
                Assert.True(camera.IsOpen);
                Assert.False(camera.IsReadOnly);
                Assert.Equal(Jai_FactoryWrapper.EDeviceConnectionType.Connected, camera.ConnectionStatus);
                Assert.Equal("SIM-C640", camera.ConfigModelName);
                Assert.NotEqual("Camera Connection Not Open", camera.ConfigVendorName);
                Assert.NotEqual("Camera Connection Not Open", camera.ConfigVersionGuid);
                Assert.True(camera.IsBayerCamera);
                // The colour camera ticks at 1 GHz, unlike the mono camera's 25 MHz used in Job06
                // and Job07.
                Assert.Equal(1000000000UL, camera.TickFrequency);
                Assert.Equal(CCamera.EDeviceClass.Transmitter, camera.DeviceClass);
                Assert.Equal(1u, camera.NumOfDataStreams);
                // Writing DeviceUserID changes UserName at once; the old name is written back so
                // the camera is left as it was found.
                camera.GetNode("DeviceUserID").Value = "Renamed";
                Assert.Equal("Renamed", camera.UserName);
                camera.GetNode("DeviceUserID").Value = "ColourCam";

                Assert.Equal(Success, camera.Close());
                Assert.False(camera.IsOpen);
                Assert.Equal("Camera Connection Not Open", camera.ConfigModelName);

                // A read-only open sets IsReadOnly, and the following Close clears it again.
                Assert.Equal(Success, camera.Open(Jai_FactoryWrapper.EDeviceAccessFlags.ReadOnly, 0));
                Assert.True(camera.IsReadOnly);
                Assert.Equal(Success, camera.Close());
                Assert.False(camera.IsReadOnly);

                // Closing the factory also closes cameras that are still open on it, here Mono
                // opened through the StandIn helper.
                s.Open(s.Mono);
                s.Factory.Close();
                Assert.False(s.Mono.IsOpen);
            }
        }

        [Fact]
        public void Job05_ReadAndWriteCameraFeatures()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);

                // Width on the mono camera is an integer node from 16 to 640 in steps of 4, so 320
                // is a legal value.
                CNode width = camera.GetNode("Width");
                Assert.Equal("Width", width.Name);
                Assert.Equal(Jai_FactoryWrapper.EConfNodeType.IInteger, width.NodeType);
                Assert.Equal(Jai_FactoryWrapper.EConfAccessMode.RW, width.AccessMode);
                Assert.Equal(16L, width.Min);
                Assert.Equal(640L, width.Max);
                Assert.Equal(4L, width.Inc);
                width.Value = 320L;
                Assert.Equal(320L, camera.GetNodeValue("Width"));
                // A string is accepted for an integer node and converted, so the node reads back
                // as the long 640; this restores the full width that PayloadSize below depends on.
                width.Value = "640";
                Assert.Equal(640L, width.Value);

                CNode rate = camera.GetNode("AcquisitionFrameRate");
                rate.Value = 25.5;
                Assert.Equal(25.5, (double)rate.Value);

                CNode user = camera.GetNode("DeviceUserID");
                user.Value = "Mono A";
                Assert.Equal("Mono A", user.Value);
                // The user ID is set back to MonoCam afterwards, as in Job04.
                user.Value = "MonoCam";

                CNode pixelFormat = camera.GetNode("PixelFormat");
                Assert.Contains(pixelFormat.EnumValues, e => e.Name == "Mono16");
                // Mono16 takes two bytes per pixel, so PayloadSize becomes 640 x 2 x 480 = 1280 x
                // 480 = 614400 bytes.
                pixelFormat.Value = "Mono16";
                Assert.Equal("Mono16", ((CNode.IEnumValue)pixelFormat.Value).Name);
                Assert.Equal(1280L * 480, Convert.ToInt64(camera.GetNodeValue("PayloadSize")));
                // An enum node can be set by a name written with a space, by its symbolic name, or
                // by the GVSP pixel format code cast to long; each read-back returns the entry as
                // a CNode.IEnumValue.
                pixelFormat.Value = "Mono 12";
                Assert.Equal("Mono12", ((CNode.IEnumValue)pixelFormat.Value).Name);
                pixelFormat.Value = (long)Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8;
                Assert.Equal("Mono8", ((CNode.IEnumValue)pixelFormat.Value).Name);
                // FindEnumValue with false accepts the partial, lower-case name mono1, and the
                // test expects Mono10 from it.
                Assert.Equal("Mono10", pixelFormat.FindEnumValue("mono1", false).Name);

                CNode reverse = camera.GetNode("ReverseX");
                reverse.Value = true;
                Assert.Equal(true, reverse.Value);
                reverse.Value = false;
                Assert.Equal(false, reverse.Value);

                CNode lut = camera.GetNode("LUTValueAll");
                byte[] table = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
                // A register node takes and returns a whole byte array, here the 16 bytes 1 to 16.
                lut.Value = table;
                Assert.Equal(table, (byte[])lut.Value);

                // Integer and float registers hold their elements in network byte order
                uint word = 0;
                // Each UserDataInt element is eight bytes at 0x10200 with the high word first, so
                // writing 256 into the low word at 0x10204 makes the array read [256].
                Assert.Equal(Success, camera.WriteRegister(0x10204, 256));
                CNode userInt = camera.GetNode("UserDataInt");
                long[] ints = (long[])userInt.Value;
                Assert.Equal(new[] { 256L }, ints);
                // 0x100000002 splits into high word 1 and low word 2, so the high-word register
                // 0x10200 then reads 1.
                ints[0] = 0x100000002L;
                userInt.Value = ints;
                Assert.Equal(Success, camera.ReadRegister(0x10200, ref word));
                Assert.Equal(1u, word);
                Assert.Equal(new[] { 0x100000002L }, (long[])userInt.Value);
                CNode userFloat = camera.GetNode("UserDataFloat");
                // UserDataFloat holds single-precision elements: 1.5 is 0x3FC00000, read back
                // whole at 0x10208.
                userFloat.Value = new[] { 1.5 };
                Assert.Equal(Success, camera.ReadRegister(0x10208, ref word));
                Assert.Equal(0x3FC00000u, word);
                Assert.Equal(new[] { 1.5 }, (double[])userFloat.Value);
                CNode userDouble = camera.GetNode("UserDataDouble");
                // UserDataDouble holds eight-byte doubles: 0.1 is 0x3FB999999999999A, and 0x10214
                // holds its low word 0x9999999A.
                userDouble.Value = new[] { 0.1 };
                Assert.Equal(Success, camera.ReadRegister(0x10214, ref word));
                Assert.Equal(0x9999999Au, word);
                Assert.Equal(new[] { 0.1 }, (double[])userDouble.Value);

                // GainSelector and GainRaw are linked both ways: the selector lists GainRaw among
                // the nodes it selects, and GainRaw names GainSelector as its selecting node.
                Assert.Contains(camera.GetNode("GainSelector").SelectedNodes, n => n.Name == "GainRaw");
                Assert.Contains("GainSelector", camera.GetNode("GainRaw").SelectingNodeNames);
                Assert.Contains(camera.GetSubFeatures("Root"), n => n.NodeType == Jai_FactoryWrapper.EConfNodeType.ICategory);

                // Executing a command node and invalidating a node are checked here only for not
                // throwing.
                camera.GetNode("GevTimestampControlLatch").ExecuteCommand();
                width.Invalidate();

                // After RO is imposed, Width reports itself as not writable for the rest of this
                // test.
                Assert.Equal(Success, width.ImposeVisibility(Jai_FactoryWrapper.EConfVisibility.Guru));
                Assert.Equal(Jai_FactoryWrapper.EConfVisibility.Guru, width.Visibility);
                Assert.Equal(Success, width.ImposeAccessMode(Jai_FactoryWrapper.EConfAccessMode.RO));
                Assert.False(width.IsWritable);

                // Writing 1000 to Height is refused with FactoryErrorException, and the message
                // carries Node='Height' so the failing feature can be identified.
                Jai_FactoryWrapper.FactoryErrorException error = Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(() => camera.GetNode("Height").Value = 1000L);
                Assert.Contains("Node='Height'", error.Message);
            }
        }

        [Fact]
        public void Job06_ReadAndWriteACameraRegister()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                // The raw register calls write and read 0x10010 directly, without going through
                // feature nodes.
                Assert.Equal(Success, camera.WriteRegister(0x10010, 0x12345678));
                uint value = 0;
                // ReadRegister fills value by ref and returns its status separately, so both are
                // checked.
                Assert.Equal(Success, camera.ReadRegister(0x10010, ref value));
                Assert.Equal(0x12345678u, value);

                // The tick frequency register holds 25 MHz for this camera, high word first
                Assert.Equal(Success, camera.ReadRegister(0x0940, ref value));
                Assert.Equal(25000000u, value);
            }
        }

        [Fact]
        public void Job07_AcquireImagesWithoutAWindow()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                int frames = 0;
                uint lastBlock = 0;
                // The callback records how many frames arrived and the BlockID of the latest one,
                // for comparison with the camera's counters.
                camera.NewImageDelegate += (ref Jai_FactoryWrapper.ImageInfo info) => { frames++; lastBlock = info.BlockID; };

                // Without buffers the start is refused, and the next one streams as usual
                Assert.Equal(Jai_FactoryWrapper.EFactoryError.Error, camera.StartImageAcquisition(false, 0));

                // AcquisitionCount 5 stops delivery after five frames; the 200 ms sleep after the
                // wait checks that no sixth frame arrives.
                camera.AcquisitionCount = 5;
                // Four buffers are requested, and the same number shows up as NumBuffersAnnounced.
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                Assert.True(camera.IsAcquisitionRunning);
                Assert.True(camera.IsGrabbing);
                Assert.Equal(4UL, camera.NumBuffersAnnounced);
                Assert.True(WaitFor(() => frames == 5));
                Thread.Sleep(200);
                Assert.Equal(5, frames);
                Assert.Equal(5UL, camera.FrameCounter);
                Assert.Equal(5UL, camera.NumFramesDelivered);
                // Block IDs start at 1, so the fifth frame carries BlockId 5.
                Assert.Equal(5u, camera.BlockId);
                Assert.Equal(640u, camera.SizeX);
                Assert.Equal(480u, camera.SizeY);
                Assert.Equal(640u * 480, camera.ImageSize);
                Assert.True(camera.TimeStamp > 0);
                // The mono camera ticks at 25 MHz, which is 25000 ticks per millisecond, so
                // TimeStampMs is TimeStamp / 25000; for example, 50000000 ticks give 2000 ms.
                Assert.Equal(camera.TimeStamp / 25000, camera.TimeStampMs);
                Assert.Equal(0u, camera.TotalMissingPackets);
                Assert.Equal(0UL, camera.NumFramesLost);
                Assert.Equal(0UL, camera.NumFramesCorruptOnDelivery);
                camera.StopImageAcquisition();
                Assert.False(camera.IsAcquisitionRunning);
                Assert.False(camera.IsGrabbing);

                // A restart streams again, until it is stopped
                camera.AcquisitionCount = 0;
                // AcquisitionCount 0 means no limit; frames keeps counting from 5, so reaching 8
                // proves that at least three frames of the new run arrived.
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                Assert.True(WaitFor(() => frames >= 8));
                // Once acquisition has stopped, SaveNextFrame returns Error instead of a saved
                // file.
                Assert.Equal(Success, camera.StopImageAcquisitionEx());
                Assert.Equal(Jai_FactoryWrapper.EFactoryError.Error, camera.SaveNextFrame(Path.Combine(DataFolder, "none.bmp")));
            }
        }

        [Fact]
        public void Job08_ShowLiveVideoInAWindow()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                // The placement file is named after the camera's MAC and deleted first, so finding
                // it after the start shows that the live window wrote it.
                string placement = Path.Combine(DataFolder, "FrameWindow_" + camera.MACAddress + ".xml");
                File.Delete(placement);
                // An empty rectangle leaves the window size to the image, which comes out as 640 x
                // 480 below.
                camera.LiveVideoWindowRectangle = new Rectangle(0, 0, 0, 0);
                camera.EnableMouseZoom = true;
                camera.EnableMouseCursorDisplay = true;
                camera.SkipImageDisplayWhenBusy = false;
                int zoomEvents = 0;
                // Each of the eight zoom and navigation calls below is expected to raise at least
                // one view window event, hence the check for eight or more.
                camera.ViewWindowEventDelegate += (CCamera c, Jai_FactoryWrapper.EIVWCallbackType type, ref Jai_FactoryWrapper.IVWCallbackValue value) => zoomEvents++;

                // Passing true opens a live window, whose handle is non-zero while acquiring and
                // back to zero after StopImageAcquisition.
                Assert.Equal(Success, camera.StartImageAcquisition(true, 4));
                Assert.NotEqual(IntPtr.Zero, camera.WindowHandle);
                Assert.True(WaitFor(() => camera.FrameCounter >= 2));
                Assert.True(File.Exists(placement));
                Assert.Equal(new Size(640, 480), camera.LiveVideoWindowRectangle.Size);
                Assert.Equal(Success, camera.ZoomIn(10));
                Assert.Equal(Success, camera.ZoomOut());
                Assert.Equal(Success, camera.ZoomDirect(50));
                Assert.Equal(Success, camera.NavigateLeftUp(3));
                Assert.Equal(Success, camera.NavigateUp());
                Assert.Equal(Success, camera.NavigateRightUp(2));
                Assert.Equal(Success, camera.NavigateLeft(5));
                Assert.Equal(Success, camera.ZoomReset());
                Assert.True(zoomEvents >= 8);
                camera.StopImageAcquisition();
                Assert.Equal(IntPtr.Zero, camera.WindowHandle);

                // Inside a control of a form
                camera.StretchLiveVideo = false;
                using (Form form = new Form())
                {
                    Panel panel = new Panel { Dock = DockStyle.Fill };
                    form.Controls.Add(panel);
                    form.Show();
                    // Given a parent handle, the video is drawn inside the panel, and zooming
                    // there returns NoData rather than Success.
                    Assert.Equal(Success, camera.StartImageAcquisition(true, 4, panel.Handle));
                    Assert.NotEqual(IntPtr.Zero, camera.WindowHandle);
                    // The wait is measured from FrameCounter at this start, since the counter is
                    // not assumed to be zero.
                    long before = (long)camera.FrameCounter;
                    Assert.True(WaitFor(() => (long)camera.FrameCounter >= before + 2));
                    Assert.Equal(Jai_FactoryWrapper.EFactoryError.NoData, camera.ZoomIn());
                    camera.StopImageAcquisition();
                }
                // StretchLiveVideo is set back so the camera is left as it was found.
                camera.StretchLiveVideo = true;
            }

            // A line-scan camera's height maximum is far above its width maximum: the window is
            // sized from the current height, in both kinds of start
            string cameras = Path.Combine(DataFolder, "linescan.txt");
            // The list file describes one camera with width 1024 and a Height maximum of 65534;
            // the variable pointing to it is cleared once Open has returned, and the later scan is
            // still expected to list that camera.
            File.WriteAllText(cameras, "SIM-L1024;SyviRel stand-in;L0004;02-53-59-00-00-14;192.168.10.14;SD::MAC->02-53-59-00-00-01::192.168.10.1;LineCam;1024;65534;Mono8;0\n");
            Environment.SetEnvironmentVariable("SYVIREL_STUB_CAMERAS", cameras);
            using (CFactory factory = new CFactory())
            {
                Assert.Equal(Success, factory.Open());
                Environment.SetEnvironmentVariable("SYVIREL_STUB_CAMERAS", null);
                factory.UpdateCameraList(CFactory.EDriverType.Undefined);
                CCamera camera = factory.CameraList.Single();
                Assert.Equal(Success, camera.Open());
                // Height is set to 64 so that the expected window height differs from the 65534
                // maximum.
                camera.GetNode("Height").Value = 64L;
                Assert.Equal(Success, camera.StartImageAcquisition(true, 2));
                // The int read at offset 28 from WindowHandle is expected to equal the current
                // Height, 64; the second start, with an explicit 0u, must give the same.
                Assert.Equal(64, Marshal.ReadInt32(camera.WindowHandle, 28));
                camera.StopImageAcquisition();
                Assert.Equal(Success, camera.StartImageAcquisition(true, 2, 0u));
                Assert.Equal(64, Marshal.ReadInt32(camera.WindowHandle, 28));
                camera.StopImageAcquisition();
            }
        }

        [Fact]
        public void Job09_TransformFramesBeforeDisplay()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                // The flip applies to the shown frame only; LastRawFrameCopy keeps the camera's
                // pixel order, so the two copies differ.
                camera.FlipImageHorizontally = true;
                camera.AcquisitionCount = 1;
                Assert.Equal(Success, camera.StartImageAcquisition(false, 2));
                Assert.True(WaitFor(() => camera.IsLastFrameAvailable));
                camera.StopImageAcquisition();

                // Both frames are copied into managed arrays with Pixels after the stop.
                byte[] shown = Pixels(camera.LastFrameCopy), raw = Pixels(camera.LastRawFrameCopy);
                Assert.Equal(640 * 480, shown.Length);
                Assert.NotEqual(raw, shown);
                // In a 640-wide mono frame, a horizontal flip maps column x to 639 - x in the same
                // row: row 0 column 639 becomes index 0, and row 1 column 10 (index 650) becomes
                // column 629 (index 1269).
                Assert.Equal(raw[639], shown[0]);
                Assert.Equal(raw[640 + 10], shown[640 + 629]);

                // Without colour interpolation a Bayer frame is shown as mono
                CCamera color = s.Open(s.Color);
                color.EnableColorInterpolation = false;
                // The algorithm is set, but interpolation is off, so both frames stay Mono8
                // instead of being converted to colour.
                color.ColorInterpolationAlgorithm = Jai_FactoryWrapper.EColorInterpolationAlgorithm.BayerFast;
                color.AcquisitionCount = 1;
                Assert.Equal(Success, color.StartImageAcquisition(false, 2));
                Assert.True(WaitFor(() => color.IsLastFrameAvailable));
                color.StopImageAcquisition();
                Assert.Equal(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8, color.LastFrameCopy.PixelFormat);
                Assert.Equal(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO8, color.LastRawFrameCopy.PixelFormat);
            }
        }

        [Fact]
        public void Job10_SaveFramesToFiles()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Color);
                string bmp = Path.Combine(DataFolder, "next.bmp"), tif = Path.Combine(DataFolder, "last.tif");
                string jpg = Path.Combine(DataFolder, "last.jpg"), raw = Path.Combine(DataFolder, "last.raw");
                // SaveNextFrame needs a running acquisition (Job07 shows it fails after a stop),
                // while the SaveLast calls still work after the stop.
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                Assert.Equal(Success, camera.SaveNextFrame(bmp));
                Assert.Equal(Success, camera.SaveNextFrame(jpg, Jai_FactoryWrapper.ESaveFileFormat.Jpeg, 90));
                camera.StopImageAcquisition();
                // SaveLastFrame writes the shown frame and SaveLastRawFrame the unprocessed one;
                // the variants ending in Raw write the bare pixel bytes.
                Assert.Equal(Success, camera.SaveLastFrame(tif));
                Assert.Equal(Success, camera.SaveLastRawFrame(raw + ".bmp"));
                Assert.Equal(Success, camera.SaveLastFrame(raw + ".tif", Jai_FactoryWrapper.ESaveFileFormat.Tiff, 0));
                Assert.Equal(Success, camera.SaveLastRawFrame(raw + ".jpg", Jai_FactoryWrapper.ESaveFileFormat.Jpeg, 80));
                Assert.Equal(Success, camera.SaveLastFrameRaw(raw));
                Assert.Equal(Success, camera.SaveLastRawFrameRaw(raw + "2"));
                string nowhere = Path.Combine(DataFolder, "missing", "frame");
                // A path into a folder that does not exist gives FileIO instead of an exception.
                Assert.Equal(Jai_FactoryWrapper.EFactoryError.FileIO, camera.SaveLastFrame(nowhere + ".tif"));
                Assert.Equal(Jai_FactoryWrapper.EFactoryError.FileIO, camera.SaveLastRawFrame(nowhere + ".jpg", Jai_FactoryWrapper.ESaveFileFormat.Jpeg, 80));

                // Every image file, whatever its format, loads as 640 x 480.
                foreach (string file in new[] { bmp, tif, jpg, raw + ".bmp", raw + ".tif", raw + ".jpg" })
                {
                    using (Bitmap picture = new Bitmap(file))
                    {
                        Assert.Equal(new Size(640, 480), picture.Size);
                    }
                }
                // The stand-in's colour bars come out of the Bayer frame: one of them is yellow
                using (Bitmap picture = new Bitmap(bmp))
                {
                    // Row 240 is scanned across all 640 columns for a yellow pixel, which shows
                    // that the Bayer frame was converted to colour when it was saved.
                    Assert.Contains(Enumerable.Range(0, 640).Select(x => picture.GetPixel(x, 240)), p => p.R > 150 && p.G > 150 && p.B < 50);
                }
                // The bare files hold one byte per pixel and nothing else: 640 x 480 = 307200
                // bytes.
                Assert.Equal(640 * 480, new FileInfo(raw).Length);
                Assert.Equal(640 * 480, new FileInfo(raw + "2").Length);
            }
        }

        [Fact]
        public void Job11_ColourGainsAndWhiteBalance()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Color;
                // Deleting the gain file first means that the file found after SetGain was written
                // by that call.
                string file = Path.Combine(DataFolder, "RGB_" + camera.MACAddress + ".xml");
                File.Delete(file);
                s.Open(camera);
                // Gains use 4096 as 1.0, so 5000 is about 1.22 and 3000 about 0.73.
                camera.SetGain(5000, 4096, 3000);
                Assert.True(File.Exists(file));
                camera.Close();
                uint r = 0, g = 0, b = 0;
                using (StandIn again = new StandIn())
                {
                    // A fresh StandIn opens the same camera again, and GetGain returns the saved
                    // values, so the gains were restored from the file on open.
                    again.Open(again.Color).GetGain(ref r, ref g, ref b);
                    Assert.Equal(new[] { 5000u, 4096u, 3000u }, new[] { r, g, b });
                }
                s.Open(camera);

                // In the first frames of the pattern, x 90 to 130 lies in its yellow bar: red and
                // green on, blue off
                camera.GetNode("AcquisitionFrameRate").Value = 5.0;
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                // White balance over x 90 to 130 and y 10 to 50 of the yellow bar leaves red and
                // green equal at 4096, while blue, nearly zero there, needs a gain above 40960,
                // ten times 1.0.
                camera.ExecuteWhiteBalance(90, 10, 40, 40);
                camera.StopImageAcquisition();
                camera.GetGain(ref r, ref g, ref b);
                Assert.Equal(4096u, r);
                Assert.Equal(4096u, g);
                Assert.True(b > 4096 * 10);
                // The gain file is removed again so that later runs do not start with these gains.
                File.Delete(file);
            }
        }

        [Fact]
        public void Job12_CameraScripts()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                string file = Path.Combine(DataFolder, "script.xml");
                Script script = new Script();
                script.CommandList.Add(new Command("GainRaw", "33"));
                script.CommandList.Add(new Command("#Sleep", "50"));
                // ReverseX is given as TRUE; ValidateScript rewrites the loaded command's value to
                // 1, which the check on index 2 confirms.
                script.CommandList.Add(new Command("ReverseX", "TRUE"));
                script.CommandList.Add(new Command("#StartImageAcquisition", "false,3"));
                script.CommandList.Add(new Command("#Sleep", "300"));
                script.CommandList.Add(new Command("#StopImageAcquisition", ""));
                // The script is saved and loaded back, so the run below goes through the XML round
                // trip.
                Script.SaveScript(file, script);
                Script loaded = Script.LoadScript(file);
                Assert.Equal(6, loaded.CommandList.Count);
                Assert.True(camera.ValidateScript(loaded));
                Assert.Equal("1", loaded.CommandList[2].FeatureValue);

                int frames = 0;
                camera.NewImageDelegate += (ref Jai_FactoryWrapper.ImageInfo info) => frames++;
                // RunScript returns before the script ends: progress is non-negative while it runs
                // and -1 once it is done, after which no last command is reported.
                Assert.Equal(CCamera.RunScriptResult.Success, camera.RunScript(file));
                Assert.True(camera.GetScriptProgress() >= 0);
                Assert.True(WaitFor(() => camera.GetScriptProgress() == -1));
                Assert.Equal(33L, camera.GetNodeValue("GainRaw"));
                Assert.Equal(true, camera.GetNodeValue("ReverseX"));
                Assert.True(frames >= 1);
                Assert.False(camera.IsAcquisitionRunning);
                Assert.Null(camera.GetScriptLastCommand());

                // CreateSettingsScript captures the current feature values, including GainRaw 33
                // and ReverseX true, so running it after ReverseX is cleared sets it back to true.
                Script settings = camera.CreateSettingsScript();
                Assert.Contains(settings.CommandList, c => c.FeatureName == "GainRaw" && c.FeatureValue == "33");
                camera.GetNode("ReverseX").Value = false;
                Assert.Equal(CCamera.RunScriptResult.Success, camera.RunScript(settings));
                Assert.True(WaitFor(() => camera.GetScriptProgress() == -1));
                Assert.Equal(true, camera.GetNodeValue("ReverseX"));
            }
        }

        [Fact]
        public void Job13_FollowTheCameraConnection()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                List<Jai_FactoryWrapper.EDeviceConnectionType> seen = new List<Jai_FactoryWrapper.EDeviceConnectionType>();
                // The status callback comes from another thread, so the list is locked for both
                // writes and reads.
                camera.NewConnectionStatusDelegate += (c, status) => { lock (seen) seen.Add(status); };
                // DeviceReset drops the connection and restores it, which is reported as
                // Disconnected and then Connected, and ConnectionStatus ends at Connected.
                camera.GetNode("DeviceReset").ExecuteCommand();
                Assert.True(WaitFor(() => { lock (seen) return seen.Count == 2; }));
                Assert.Equal(new List<Jai_FactoryWrapper.EDeviceConnectionType> { Jai_FactoryWrapper.EDeviceConnectionType.Disconnected, Jai_FactoryWrapper.EDeviceConnectionType.Connected }, seen);
                Assert.Equal(Jai_FactoryWrapper.EDeviceConnectionType.Connected, camera.ConnectionStatus);
            }
        }

        [Fact]
        public void Job14_ReceiveGigEVisionEvents()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                ushort eventId = 0, blockId = 0;
                ulong timestamp = 0;
                byte[] data = null;
                // The callback keeps the last event's id, block, timestamp and payload; data stays
                // null until the first event arrives.
                camera.GEVEventDelegate += (c, id, channel, block, time, bytes) => { eventId = id; blockId = block; timestamp = time; data = bytes; };
                // The event thread may not listen yet right after Open, so the event is sent again
                CNode generate = camera.GetNode("TestEventGenerate");
                Assert.True(WaitFor(() => { generate.ExecuteCommand(); Thread.Sleep(50); return data != null; }));
                // The test event uses id 0x9001 and carries a four-byte payload.
                Assert.Equal(0x9001, eventId);
                Assert.True(blockId > 0);
                Assert.True(timestamp > 0);
                Assert.Equal(4, data.Length);
            }
        }

        [Fact]
        public void Job15_HearOfFeatureChanges()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                List<string> changed = new List<string>();
                // Node events arrive on another thread, so they are collected by name under a
                // lock.
                camera.NodeEventDelegate += node => { lock (changed) changed.Add(node.Name); };
                camera.GetNode("TestEventGenerate").ExecuteCommand();
                Assert.True(WaitFor(() => { lock (changed) return changed.Contains("EventTestData"); }));
                Assert.Contains("EventTestTimestamp", changed);
                // EventID is reported as a hex string without a prefix, 9001 for event 0x9001.
                Assert.Equal("9001", camera.GetNode("EventTestData").EventID);
            }
        }

        [Fact]
        public void Job16_RecordImagesInTheBackground()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                int done = -1;
                camera.AsyncImageRecordingDoneEvent += count => done = count;
                // Recording three images in List mode with a skip count of 1 keeps one frame and
                // drops the next, so the kept block IDs step by 2.
                camera.StartAsyncImageRecording(3, CCamera.AsyncImageRecordingMode.List, 1);
                Assert.True(camera.IsAsyncImageRecordingRunning);
                Assert.Equal(3, camera.AsyncImageRecordingCount);
                Assert.Equal(1, camera.AsyncImageRecordingSkipCount);
                Assert.Equal(CCamera.AsyncImageRecordingMode.List, camera.GetAsyncImageRecordingMode);
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                // AsyncImageRecordingDoneEvent reports the recorded count when recording ends,
                // after which IsAsyncImageRecordingRunning is false.
                Assert.True(WaitFor(() => done == 3));
                camera.StopImageAcquisition();
                Assert.False(camera.IsAsyncImageRecordingRunning);
                Assert.Equal(3, camera.TotalAsyncImagesRecordedCount);

                // Every second frame is kept, and each holds the stand-in's pattern for its block
                uint[] blocks = Enumerable.Range(0, 3).Select(i => camera.GetAsyncRecordedImage(i).BlockID).ToArray();
                Assert.Equal(new[] { blocks[0], blocks[0] + 2, blocks[0] + 4 }, blocks);
                Jai_FactoryWrapper.ImageInfo image = camera.GetAsyncRecordedImage(1);
                // Pixel (5, 7) of a 640-wide mono frame sits at offset 7 x 640 + 5 = 4485 and
                // holds (5 + 7 + 4 x BlockID) & 0xFF; for block 3 that is 24.
                Assert.Equal((byte)((5 + 7 + 4 * image.BlockID) & 0xFF), Marshal.ReadByte(image.ImageBuffer, 7 * 640 + 5));

                // Closing the camera drops the recorded images, so index 0 is then out of range.
                camera.Close();
                Assert.Throws<ArgumentOutOfRangeException>(() => camera.GetAsyncRecordedImage(0));
            }
        }

        [Fact]
        public void Job17_ErrorTextsAndPixelFormatFacts()
        {
            // Success passes through ThrowFactoryException without an exception, while
            // AccessDenied throws with Access Denied as its message.
            Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.EFactoryError.Success);
            Assert.Equal("Access Denied", Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(
                () => Jai_FactoryWrapper.ThrowFactoryException(Jai_FactoryWrapper.EFactoryError.AccessDenied)).Message);
            Assert.Equal("Timeout", Jai_FactoryWrapper.GetFactoryErrorString(Jai_FactoryWrapper.EFactoryError.Timeout));
            Assert.Equal(Jai_FactoryWrapper.EPixelTypeColorInfo.RGB, Jai_FactoryWrapper.GetPixelTypeColorInfo(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_RGB8_PACKED));
            // RGB8 packed takes three bytes per pixel.
            Assert.Equal(3u, Jai_FactoryWrapper.GetPixelTypeMemorySize(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_RGB8_PACKED));
        }

        [Fact]
        public void Job18_ColourCompensationAndLensUndistortion()
        {
            // A 4 x 1 BGR image: a reddish pixel, a greenish one, grey and black
            byte[] pixels = { 10, 20, 200, 10, 200, 20, 90, 90, 90, 0, 0, 0 };
            // The array is pinned so that its address can go into ImageBuffer, and it is freed in
            // finally.
            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                Jai_FactoryWrapper.ImageInfo image = new Jai_FactoryWrapper.ImageInfo
                {
                    PixelFormat = Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BGR8_PACKED,
                    SizeX = 4, SizeY = 1, ImageSize = 12, ImageBuffer = pin.AddrOfPinnedObject()
                };
                // The ROI array is allocated with ten entries, and NumOfROI, here 1, says how many
                // of them are used.
                Jai_FactoryWrapper.RedCompensationStruct red = new Jai_FactoryWrapper.RedCompensationStruct
                {
                    NumOfROI = 1,
                    ColorCompensationROI = new Jai_FactoryWrapper.ColorCompensationROIStruct[10]
                };
                // Gains use 4096 as 1.0, so RGain 2048 halves red over the whole 4 x 1 image.
                red.ColorCompensationROI[0] = new Jai_FactoryWrapper.ColorCompensationROIStruct
                {
                    RectOfROI = new Jai_FactoryWrapper.RECT(0, 0, 4, 1),
                    RThreshold = 100, GThreshold = 100, BThreshold = 100,
                    RGain = 2048, GGain = 4096, BGain = 4096
                };
                Assert.Equal(Success, Jai_FactoryWrapper.J_Image_Processing(ref image, red, false));
                // Bytes run B, G, R per pixel: pixels[2], the 200 red of the reddish pixel,
                // becomes 100, while pixels[5], the 20 red of the greenish pixel, stays 20.
                Assert.Equal(100, pixels[2]);
                Assert.Equal(20, pixels[5]);

                // green shares red's ROI array, since arrays are reference types, so the two edits
                // below change red's entry too.
                Jai_FactoryWrapper.GreenCompensationStruct green = new Jai_FactoryWrapper.GreenCompensationStruct
                {
                    NumOfROI = 1,
                    ColorCompensationROI = red.ColorCompensationROI
                };
                green.ColorCompensationROI[0].GGain = 2048;
                green.ColorCompensationROI[0].RGain = 4096;
                // With GGain 2048, the greenish pixel's 200 green at pixels[4] becomes 100, and
                // the grey pixel's 90 green at pixels[7] stays 90.
                Assert.Equal(Success, Jai_FactoryWrapper.J_Image_Processing(ref image, green, true));
                Assert.Equal(100, pixels[4]);
                Assert.Equal(90, pixels[7]);

                // Without distortion the image comes out as it went in
                byte[] outPixels = new byte[12];
                GCHandle outPin = GCHandle.Alloc(outPixels, GCHandleType.Pinned);
                // output copies image's size and format but points at its own pinned buffer.
                Jai_FactoryWrapper.ImageInfo output = image;
                output.ImageBuffer = outPin.AddrOfPinnedObject();
                // The optical centre (2, 0.5) is the middle of the 4 x 1 image; ProcessingInit
                // builds the map that Processing uses, and ProcessingFree releases it.
                Jai_FactoryWrapper.UndistortStruct lens = new Jai_FactoryWrapper.UndistortStruct
                {
                    OpticalCenterX = 2, OpticalCenterY = 0.5, FocalLengthX = 100, FocalLengthY = 100,
                    InterpolationType = Jai_FactoryWrapper.EInterpolationType.InterpolationBiLinear
                };
                Assert.Equal(Success, Jai_FactoryWrapper.J_Image_ProcessingInit(ref image, ref lens));
                Assert.Equal(Success, Jai_FactoryWrapper.J_Image_Processing(ref image, ref output, lens, false));
                Assert.Equal(pixels, outPixels);
                Assert.Equal(Success, Jai_FactoryWrapper.J_Image_ProcessingFree(ref image, ref lens));
                // The freed map is gone from the struct too
                Assert.Equal(Jai_FactoryWrapper.EFactoryError.InvalidParameter, Jai_FactoryWrapper.J_Image_Processing(ref image, ref output, lens, false));
                outPin.Free();
            }
            finally
            {
                pin.Free();
            }
        }

        /// <summary>
        /// Copies the pixels of a frame that the library hands out.
        /// </summary>
        internal static byte[] Pixels(Jai_FactoryWrapper.ImageInfo image)
        {
            // ImageSize bytes are copied from ImageBuffer into a managed array that the test can
            // compare.
            byte[] bytes = new byte[image.ImageSize];
            Marshal.Copy(image.ImageBuffer, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
