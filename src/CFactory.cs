using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SyviRel
{
	public class CFactory : IDisposable
	{
		#region Internal and debug members

		public IntPtr FactoryHandle;

		private bool disposed = false;

		#endregion

		#region Helper class to sort camera lists by MAC address

		private class MACComparer : IComparer<CCamera>
		{
			public int Compare( CCamera x, CCamera y )
			{
				// A null camera sorts before any non-null one.
				if ( x == null )
				{
					if ( y == null )
						return 0;
					else
						return -1;
				}
				if ( y == null )
					return 1;

				// Only equality is detected, and unequal MAC addresses always give -1, so this
				// does not define a consistent order for sorting.
				bool bRet = x.MACAddress.Equals( y.MACAddress );
				if ( bRet == true )
					return 0;

				return -1;
			}
		}

		#endregion  // Helper class to sort camera lists by MAC address

		#region Constructor and destructor
		// Constructor and destructor
		public CFactory()
		{
		}

		~CFactory()
		{
			// Dispose(false) never calls Close, so the finalizer releases the factory handle
			// directly.
			Dispose(false);

			if ( FactoryHandle != IntPtr.Zero )
				Jai_FactoryWrapper.J_Factory_Close( FactoryHandle );
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Managed cleanup, which closes the cameras and the factory, runs only from an
			// explicit Dispose and only the first time.
			if ( disposed == false && disposing == true )
			{
				// Dispose managed resources
				Close();
			}

			disposed = true;
		}

		#endregion // Constructor and destructor

		#region Properties and enums

		public enum EDriverType
		{
			FilterDriver,	// Highest performance
			SocketDriver,	// Lower performance, but works when filter not installed
			Undefined		// No preference
		}		

		private EDriverType _PreferredDriverType = EDriverType.Undefined;
		public EDriverType PreferredDriverType
		{
			get
			{
				return _PreferredDriverType;
			}
			set
			{
				_PreferredDriverType = value;
			}
		}

		private bool _EnableAutoForceIp = true;
		public bool EnableAutoForceIP
		{
			get
			{
				return _EnableAutoForceIp;
			}
			set
			{
				_EnableAutoForceIp = value;
			}
		}

		public string Version
		{
			get
			{
				StringBuilder sb = new StringBuilder(100);

				// Max needed size of strings is 14, but we allow 100 for future-proofing
				int size = sb.Capacity;
				// size is passed in as the buffer capacity of 100, and any failure is raised as an
				// exception instead of returning an empty string.
				Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.J_Factory_GetInfo( Jai_FactoryWrapper.EFactoryInfoType.Version, sb, ref size );
				Jai_FactoryWrapper.ThrowFactoryException( error );
				return sb.ToString();
			}
		}

		public string BuildDate
		{
			get
			{
				StringBuilder sb = new StringBuilder(100);

				// Max needed size of strings is 14, but we allow 100 for future-proofing
				int size = sb.Capacity;
				Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.J_Factory_GetInfo( Jai_FactoryWrapper.EFactoryInfoType.BuildDate, sb, ref size );
				Jai_FactoryWrapper.ThrowFactoryException( error );
				return sb.ToString();
			}
		}

		public string BuildTime
		{
			get
			{
				StringBuilder sb = new StringBuilder(100);

				// Max needed size of strings is 14, but we allow 100 for future-proofing
				int size = sb.Capacity;
				Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.J_Factory_GetInfo( Jai_FactoryWrapper.EFactoryInfoType.BuildTime, sb, ref size );
				Jai_FactoryWrapper.ThrowFactoryException( error );
				return sb.ToString();
			}
		}

		public string Manufacturer
		{
			get
			{
				StringBuilder sb = new StringBuilder(100);

				// Max needed size of strings is 14, but we allow 100 for future-proofing
				int size = sb.Capacity;
				Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.J_Factory_GetInfo( Jai_FactoryWrapper.EFactoryInfoType.Manufacturer, sb, ref size );
				Jai_FactoryWrapper.ThrowFactoryException( error );
				return sb.ToString();
			}
		}

		// Camera cache
		public List<CCamera> CameraList = new  List<CCamera>();
		public uint NumOfCameras
		{
			get
			{
				uint NumCameras = 0;
				// CameraList is always initialised, so this returns the cached count from the last
				// UpdateCameraList and not the live driver count.
				if ( CameraList != null )
					return (uint)CameraList.Count;

				Jai_FactoryWrapper.EFactoryError error =  Jai_FactoryWrapper.J_Factory_GetNumOfCameras(FactoryHandle, ref NumCameras );
				Jai_FactoryWrapper.ThrowFactoryException( error );
				return NumCameras;
			}
		}

		#endregion // Properties

		#region Methods

		public Jai_FactoryWrapper.EFactoryError Open()
		{
			// An empty registry file name is passed when none is given.
			return Open("");
		}

		// Open the factory library
		public Jai_FactoryWrapper.EFactoryError Open( string RegistryFile )
		{
			return Jai_FactoryWrapper.J_Factory_Open( RegistryFile, out FactoryHandle );
		}

		// This routine has to be called to close the Factory Library and the LIBRARYFILE
		// if FactoryOpenEx has been used.
		public Jai_FactoryWrapper.EFactoryError Close()
		{
			// Call close on all cameras
			if ( CameraList != null && CameraList.Count > 0 )
			{
				foreach ( CCamera camera in CameraList )
				{
					// Only open cameras are closed before the factory handle is released, because
					// the cameras depend on that handle.
					if ( camera.IsOpen == true )
					{						
						// Close automatically cleans up all of the event handlers
						camera.Close();
					}
				}
			}


			Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.J_Factory_Close( FactoryHandle );
			// The handle is cleared so the finalizer will not close it a second time.
			FactoryHandle = IntPtr.Zero;

			return error;
		}

		public bool UpdateCameraList( EDriverType preferredDriverType )
		{
			PreferredDriverType = preferredDriverType;

			bool Changed = false;
			
			// Enable IP forcing if motion search is desired (will cause intermittent 2 second camera disconnection while it searches for cameras)
			Jai_FactoryWrapper.EFactoryError error;
			// The force-IP setting must be applied before the list update so that the search uses
			// it. Its error result is overwritten and never checked.
			if ( _EnableAutoForceIp == true )
				error = Jai_FactoryWrapper.J_Factory_EnableForceIp( FactoryHandle, 1 );
			else
				error = Jai_FactoryWrapper.J_Factory_EnableForceIp( FactoryHandle, 0 );

			// Every cached camera is closed and dropped, so references held by callers become
			// stale after this call.
			error = Jai_FactoryWrapper.J_Factory_UpdateCameraList( FactoryHandle, ref Changed );	
			if ( CameraList != null )
			{
				foreach ( CCamera camera in CameraList )
				{
					camera.Close();
				}
				CameraList.Clear();
			}

			uint nSize = 0;
			error = Jai_FactoryWrapper.J_Factory_GetNumOfCameras( FactoryHandle, ref nSize );

			// Get a list of the MAC addresses of all the cameras and turn that into a list of CCamera objects
			// Note test on Sony cameras shows they might fix the IFNAME buffer index because we get better
			// results with a 512 byte allocation than the documented 128.
			StringBuilder sb = new StringBuilder(512);
			uint nSizeSb = (uint)sb.Capacity;
			for ( int i = 0; i < nSize; i++ )
			{
				// The capacity is reset on every pass because the call writes the used length back
				// into nSizeSb.
				nSizeSb = (uint)sb.Capacity;

				if ( Jai_FactoryWrapper.J_Factory_GetCameraIDByIndex( FactoryHandle, i, sb, ref nSizeSb ) == Jai_FactoryWrapper.EFactoryError.Success )
				{
					CCamera camera = new CCamera( this.FactoryHandle, sb.ToString() );

					// With a driver preference, one entry is kept per MAC address, so a camera
					// seen through two drivers appears once.
					if ( PreferredDriverType != EDriverType.Undefined )
					{
						// See if the camera is already in the list
						bool bFound = false;
						int nFoundIndex = 0;
						for ( nFoundIndex = 0; nFoundIndex < CameraList.Count; nFoundIndex++ )
						{
							if ( CameraList[nFoundIndex].MACAddress.Equals( camera.MACAddress ) )
							{
								bFound = true;
								break;
							}
						}

						// If camera not in the list or the new camera is the preferred driver type then
						// add it to the list or update it.
						if ( bFound == false )
						{					
							CameraList.Add( camera );
						}
						else
						{
							// Already found, see if we should overwrite it with a new
							// camera based upon preference.  If the existing camera is the
							// one we want, keep it.
							if ( CameraList[nFoundIndex].DriverType != PreferredDriverType
								&& camera.DriverType == PreferredDriverType )
							{
								// Overwrite it
								CameraList[nFoundIndex] = camera;
							}
						}
					}

					else
					{
						// With no preference, every driver's view of a camera is added, so the
						// same MAC address can appear more than once.
						CameraList.Add( camera );
					}
				}
			}

			return Changed;
		}

		// Send an action command that requests can processs the packet back
		// with multiple Acks.
		public Jai_FactoryWrapper.EFactoryError SendActionCommand( uint DeviceKey, uint GroupKey, uint GroupMask, ref Jai_FactoryWrapper.ActionCommandAck[] AckBufferArray, uint NumOfAcksExpected )
		{
			// On input this gives the buffer capacity in acks, and on output it holds the number
			// actually received.
			uint NumOfAcksReceived = NumOfAcksExpected;
			// For example, 4 expected acks need 4 times the struct size in bytes.
			int nAckBufferSize = (int)NumOfAcksExpected * Marshal.SizeOf( typeof( Jai_FactoryWrapper.ActionCommandAck ) );

			// Create two buffers.  One byte array is used by the interop runtime after function exit, so it can't be returned in a struct.
			byte[] ackBuffer = new byte[nAckBufferSize];
			// The buffer is pinned so the native call can write into it at a fixed address. It is
			// freed whatever the result.
			GCHandle hBuffer = GCHandle.Alloc( ackBuffer, GCHandleType.Pinned );

			Jai_FactoryWrapper.EFactoryError error = Jai_FactoryWrapper.J_Factory_SendActionCommand( FactoryHandle, DeviceKey, GroupKey, GroupMask, hBuffer.AddrOfPinnedObject(), ref NumOfAcksReceived );
			if ( error == Jai_FactoryWrapper.EFactoryError.Success )
			{
				// The array is replaced only on success, and it is sized to the acks received,
				// which may be fewer than expected.
				AckBufferArray = new Jai_FactoryWrapper.ActionCommandAck[NumOfAcksReceived];

				// Copy the structs to an array we can send back to the caller 
				// Unmarshal each struct in the buffer
				for ( int i = 0; i < NumOfAcksReceived; i++ )
				{
					// Each ack is read at its byte offset, i times the struct size, from the start
					// of the pinned buffer.
					var ptr = new IntPtr( hBuffer.AddrOfPinnedObject().ToInt64() + (long)Marshal.SizeOf(typeof(Jai_FactoryWrapper.ActionCommandAck)) * i );
					AckBufferArray[i] = (Jai_FactoryWrapper.ActionCommandAck)Marshal.PtrToStructure( ptr, typeof( Jai_FactoryWrapper.ActionCommandAck ) );
				}
			}

			// Free buffer
			hBuffer.Free();

			return error;
		}

		// Send an action command without asking for any ack
		public Jai_FactoryWrapper.EFactoryError SendActionCommand( uint DeviceKey, uint GroupKey, uint GroupMask )
		{
			// Zero acks with a null buffer means no replies are collected.
			uint NumOfAcksExpected = 0;

			return Jai_FactoryWrapper.J_Factory_SendActionCommand( FactoryHandle, DeviceKey, GroupKey, GroupMask, IntPtr.Zero, ref NumOfAcksExpected );
		}

		#endregion		
	}
}
