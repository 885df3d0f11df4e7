using System;

namespace MivoTix.Compression
{
	/// <summary>Flags that specify how the native zlib library should be compiled</summary>
	[Flags]
	public enum ZLibCompileOptions
	{

		/// <summary>Faster deflate</summary>
		Fastest					= 0x00200000,

		/// <summary>Allow for an extra file size field in the gzip header</summary>
		PKZipBugWorkaround		= 0x00100000,

		/// <summary>Don't include gzip header functionality</summary>
		NoGZip					= 0x00020000,

		/// <summary>Don't include compression routines (save some code space)</summary>
		NoGZCompress			= 0x00010000,

		/// <summary>Lookup CRC table at runtime</summary>
		DynamicCrcTable			= 0x00002000,

		/// <summary>Generate the "English" code tables in place of loading them</summary>
		BuildFixed				= 0x00001000,

		/// <summary>Adapt for the 16 bit windows api</summary>
		ZLibWinApi				= 0x00000400,

		/// <summary>Use assembly code</summary>
		UseAsmCode				= 0x00000200,

		/// <summary>Include debugging file output and assertion traps</summary>
		Debug					= 0x00000100
    }
}
