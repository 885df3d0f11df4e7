namespace MivoTix.Compression
{
	/// <summary>The type of compressed data</summary>
	public enum CompressedDataType
	{
		/// <summary>Compressed data is binary</summary>
		Binary = 0,
		/// <summary>Compressed data is ascii</summary>
		Ascii = 1,
		/// <summary>This information is not available</summary>
		Unknown = 2
	}
}
