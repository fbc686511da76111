/*
 * Declares four static externs with no C# body, which Unity resolves from code built into the
 * player under __Internal, as it does for WebGL JavaScript plugins.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace HybridWebSocket
{
	public class WebGLLocalStorage
	{

		[DllImport("__Internal")]
		public static extern string localStorage_getItem (string key);

		[DllImport("__Internal")]
		public static extern void localStorage_setItem (string key, string value);

		[DllImport("__Internal")]
		public static extern void localStorage_removeItem (string key);

		[DllImport("__Internal")]
		public static extern void localStorage_clear ();
	}
}
