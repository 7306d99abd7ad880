/*
 * Exercises the camera wrapper's rules through the StandIn helper: each test that touches a camera
 * builds a StandIn inside a using block, so its factory and every camera left open are closed on
 * exit. StandIn.Open resets offsets, size and frame rate before a test relies on them.
 * Asynchronous results such as frame counts, script progress or last-frame availability are polled
 * with WaitFor, which gives up after ten seconds. Files written to DataFolder (window placement,
 * gains, broken scripts) persist between tests, so tests that change them put them back or delete
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using SyviRel;
using Xunit;
using static SyviRel.Tests.StandIn;
using EFactoryError = SyviRel.Jai_FactoryWrapper.EFactoryError;

namespace SyviRel.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Two StandIn instances give two factories. The control one opens the colour camera in
        /// control mode, and the reader, built with the socket driver, opens the same camera again
        /// with ReadOnly access. Streaming still works there, while writes, commands and scripts
        /// are refused.
        /// </summary>
        [Fact]
        public void ReadOnlyOpenStreamsButChangesNothing()
        {
            using (StandIn control = new StandIn(), reader = new StandIn(CFactory.EDriverType.SocketDriver))
            {
                control.Open(control.Color);
                CCamera camera = reader.Color;
                Assert.Equal(Success, camera.Open(Jai_FactoryWrapper.EDeviceAccessFlags.ReadOnly, 0));
                Assert.True(camera.IsReadOnly);
                Assert.False(camera.GetNode("GainRaw").IsWritable);
                // Executing a command node on a read-only connection throws, and the exception
                // text is the access error.
                Assert.Equal("Access Denied", Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(
                    () => camera.GetNode("TestEventGenerate").ExecuteCommand()).Message);
                Assert.Equal(CCamera.RunScriptResult.CameraReadOnly, camera.RunScript(new Script()));

                // Passing false opens no live window; the window test passes true and then gets a
                // window handle.
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                Assert.True(WaitFor(() => camera.FrameCounter >= 2));
                Assert.Equal(Success, camera.StopAcquisition());
                camera.StopImageAcquisition();
            }
        }

        /// <summary>
        /// Acquisition is started with a multicast address on a transmitting camera. A device whose
        /// class is Receiver refuses to start with or without that address and never reports
        /// acquisition as running.
        /// </summary>
        [Fact]
        public void MulticastStartStreamsFromTransmittersAndRefusesReceivers()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                // The third argument is the multicast address; the call still streams frames to
                // this client, as the frame counter shows.
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4, 0xEF000001u));
                Assert.True(WaitFor(() => camera.FrameCounter >= 2));
                camera.StopImageAcquisition();

                CCamera receiver = s.Receiver;
                Assert.Equal(Success, receiver.Open());
                Assert.Equal(CCamera.EDeviceClass.Receiver, receiver.DeviceClass);
                Assert.Equal(EFactoryError.Error, receiver.StartImageAcquisition(false, 4, 0xEF000001u));
                Assert.Equal(EFactoryError.Error, receiver.StartImageAcquisition(false, 4));
                Assert.False(receiver.IsAcquisitionRunning);
            }
        }

        /// <summary>
        /// Unknown features come back as null instead of throwing. Rejected writes throw
        /// FactoryErrorException and leave the node unchanged, while writes to read-only nodes and
        /// unknown enumeration names are silently ignored.
        /// </summary>
        [Fact]
        public void FeatureErrorsRaiseFactoryErrorExceptions()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                Assert.Null(camera.GetNode("NoSuchFeature"));
                Assert.Null(camera.GetNodeValue("NoSuchFeature"));

                Assert.Equal("GenICam Error: Node='Width', Description='Value = 700 must be smaller than or equal Max = 640.'",
                    Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(() => camera.GetNode("Width").Value = 700L).Message);
                // 322 lies inside the 0 to 640 range yet is still refused, so range is not the
                // only check on Width.
                Assert.Contains("Node='Width'", Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(() => camera.GetNode("Width").Value = 322L).Message);
                Assert.Contains("Node='AcquisitionFrameRate'", Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(() => camera.GetNode("AcquisitionFrameRate").Value = 0.5).Message);
                // After three refused writes, Width still holds the 640 that StandIn.Open set.
                Assert.Equal(640L, camera.GetNodeValue("Width"));

                // A read-only node is not written, and its value stays
                CNode payload = camera.GetNode("PayloadSize");
                Assert.False(payload.IsWritable);
                payload.Value = 5L;
                // The expected 640 × 480 = 307200 is one byte per pixel for the Mono8 format at
                // full size. It also shows that the write of 5 did not land.
                Assert.Equal(640L * 480, Convert.ToInt64(camera.GetNodeValue("PayloadSize")));

                // Unknown enumeration text writes nothing
                camera.GetNode("PixelFormat").Value = "NoSuchFormat";
                Assert.Equal("Mono8", ((CNode.IEnumValue)camera.GetNodeValue("PixelFormat")).Name);
            }
        }

        /// <summary>
        /// ValidateScript returns true when there are only warnings and false when any command has
        /// an error. Each problem is reported with its zero-based index in CommandList, and
        /// GetScriptErrorString holds the text of the latest validation only.
        /// </summary>
        [Fact]
        public void ValidateScriptReportsErrorsAndWarningsAndRewritesBooleans()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                Script warnings = new Script();
                warnings.CommandList.Add(new Command("GainRaw", "500"));
                warnings.CommandList.Add(new Command("AcquisitionFrameRate", "1000.5"));
                warnings.CommandList.Add(new Command("ReverseX", "false"));
                warnings.CommandList.Add(new Command("PixelFormat", "Mono 16"));
                warnings.CommandList.Add(new Command("#StopImageAcquisition", ""));
                // The script passes although GainRaw 500 exceeds its 0 to 100 range and the frame
                // rate is out of range too. Out-of-range values only warn.
                Assert.True(camera.ValidateScript(warnings));
                Assert.Contains("Warning: Feature 'GainRaw' with value '500' at index=0 is outside the legal range of the feature [0-100]!", camera.GetScriptErrorString());
                Assert.Contains("Warning: Feature 'AcquisitionFrameRate'", camera.GetScriptErrorString());
                // Validation rewrites the boolean text "false" in place to "0" in the command list
                // itself.
                Assert.Equal("0", warnings.CommandList[2].FeatureValue);

                Script errors = new Script();
                errors.CommandList.Add(new Command("#Sleep", "soon"));
                errors.CommandList.Add(new Command("#StartImageAcquisition", "yes,4"));
                errors.CommandList.Add(new Command("NoSuchFeature", "1"));
                errors.CommandList.Add(new Command("GainRaw", "ten"));
                errors.CommandList.Add(new Command("PixelFormat", "Mono9"));
                errors.CommandList.Add(new Command("ReverseX", "2"));
                // One command per error kind: a non-numeric #Sleep, a malformed
                // #StartImageAcquisition argument, an unknown feature, a non-integer, an unknown
                // enumeration name and a boolean outside the accepted forms.
                Assert.False(camera.ValidateScript(errors));
                string text = camera.GetScriptErrorString();
                Assert.Contains("#Sleep value 'soon' at index=0", text);
                Assert.Contains("#StartImageAquisition value 'yes,4' at index=1", text);
                Assert.Contains("Feature 'NoSuchFeature' at index=2 is not found in this camera", text);
                Assert.Contains("'GainRaw' with value 'ten' at index=3 is not recognized as an integer value", text);
                Assert.Contains("'PixelFormat' with value 'Mono9' at index=4 is not recognized as a legal enumeration value", text);
                Assert.Contains("'ReverseX' with value '2' at index=5 is not recognized as a boolean value", text);

                Script valid = new Script();
                valid.CommandList.Add(new Command("GainRaw", "5"));
                Assert.True(camera.ValidateScript(valid));
                // A clean validation clears the text left by the previous one.
                Assert.Equal("", camera.GetScriptErrorString());
            }
        }

        /// <summary>
        /// RunScript reports CameraNotOpen before Open, then UnableToLoadScript, ValidationError,
        /// Success and ScriptAlreadyRunning. GetScriptProgress is -1 whenever no script is running.
        /// </summary>
        [Fact]
        public void RunScriptAnswersEachResult()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Mono;
                Script script = new Script();
                script.CommandList.Add(new Command("GainRaw", "7"));
                script.CommandList.Add(new Command("#Sleep", "1000"));
                // Both overloads, the Script object and the file path, check that the camera is
                // open before loading anything.
                Assert.Equal(CCamera.RunScriptResult.CameraNotOpen, camera.RunScript(script));
                Assert.Equal(CCamera.RunScriptResult.CameraNotOpen, camera.RunScript("none.xml"));

                s.Open(camera);
                string broken = Path.Combine(DataFolder, "broken.xml");
                // The XML is left unclosed, so loading fails and the error text names the syntax
                // problem.
                File.WriteAllText(broken, "<Script><CommandList>");
                Assert.Equal(CCamera.RunScriptResult.UnableToLoadScript, camera.RunScript(broken));
                Assert.Contains("wrong XML syntax", camera.GetScriptErrorString());
                Assert.Null(Script.LoadScript(Path.Combine(DataFolder, "missing.xml")));

                Script invalid = new Script();
                invalid.CommandList.Add(new Command("NoSuchFeature", "1"));
                Assert.Equal(CCamera.RunScriptResult.ValidationError, camera.RunScript(invalid));

                Assert.Equal(-1, camera.GetScriptProgress());
                Assert.Equal(CCamera.RunScriptResult.Success, camera.RunScript(script));
                // With two commands, progress reads 50 once GainRaw is done and the #Sleep is
                // under way, since 1 of 2 is 50 percent. The sleep keeps the script running long
                // enough for the next checks.
                Assert.True(WaitFor(() => camera.GetScriptProgress() == 50));
                Assert.Equal("GainRaw", camera.GetScriptLastCommand().FeatureName);
                Assert.Equal(7L, camera.GetNodeValue("GainRaw"));
                // A second start while the first script sleeps is refused and leaves an error text
                // behind.
                Assert.Equal(CCamera.RunScriptResult.ScriptAlreadyRunning, camera.RunScript(script));
                Assert.Contains("already running", camera.GetScriptErrorString());
                // Waiting until progress returns to -1 lets the script finish before the camera is
                // closed at dispose.
                Assert.True(WaitFor(() => camera.GetScriptProgress() == -1));
            }
        }

        /// <summary>
        /// Before any frame has arrived, every SaveLast variant answers NoData. SaveNextFrame
        /// answers Error while not acquiring, and Timeout when acquisition is running but no
        /// further frame comes. No file is written in any of these cases.
        /// </summary>
        [Fact]
        public void SavesAnswerNoDataErrorAndTimeout()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                string file = Path.Combine(DataFolder, "nothing.bmp");
                Assert.Equal(EFactoryError.NoData, camera.SaveLastFrame(file));
                Assert.Equal(EFactoryError.NoData, camera.SaveLastRawFrame(file));
                Assert.Equal(EFactoryError.NoData, camera.SaveLastFrame(file, Jai_FactoryWrapper.ESaveFileFormat.Bmp, 0));
                Assert.Equal(EFactoryError.NoData, camera.SaveLastRawFrame(file, Jai_FactoryWrapper.ESaveFileFormat.Bmp, 0));
                Assert.Equal(EFactoryError.NoData, camera.SaveLastFrameRaw(file));
                Assert.Equal(EFactoryError.NoData, camera.SaveLastRawFrameRaw(file));
                Assert.Equal(EFactoryError.Error, camera.SaveNextFrame(file));
                Assert.Equal(EFactoryError.Error, camera.SaveNextFrame(file, Jai_FactoryWrapper.ESaveFileFormat.Bmp, 0));
                Assert.False(File.Exists(file));

                // The stream stops after one frame while acquisition counts as running
                camera.AcquisitionCount = 1;
                Assert.Equal(Success, camera.StartImageAcquisition(false, 2));
                Assert.True(WaitFor(() => camera.IsLastFrameAvailable));
                Assert.Equal(EFactoryError.Timeout, camera.SaveNextFrame(file));
                camera.StopImageAcquisition();
                Assert.False(File.Exists(file));
            }
        }

        /// <summary>
        /// The zoom factor is checked before anything else, so 0 and 101 are refused even without a
        /// window. Valid calls answer NoData because no stretched live window exists.
        /// </summary>
        [Fact]
        public void ZoomAndNavigationNeedAStretchedWindowAndAZoomFrom1To100()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                Assert.Equal(EFactoryError.InvalidParameter, camera.ZoomIn(0));
                Assert.Equal(EFactoryError.InvalidParameter, camera.ZoomOut(101));
                Assert.Equal(EFactoryError.InvalidParameter, camera.ZoomDirect(0));
                Assert.Equal(EFactoryError.NoData, camera.ZoomIn());
                Assert.Equal(EFactoryError.NoData, camera.ZoomReset());
                Assert.Equal(EFactoryError.NoData, camera.NavigateLeft());
                Assert.Equal(EFactoryError.NoData, camera.NavigateLeftUp());
            }
        }

        /// <summary>
        /// Setting LiveVideoWindowRectangle writes FrameWindow_&lt;MAC&gt;.xml into DataFolder. A
        /// fresh StandIn reads it back on Open, and with RestoreLiveVideoWindow set, the live
        /// window opens at that rectangle.
        /// </summary>
        [Fact]
        public void WindowPlacementIsKeptPerCamera()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Color;
                camera.LiveVideoWindowRectangle = new Rectangle(30, 40, 320, 240);
                Assert.True(File.Exists(Path.Combine(DataFolder, "FrameWindow_" + camera.MACAddress + ".xml")));
            }
            // A new StandIn builds a new factory, so the rectangle must come from the file, not
            // from the earlier camera object.
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Color);
                Assert.Equal(new Rectangle(30, 40, 320, 240), camera.LiveVideoWindowRectangle);
                camera.RestoreLiveVideoWindow = true;
                Assert.Equal(Success, camera.StartImageAcquisition(true, 4));
                Jai_FactoryWrapper.RECT frame = new Jai_FactoryWrapper.RECT();
                Assert.Equal(Success, Jai_FactoryWrapper.J_Image_GetFrameWindowRect(camera.WindowHandle, ref frame));
                Assert.Equal(new Rectangle(30, 40, 320, 240), (Rectangle)frame);
                camera.StopImageAcquisition();
                // The zero rectangle is written back so later tests that open this camera do not
                // inherit the placement.
                camera.LiveVideoWindowRectangle = new Rectangle(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// The LUT inverts each value (v becomes 255 − v), and rotation and flip are applied to the
        /// shown frame. The raw frame stays as captured, so the two copies can be compared pixel by
        /// pixel.
        /// </summary>
        [Fact]
        public void LutRotationAndVerticalFlipChangeTheShownFrameOnly()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                uint[] inverse = Enumerable.Range(0, 256).Select(i => (uint)(255 - i)).ToArray();
                // The table is pinned because the LUT holds only its address. Freeing it in
                // finally keeps the pin from outliving the acquisition that reads it.
                GCHandle table = GCHandle.Alloc(inverse, GCHandleType.Pinned);
                try
                {
                    camera.LUT = new Jai_FactoryWrapper.LUTInfo { LUTEntries = 256, PixelDepth = 8, Colors = 1, LutR = table.AddrOfPinnedObject() };
                    camera.EnableLUT = true;
                    camera.RotateImage = true;
                    camera.ImageRotateType = Jai_FactoryWrapper.ERotateType.Rotate180Deg;
                    camera.FlipImageVertically = true;
                    // One frame is enough, and it stays as both the last and the last raw frame
                    // after the stop.
                    camera.AcquisitionCount = 1;
                    Assert.Equal(Success, camera.StartImageAcquisition(false, 2));
                    Assert.True(WaitFor(() => camera.IsLastFrameAvailable));
                    camera.StopImageAcquisition();
                }
                finally
                {
                    table.Free();
                }

                // Rotating by 180 degrees and flipping vertically mirrors each row
                byte[] shown = JobTests.Pixels(camera.LastFrameCopy), raw = JobTests.Pixels(camera.LastRawFrameCopy);
                // Rotating by 180 degrees sends (x, y) to (639 − x, 479 − y), and the vertical
                // flip brings the row back to y, so only x is mirrored. Row 3 is read at offset 3
                // × 640, one byte per pixel. The loop samples i = 0, 97, …, 582, and raw 10 at i
                // would show as 245 at 639 − i.
                for (int i = 0; i < 640; i += 97)
                {
                    Assert.Equal(255 - raw[3 * 640 + i], shown[3 * 640 + 639 - i]);
                }
            }
        }

        /// <summary>
        /// Only the Bayer colour camera writes its gains to RGB_&lt;MAC&gt;.xml. A file that cannot
        /// be parsed is ignored on Open, and the gains set beforehand stay.
        /// </summary>
        [Fact]
        public void GainsAreKeptPerMacAddressForBayerCamerasOnly()
        {
            using (StandIn s = new StandIn())
            {
                CCamera color = s.Open(s.Color), mono = s.Open(s.Mono);
                string colorFile = Path.Combine(DataFolder, "RGB_" + color.MACAddress + ".xml");
                string monoFile = Path.Combine(DataFolder, "RGB_" + mono.MACAddress + ".xml");
                mono.SetGain(1, 2, 3);
                Assert.False(File.Exists(monoFile));
                color.SetGain(8192, 4096, 2048);
                Assert.True(File.Exists(colorFile));
                color.Close();
                // Gains are set while closed so the expected values after Open are known; the
                // corrupt file must not replace them.
                color.SetGain(4096, 4096, 4096);
                File.WriteAllText(colorFile, "not xml");

                // A file that can't be read leaves the gains as they are, and Open still succeeds
                s.Open(color);
                uint r = 0, g = 0, b = 0;
                color.GetGain(ref r, ref g, ref b);
                Assert.Equal(new[] { 4096u, 4096u, 4096u }, new[] { r, g, b });
                // The file is deleted so a later run does not meet the corrupt text.
                File.Delete(colorFile);
            }
        }

        /// <summary>
        /// A cyclic buffer of three keeps overwriting its oldest entry. Stopping it by hand raises
        /// no done event, and it then holds the three newest frames with consecutive block IDs.
        /// </summary>
        [Fact]
        public void CyclicRecordingKeepsTheNewestFramesUntilStopped()
        {
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                bool done = false;
                camera.AsyncImageRecordingDoneEvent += count => done = true;
                camera.StartAsyncImageRecording(3, CCamera.AsyncImageRecordingMode.CyclicBuffer, 0);
                Assert.Equal(Success, camera.StartImageAcquisition(false, 4));
                Assert.True(WaitFor(() => camera.FrameCounter >= 6));
                Assert.True(camera.IsAsyncImageRecordingRunning);
                camera.StopAsyncImageRecording();
                ulong last = camera.FrameCounter;
                camera.StopImageAcquisition();

                Assert.False(done);
                Assert.Equal(3, camera.TotalAsyncImagesRecordedCount);
                // Consecutive block IDs show that the three kept frames are the newest run without
                // gaps.
                uint[] blocks = Enumerable.Range(0, 3).Select(i => camera.GetAsyncRecordedImage(i).BlockID).ToArray();
                Assert.Equal(new[] { blocks[0], blocks[0] + 1, blocks[0] + 2 }, blocks);
                // The counter had reached at least 6 before the stop, so the newest recorded frame
                // has a block ID of 6 or more.
                Assert.True(blocks[2] >= 6);
                // The frame in hand at the stop may be recorded before it is counted
                Assert.True(blocks[2] <= last + 1);

                // A new recording frees the old one
                camera.StartAsyncImageRecording(2, CCamera.AsyncImageRecordingMode.List, 0);
                // Starting a List-mode recording discards the cyclic frames at once; index 0 is
                // then out of range.
                Assert.Equal(0, camera.TotalAsyncImagesRecordedCount);
                Assert.Throws<ArgumentOutOfRangeException>(() => camera.GetAsyncRecordedImage(0));
                camera.StopAsyncImageRecording();
            }
        }

        /// <summary>
        /// Update returns the average so far. After Reset, the next reading starts the average
        /// again.
        /// </summary>
        [Fact]
        public void AverageCounterStartsAtItsFirstReading()
        {
            AverageCounter counter = new AverageCounter(4);
            Assert.Equal(50.0, counter.Update(50));
            // A plain mean of 50 and 10 would be 30. The expected 40 equals (3 × 50 + 10) / 4,
            // that is, four samples with the first reading in the three not yet filled.
            Assert.Equal(40.0, counter.Update(10));
            counter.Reset();
            Assert.Equal(8.0, counter.Update(8));
        }

        /// <summary>
        /// Memory size is whole bytes per pixel: packed 10-bit rounds up to 2, and packed RGB16
        /// takes 3 × 2 = 6. Bayer formats count as monochrome, since each pixel holds one value.
        /// </summary>
        [Fact]
        public void PixelFormatFactsComeFromTheFormatCode()
        {
            Assert.Equal(1u, Jai_FactoryWrapper.GetPixelTypeMemorySize(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYRG8));
            Assert.Equal(2u, Jai_FactoryWrapper.GetPixelTypeMemorySize(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO10_PACKED));
            Assert.Equal(2u, Jai_FactoryWrapper.GetPixelTypeMemorySize(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO16));
            Assert.Equal(6u, Jai_FactoryWrapper.GetPixelTypeMemorySize(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_RGB16_PACKED));
            Assert.Equal(Jai_FactoryWrapper.EPixelTypeColorInfo.Monochrome, Jai_FactoryWrapper.GetPixelTypeColorInfo(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_BAYGR8));
            Assert.Equal(Jai_FactoryWrapper.EPixelTypeColorInfo.Monochrome, Jai_FactoryWrapper.GetPixelTypeColorInfo(Jai_FactoryWrapper.EPixelFormatType.GVSP_PIX_MONO12));
        }

        /// <summary>
        /// GetFactoryErrorString and ThrowFactoryException give the same text for these eight
        /// codes. For the generic Error code they differ, "Generic Error" against "Error".
        /// </summary>
        [Fact]
        public void ErrorTextsNameEachError()
        {
            Dictionary<EFactoryError, string> texts = new Dictionary<EFactoryError, string>
            {
                { EFactoryError.InvalidBufferSize, "Invalid Buffer Size" }, { EFactoryError.InvalidHandle, "Invalid Handle" },
                { EFactoryError.InvalidID, "Invalid ID" }, { EFactoryError.NoData, "No Data" },
                { EFactoryError.InvalidParameter, "Invalid Parameter" }, { EFactoryError.InvalidFilename, "Invalid File Name" },
                { EFactoryError.InvalidAddress, "Invalid Address" }, { EFactoryError.FileIO, "File I/O Error" },
            };
            foreach (KeyValuePair<EFactoryError, string> text in texts)
            {
                Assert.Equal(text.Value, Jai_FactoryWrapper.GetFactoryErrorString(text.Key));
                Assert.Equal(text.Value, Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(() => Jai_FactoryWrapper.ThrowFactoryException(text.Key)).Message);
            }
            Assert.Equal("Success", Jai_FactoryWrapper.GetFactoryErrorString(EFactoryError.Success));
            Assert.Equal("Generic Error", Jai_FactoryWrapper.GetFactoryErrorString(EFactoryError.Error));
            Assert.Equal("Error", Assert.Throws<Jai_FactoryWrapper.FactoryErrorException>(() => Jai_FactoryWrapper.ThrowFactoryException(EFactoryError.Error)).Message);
            // Only the ending of the validation text is fixed here.
            Assert.EndsWith("error!", Jai_FactoryWrapper.GetFactoryErrorString(EFactoryError.ValidationError));

            // A GenICam error is described by the node and text of the last failing call
            using (StandIn s = new StandIn())
            {
                CCamera camera = s.Open(s.Mono);
                IntPtr node;
                Assert.Equal(Success, Jai_FactoryWrapper.J_Camera_GetNodeByName(camera.CameraHandle, "GainRaw", out node));
                // Going through the raw node calls, 101 exceeds GainRaw's maximum of 100. The next
                // GenICamError text is built from that failing call's node name and description.
                Assert.Equal(EFactoryError.GenICamError, Jai_FactoryWrapper.J_Node_SetValueInt64(node, false, 101));
                Assert.Equal("GenICam Error: Node='GainRaw', Description='Value = 101 must be smaller than or equal Max = 100.'",
                    Jai_FactoryWrapper.GetFactoryErrorString(EFactoryError.GenICamError));
            }
        }
    }
}
