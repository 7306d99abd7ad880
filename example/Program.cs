/*
 * Opens the first camera listed through the filter driver, prints the camera list and a few
 * feature values, and raises GainRaw. It then counts frames from a windowless acquisition capped
 * at ten and saves the last frame to the path given as the only argument. The factory is opened
 * before scanning, the camera is opened before its features are read, and acquisition is stopped
 * before saving.
 */
using System;
using System.Diagnostics;
using System.Threading;
using SyviRel;

namespace SyviRel.Example
{
    /// <summary>
    /// Lists the cameras, acquires a few frames from the first one without a window and saves the
    /// last frame to the file named on the command line.
    /// </summary>
    internal static class Program
    {
        private const uint FramesToAcquire = 10;

        private static int Main(string[] args)
        {
            // Exit codes are 2 for wrong usage, 1 when no camera is found or saving fails, and 0
            // on success.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: SyviRel.Example.exe <image file, e.g. frame.bmp>");
                return 2;
            }

            using (CFactory factory = new CFactory())
            {
                // ThrowFactoryException turns any error code other than Success into a
                // FactoryErrorException, which ends the program.
                Jai_FactoryWrapper.ThrowFactoryException(factory.Open());
                factory.UpdateCameraList(CFactory.EDriverType.FilterDriver);

                Console.WriteLine(factory.NumOfCameras + " camera(s) found:");
                foreach (CCamera c in factory.CameraList)
                {
                    Console.WriteLine("  " + c.ModelName + " by " + c.Manufacturer + ", serial " + c.SerialNumber +
                        ", MAC " + c.MACAddress + ", IP " + c.IPAddress + ", " + c.DriverType);
                }
                if (factory.NumOfCameras == 0)
                    return 1;

                CCamera camera = factory.CameraList[0];
                Jai_FactoryWrapper.ThrowFactoryException(camera.Open());
                Console.WriteLine("Opened " + camera.ModelName + " (" + camera.UserName + ")");
                foreach (string name in new[] { "Width", "Height", "PixelFormat", "GainRaw" })
                {
                    Console.WriteLine("  " + name + " = " + camera.GetNodeValue(name));
                }
                // Writing a node's Value sends it to the camera; a value the camera refuses throws
                // FactoryErrorException.
                camera.GetNode("GainRaw").Value = 100;
                Console.WriteLine("  GainRaw changed to " + camera.GetNodeValue("GainRaw"));

                int frames = 0;
                // The callback runs on another thread while the loop below reads frames, hence
                // Interlocked.
                camera.NewImageDelegate += (ref Jai_FactoryWrapper.ImageInfo info) => Interlocked.Increment(ref frames);
                // AcquisitionCount stops delivery after ten frames; StartImageAcquisition(false,
                // 5) starts without a window, using five buffers.
                camera.AcquisitionCount = FramesToAcquire;
                Jai_FactoryWrapper.ThrowFactoryException(camera.StartImageAcquisition(false, 5));

                Stopwatch sw = Stopwatch.StartNew();
                // Waits until ten frames have arrived or ten seconds have passed, whichever comes
                // first, so frames may stay below ten.
                while (frames < FramesToAcquire && sw.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(10);
                }
                camera.StopImageAcquisition();
                Console.WriteLine("Acquired " + frames + " frames, the last one " + camera.SizeX + " x " + camera.SizeY);

                Jai_FactoryWrapper.EFactoryError error = camera.SaveLastFrame(args[0]);
                Console.WriteLine("Saved the last frame to " + args[0] + ": " + error);

                // Disposing the factory closes it
                camera.Close();
                return error == Jai_FactoryWrapper.EFactoryError.Success ? 0 : 1;
            }
        }
    }
}
