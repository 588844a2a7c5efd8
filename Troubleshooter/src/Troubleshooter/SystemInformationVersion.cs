using System;

namespace Troubleshooter {
public partial class SystemInformation
{
	#region getVersionInformation Method
	/// <summary>
	/// The file version from the file's version resource, in the language of its first
	/// translation; "n/a" where the file has none or the version API cannot be used.
	/// </summary>
	private string getVersionInformation(string FileName)
	{
		try
		{
			int Handle;
			int Size = Win32Imports.GetFileVersionInfoSize(FileName, out Handle);
			byte[] Buffer = new byte[Size];
			if(Size > 0 && Win32Imports.GetFileVersionInfo(FileName, Handle, Size, Buffer))
			{
				uint Length;
				string SubBlock;
				unsafe
				{
					Int16* Translation;
					if(!Win32Imports.VerQueryValue(Buffer, @"\VarFileInfo\Translation", out Translation, out Length))
					{
						return "n/a";
					}
					SubBlock = String.Format(@"\StringFileInfo\{0:x4}{1:x4}\FileVersion", Translation[0], Translation[1]);
				}
				string Version;
				if(Win32Imports.VerQueryValue(Buffer, SubBlock, out Version, out Length))
				{
					return Version;
				}
			}
		}
		catch(Exception)
		{
		}
		return "n/a";
	}
	#endregion
}
}
