// Stand-in for Unity's SystemInfo (UnityEngine): the machine's facts the game reports; graphics values are plain constants (no GPU here).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static string processorType
		{
			// Gives the process's architecture name (such as X64 or Arm64), where Unity gives the
			// processor's model name.
			get { return RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		// In megabytes.
		public static int systemMemorySize
		{
			// Derived from the memory the .NET garbage collector counts as available, which can
			// differ from the installed RAM that Unity reports.
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string deviceModel
		{
			get { return "PC"; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		// In megabytes.
		public static int graphicsMemorySize
		{
			get { return 256; }
		}

		public static string graphicsDeviceName
		{
			get { return "Stand-in renderer"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "None"; }
		}

		public static int graphicsDeviceID
		{
			get { return 0; }
		}

		public static int graphicsDeviceVendorID
		{
			get { return 0; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "Stand-in 1.0"; }
		}

		public static int graphicsShaderLevel
		{
			get { return 30; }
		}

		// Megapixels per second; -1 means unknown, as Unity reports it when it cannot tell.
		public static int graphicsPixelFillrate
		{
			get { return -1; }
		}

		public static int maxTextureSize
		{
			get { return 4096; }
		}

		public static NPOTSupport npotSupport
		{
			get { return NPOTSupport.Full; }
		}

		public static int supportedRenderTargetCount
		{
			get { return 4; }
		}

		public static bool supports3DTextures
		{
			get { return true; }
		}

		public static bool supportsComputeShaders
		{
			get { return false; }
		}

		public static bool supportsInstancing
		{
			get { return false; }
		}

		public static bool supportsShadows
		{
			get { return true; }
		}

		public static bool supportsRenderTextures
		{
			get { return true; }
		}

		public static bool supportsImageEffects
		{
			get { return true; }
		}

		public static bool supportsAccelerometer
		{
			get { return false; }
		}

		public static bool supportsGyroscope
		{
			get { return false; }
		}

		public static bool supportsLocationService
		{
			get { return false; }
		}

		public static bool supportsVibration
		{
			get { return false; }
		}
	}
}
