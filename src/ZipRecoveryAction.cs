namespace MivoTix.Compression
{
	/// <summary>
	/// Specifies which action should be taken when an error occurs with the compression/decompression routines
	/// </summary>
	public enum ZipRecoveryAction
	{
		/// <summary>Ignore the error, but kill the current file operation</summary>
		Ignore	= 0,
		/// <summary>Retry the operation. This is not possible for the decompress methods</summary>
		Retry	= 1,
		/// <summary>Throw an exception</summary>
		Abort	= 2
	};
}
