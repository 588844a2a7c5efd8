/*
 * Platform invoke signatures for the version.dll file-version API: a caller sizes a buffer with
 * GetFileVersionInfoSize, fills it with GetFileVersionInfo, then reads entries with VerQueryValue,
 * either as a string or, through the unsafe overload, as a pointer to 16-bit values.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Troubleshooter{
	/// <summary>
	/// A class for calling the win32 API
	/// functions
	/// </summary>
	public class Win32Imports
	{
		[DllImport("version.dll")]
		public static extern bool GetFileVersionInfo(String sFileName,
			int handle, int size, byte[] infoBuffer);
		[DllImport("version.dll")]
		public static extern int GetFileVersionInfoSize(String sFileName,
			out int handle);
		[DllImport("version.dll")]
		public static extern bool VerQueryValue(byte[] pBlock,
			String pSubBlock, out String pValue, out uint len);
		[DllImport("version.dll")]
		public unsafe static extern bool VerQueryValue(byte[] pBlock,
			String pSubBlock, out Int16 * pValue, out uint len);
	}
}
