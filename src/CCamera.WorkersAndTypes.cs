using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;

namespace SyviRel
{
	/// <summary>
	/// Summary description for CCamera.
	/// </summary>
	public partial class CCamera
	{
		#region Inner class that listens for GEV events

		private class GEVEventWork
		{
			public IntPtr GEVEventCondition = IntPtr.Zero;
			public IntPtr CameraHandle = IntPtr.Zero;
			public bool EnableThread = true;
			public CCamera camera;

			public void GEVEventThread()
			{
				Jai_FactoryWrapper.ECondWaitResult WaitResult = Jai_FactoryWrapper.ECondWaitResult.WaitError;
				Jai_FactoryWrapper.DeviceEventData EventData;
				IntPtr hEvent;
				uint size;

				// Create the condition the event is signalled on
				if ( GEVEventCondition == IntPtr.Zero )
					Jai_FactoryWrapper.J_Event_CreateCondition( ref GEVEventCondition );

				// Registration uses the outer camera's handle, not this object's CameraHandle
				// field, so camera must be set before the thread starts.
				Jai_FactoryWrapper.J_Camera_RegisterEvent( camera.CameraHandle, Jai_FactoryWrapper.EDeviceEventType.GEV_EVENT_CMD, GEVEventCondition, out hEvent );

				// EnableThread is polled only between waits, so a stop request takes effect within
				// about one second.
				while ( EnableThread )
				{
					// Wait up to a second so the thread can be stopped
					if ( Jai_FactoryWrapper.J_Event_WaitForCondition( GEVEventCondition, 1000, ref WaitResult ) == Jai_FactoryWrapper.EFactoryError.Success )
					{
						if ( WaitResult == Jai_FactoryWrapper.ECondWaitResult.WaitSignal )
						{
							// The size is reset before each call because it is passed by reference
							// and may be overwritten.
							size = (uint)Marshal.SizeOf( typeof( Jai_FactoryWrapper.DeviceEventData ) );
							if ( Jai_FactoryWrapper.J_Event_GetData( hEvent, out EventData, ref size ) == Jai_FactoryWrapper.EFactoryError.Success
								&& EnableThread && camera != null )
							{
								// Only the reported length is copied, so handlers never see bytes
								// beyond the event payload.
								byte[] Data = new byte[(int)EventData.GEV_EVENT_CMD_EventDataLength];
								unsafe { Marshal.Copy( (IntPtr)EventData.GEV_EVENT_CMD_EventData, Data, 0, (int)EventData.GEV_EVENT_CMD_EventDataLength ); }
								camera.HandleGEVEvent( camera, EventData.GEV_EVENT_CMD_EventID, EventData.GEV_EVENT_CMD_StreamChannelIndex, EventData.GEV_EVENT_CMD_BlockID, EventData.GEV_EVENT_CMD_Timestamp, Data );
							}
						}
					}

					// Signal again if there are still events waiting in the queue
					Jai_FactoryWrapper.EventInfoData EventInfo;
					size = (uint)Marshal.SizeOf( typeof( Jai_FactoryWrapper.EventInfoData ) );
					// This check runs on every pass, even after a timeout, so queued events are
					// drained one per loop without waiting for the next signal.
					if ( Jai_FactoryWrapper.J_Event_GetInfo( hEvent, Jai_FactoryWrapper.EEventInfoID.NUM_ENTRYS_IN_QUEUE, out EventInfo, ref size ) == Jai_FactoryWrapper.EFactoryError.Success
						&& EventInfo.NumEntriesInQueue != 0 )
					{
						Jai_FactoryWrapper.J_Event_SignalCondition( GEVEventCondition );
					}
				}

				// Cleanup runs only after the loop exits, and the condition is closed last because
				// the event was registered against it.
				Jai_FactoryWrapper.J_Camera_UnRegisterEvent( camera.CameraHandle, Jai_FactoryWrapper.EDeviceEventType.GEV_EVENT_CMD );
				Jai_FactoryWrapper.J_Event_Close( hEvent );

				if ( GEVEventCondition != IntPtr.Zero )
					Jai_FactoryWrapper.J_Event_CloseCondition( GEVEventCondition );

				// The owner can wait on this signal to know the event has been unregistered and
				// the handles are closed.
				camera.GEVEventEvent.Set();
			}
		}

		#endregion  // inner class for GEV events

		#region Inner class that receives the images of a data stream

		private class StreamWork
		{
			public IntPtr DataStreamHandle = IntPtr.Zero;
			public IntPtr NewImageCondition = IntPtr.Zero;
			public bool EnableThread = true;
			public bool AcquisitionStarted = false;
			public CCamera camera;
			public uint iFrameCounter = 0;
			public uint AcquisitionCount = 0;

			public void StreamThread()
			{
				Jai_FactoryWrapper.ECondWaitResult WaitResult = Jai_FactoryWrapper.ECondWaitResult.WaitError;
				Jai_FactoryWrapper.DeviceEventData EventData;
				IntPtr hEvent;
				uint size;

				// Create the condition the new buffers are signalled on
				if ( NewImageCondition == IntPtr.Zero )
					Jai_FactoryWrapper.J_Event_CreateCondition( ref NewImageCondition );

				Jai_FactoryWrapper.J_DataStream_RegisterEvent( DataStreamHandle, Jai_FactoryWrapper.EDeviceEventType.NEW_BUFFER, NewImageCondition, out hEvent );

				// An AcquisitionCount of 0 acquires until the stream is stopped
				Jai_FactoryWrapper.J_DataStream_StartAcquisition( DataStreamHandle, camera.AcquisitionStartFlag, AcquisitionCount );
				AcquisitionStarted = true;

				while ( EnableThread )
				{
					// Wait up to a second so the thread can be stopped
					if ( Jai_FactoryWrapper.J_Event_WaitForCondition( NewImageCondition, 1000, ref WaitResult ) != Jai_FactoryWrapper.EFactoryError.Success
						|| WaitResult != Jai_FactoryWrapper.ECondWaitResult.WaitSignal )
						continue;

					size = (uint)Marshal.SizeOf( typeof( Jai_FactoryWrapper.DeviceEventData ) );
					if ( Jai_FactoryWrapper.J_Event_GetData( hEvent, out EventData, ref size ) != Jai_FactoryWrapper.EFactoryError.Success || !EnableThread )
						continue;

					IntPtr hBuffer = EventData.NEW_BUFFER_BufferHandle;
					Jai_FactoryWrapper.ImageInfo ImageInfo = new Jai_FactoryWrapper.ImageInfo();
					ImageInfo.ImageBuffer = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.BASE ).Base;
					ImageInfo.ImageSize = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.SIZE ).Size;
					ImageInfo.PixelFormat = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.PIXELTYPE ).PixelFormat;
					ImageInfo.SizeX = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.WIDTH ).Width;
					ImageInfo.SizeY = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.HEIGHT ).Height;
					ImageInfo.OffsetX = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.XOFFSET ).XOffset;
					ImageInfo.OffsetY = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.YOFFSET ).YOffset;
					ImageInfo.TimeStamp = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.TIMESTAMP ).TimeStamp;
					ImageInfo.MissingPackets = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.NUM_PACKETS_MISSING ).MissingPackets;
					ImageInfo.BlockID = GetBufferInfo( hBuffer, Jai_FactoryWrapper.EBufferInfoCmd.BLOCK_ID ).BlockId;
					// The buffer info has no command for the delivery queue, so the stream is asked
					ImageInfo.AwaitDelivery = (uint)camera.NumFramesAwaitingDelivery;

					camera.HandleImage( ref ImageInfo );

					// Hand the buffer back to the acquisition queue
					Jai_FactoryWrapper.J_DataStream_QueueBuffer( DataStreamHandle, hBuffer );

					iFrameCounter++;
					if ( AcquisitionCount != 0 && iFrameCounter >= AcquisitionCount )
						break;
				}

				Jai_FactoryWrapper.J_DataStream_UnRegisterEvent( DataStreamHandle, Jai_FactoryWrapper.EDeviceEventType.NEW_BUFFER );
				Jai_FactoryWrapper.J_Event_Close( hEvent );

				if ( NewImageCondition != IntPtr.Zero )
					Jai_FactoryWrapper.J_Event_CloseCondition( NewImageCondition );

				// TerminateStreamThread waits on this signal
				camera.StreamEvent.Set();
			}

			private Jai_FactoryWrapper.BufferInfoStruct GetBufferInfo( IntPtr hBuffer, Jai_FactoryWrapper.EBufferInfoCmd Cmd )
			{
				Jai_FactoryWrapper.BufferInfoStruct BufferInfo = new Jai_FactoryWrapper.BufferInfoStruct();
				uint size = (uint)Marshal.SizeOf( typeof( Jai_FactoryWrapper.BufferInfoStruct ) );
				Jai_FactoryWrapper.J_DataStream_GetBufferInfo( DataStreamHandle, hBuffer, Cmd, ref BufferInfo, ref size );
				return BufferInfo;
			}
		}

		#endregion  // inner class for the data stream

		#region Inner class that follows the connection status

		private class ConnectionStatusWork
		{
			public IntPtr ConnectionCondition = IntPtr.Zero;
			public bool EnableThread = true;
			public CCamera camera;

			public void ConnectionStatusThread()
			{
				Jai_FactoryWrapper.ECondWaitResult WaitResult = Jai_FactoryWrapper.ECondWaitResult.WaitError;
				Jai_FactoryWrapper.DeviceEventData EventData;
				IntPtr hEvent;
				uint size;

				// Create the condition the connection event is signalled on
				if ( ConnectionCondition == IntPtr.Zero )
					Jai_FactoryWrapper.J_Event_CreateCondition( ref ConnectionCondition );

				Jai_FactoryWrapper.J_Camera_RegisterEvent( camera.CameraHandle, Jai_FactoryWrapper.EDeviceEventType.CONNECTION, ConnectionCondition, out hEvent );

				while ( EnableThread )
				{
					// Wait up to a second so the thread can be stopped
					if ( Jai_FactoryWrapper.J_Event_WaitForCondition( ConnectionCondition, 1000, ref WaitResult ) == Jai_FactoryWrapper.EFactoryError.Success
						&& WaitResult == Jai_FactoryWrapper.ECondWaitResult.WaitSignal )
					{
						size = (uint)Marshal.SizeOf( typeof( Jai_FactoryWrapper.DeviceEventData ) );
						if ( Jai_FactoryWrapper.J_Event_GetData( hEvent, out EventData, ref size ) == Jai_FactoryWrapper.EFactoryError.Success
							&& EnableThread )
						{
							camera.HandleConnectionStatus( camera, EventData.CONNECTION_Status );
						}
					}
				}

				Jai_FactoryWrapper.J_Camera_UnRegisterEvent( camera.CameraHandle, Jai_FactoryWrapper.EDeviceEventType.CONNECTION );
				Jai_FactoryWrapper.J_Event_Close( hEvent );

				if ( ConnectionCondition != IntPtr.Zero )
					Jai_FactoryWrapper.J_Event_CloseCondition( ConnectionCondition );

				// TerminateConnectionStatusThread waits on this signal
				camera.ConnectionEvent.Set();
			}
		}

		#endregion  // inner class for the connection status

		#region Inner classes that describe a script

		private class ScriptWork
		{
			public IntPtr CameraHandle = IntPtr.Zero;
			public bool EnableThread = true;
			public CCamera camera;
			public bool ScriptDone = false;
			public int Progress = 0;
			public AutoResetEvent KillEvent = new AutoResetEvent(false);
			public object LastCommandLockObject = new object();
			public Command LastCommand;
			public Script script;

			/// <summary>
			/// Each command is run once in order, and ScriptDone is set after one full pass, so the
			/// outer loop never repeats the script.
			/// </summary>
			public void ScriptThread()
			{
				ScriptDone = false;

				// Do while there are commands left in the script and have not been previously
				// killed
				while ( EnableThread && !ScriptDone )
				{
					// Loop through all commands.
					int NumCommand = 0;
					foreach ( Command command in script.CommandList )
					{
						try
						{
							// Feature names are matched without regard to case. An error in a
							// sleep or acquisition command, such as a negative sleep, is caught
							// below and ends the script.
							if ( command.FeatureName.ToUpper().Equals("#SLEEP") )
							{
								// Sleep command.
								Thread.Sleep( int.Parse(command.FeatureValue) );
							}
							else if ( command.FeatureName.ToUpper().Equals("#STARTIMAGEACQUISITION") )
							{
								// Use the camera specific acquisition method
								if ( camera == null || camera.IsOpen == false )
									continue;

								// The value must be exactly two comma-separated items, a bool and
								// a uint, for example "true,10". Any other count skips the
								// command.
								string[] args = command.FeatureValue.Split(new char[]{','});
								if ( args.Length != 2 )
									continue;

								camera.StartImageAcquisition( bool.Parse(args[0]), uint.Parse(args[1]) );
								lock ( LastCommandLockObject )
								{
									LastCommand = command;
								}
							}
							else if ( command.FeatureName.ToUpper().Equals("#STOPIMAGEACQUISITION") )
							{
								// Use the camera specific acquisition method
								if ( camera == null || camera.IsOpen == false )
									continue;

								camera.StopImageAcquisition();
								lock ( LastCommandLockObject )
								{
									LastCommand = command;
								}
							}
							else if ( camera != null && camera.IsOpen )
							{
								// LastCommand is locked because another thread reads it to follow
								// how far the script has run.
								lock ( LastCommandLockObject )
								{
									// Save the last command executed in case
									// the application wants to know when this
									// command was reached
									LastCommand = command;
								}

								// Nodes can specify a string to assign to them
								CNode Node = camera.GetNode( command.FeatureName );
								if ( Node != null )
								{
									try
									{
										// Commands can be specified as a non empty string
										if ( Node.NodeType == Jai_FactoryWrapper.EConfNodeType.ICommand )
											Node.ExecuteCommand();

										// Everything else should be a value, but if there is an error
										// we eat it rather than killing the thread
										else
											Node.Value = command.FeatureValue;
									}
									catch (System.Exception )
									{
									}
								}
							}
						}
						catch (System.Exception )
						{
							break;
						}
						finally
						{
							// Progress counts skipped commands too, so it reaches 100 after the
							// last command. For example, 3 of 4 commands gives 75.
							NumCommand++;
							Progress = (100*NumCommand) / script.CommandList.Count;
						}
					}

					// Ran to completion we are done
					ScriptDone = true;

				}  // while script not done
			}
		}

		#endregion  // inner class for script

		#region Delegates and Enums

		// Event to notify application that asynchronous image recording
		// has finished
		public delegate void AsyncImageRecordingDoneHandler( int Count );

		// Attach a callback to the imaging buffers on a windows form.
		public delegate void ImageViewWindowDelegate( CCamera camera, Jai_FactoryWrapper.EIVWCallbackType Type, ref Jai_FactoryWrapper.IVWCallbackValue CallbackValue );

		public enum AsyncImageRecordingMode
		{
			List,
			CyclicBuffer
		}

		public enum EDeviceClass
		{
			Transmitter,
			Receiver,
			Transceiver,
			Peripheral,
			Invalid = -1
		}

		public enum RunScriptResult
		{
			Success = 0,
			CameraNotOpen,
			CameraReadOnly,
			ScriptAlreadyRunning,
			UnableToLoadScript,
			ValidationError,
			ScriptCreateError
		}

		#endregion // Delegates and Enums


	}
}
