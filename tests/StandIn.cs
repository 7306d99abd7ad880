using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SyviRel;
using Xunit;

// The stand-in keeps one simulated set of cameras per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyviRel.Tests
{
    /// <summary>
    /// Opens the factory of the stand-in in stubs/ and finds its cameras the way a caller does;
    /// closing it closes every camera that a test left open.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public static readonly string DataFolder = Environment.GetEnvironmentVariable("JAI_SDK_DATA");

        public readonly CFactory Factory = new CFactory();

        public StandIn(CFactory.EDriverType preferredDriver = CFactory.EDriverType.FilterDriver)
        {
            Assert.Equal(Jai_FactoryWrapper.EFactoryError.Success, Factory.Open());
            Factory.UpdateCameraList(preferredDriver);
        }

        /// <summary>The stand-in's colour camera, delivering Bayer frames.</summary>
        public CCamera Color => Factory.CameraList.First(c => c.ModelName == ColorModel);

        /// <summary>The stand-in's monochrome camera.</summary>
        public CCamera Mono => Factory.CameraList.First(c => c.ModelName == MonoModel);

        /// <summary>The stand-in's receiving device, which sends no images.</summary>
        public CCamera Receiver => Factory.CameraList.First(c => c.ModelName == ReceiverModel);

        /// <summary>
        /// Opens the camera in control mode and gives its features the stand-in's defaults, which
        /// an earlier test may have changed.
        /// </summary>
        public CCamera Open(CCamera camera)
        {
            Assert.Equal(Success, camera.Open());
            camera.GetNode("OffsetX").Value = 0L;
            camera.GetNode("OffsetY").Value = 0L;
            camera.GetNode("Width").Value = camera.GetNode("Width").Max;
            camera.GetNode("Height").Value = camera.GetNode("Height").Max;
            camera.GetNode("AcquisitionFrameRate").Value = 100.0;
            return camera;
        }

        public void Dispose()
        {
            Factory.Dispose();
        }

        // The stand-in's default cameras (stubs/camera.c)
        public const string ColorModel = "SIM-C640";
        public const string MonoModel = "SIM-M640";
        public const string ReceiverModel = "SIM-R320";
        public const Jai_FactoryWrapper.EFactoryError Success = Jai_FactoryWrapper.EFactoryError.Success;

        /// <summary>
        /// Waits until the condition holds, at most ten seconds; returns whether it came true.
        /// </summary>
        public static bool WaitFor(Func<bool> condition)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > 10000)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
