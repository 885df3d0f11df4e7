namespace MivoTix.Compression
{
	/// <summary>
	/// Compression methods that can be used to compression the data in a zip file
	/// </summary>
	public enum ZipCompressionMethod
	{		
		/// <summary>The file is stored using no compression</summary>
		Store				= 0,
		/// <summary>The file is compressed using Shrink compression</summary>
		Shrunk				= 1,
		/// <summary>The file is compressed using Reduce 1 compression</summary>
		ReduceFactor1		= 2,
		/// <summary>The file is compressed using Reduce 2 compression</summary>
		ReduceFactor2		= 3,
		/// <summary>The file is compressed using Reduce 3 compression</summary>
		ReduceFactor3		= 4,
		/// <summary>The file is compressed using Reduce 4 compression</summary>
		ReduceFactor4		= 5,
		/// <summary>The file is compressed using the imploding compression method</summary>
		Imploded			= 6,
		/// <summary>The file is compressed using Deflate compression</summary>
		Deflated			= 8,
		/// <summary>The file is compressed using the enhanced Deflate64 compression</summary>
		Deflated64			= 9,
		/// <summary>The file is compressed using the PKImploding compression method</summary>
		PKImploding			= 10,
		/// <summary>The file is compressed using the bzip2 algorithm</summary>
		BZip2				= 12
	}
}
