// Stand-in for UnityEngine.SystemInfo: the device model, named after the machine the stand-in runs on.
namespace UnityEngine
{
	public sealed class SystemInfo
	{
		public static string deviceModel => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
	}
}
