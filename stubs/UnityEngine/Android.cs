// Stand-in for UnityEngine.AndroidJavaClass and AndroidJNI: there is no Java VM. Each static
// call on a Java class is appended as one JSON line to notifications.log in Application.persistentDataPath
// ({"class":..., "method":..., "args":[...]}), so a scheduled or cancelled reminder can be read back; calls return
// default values.
using System;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class AndroidJavaClass
	{
		readonly string className;

		public AndroidJavaClass(string className) { this.className = className; }

		public void CallStatic(string methodName, params object[] args)
		{
			string line = JsonConvert.SerializeObject(new { @class = className, method = methodName, args = args ?? new object[0] });
			string folder = Application.persistentDataPath;
			Directory.CreateDirectory(folder);
			File.AppendAllText(Path.Combine(folder, "notifications.log"), line + "\n");
		}
	}

	public class AndroidJNI
	{
		public static IntPtr FindClass(string name) => IntPtr.Zero;
		public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
		public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
	}
}
