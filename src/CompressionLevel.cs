namespace MivoTix.Compression
{	
	/// <summary>Defines the compression levels for compressing an object stream.</summary>
	public enum CompressionLevel
	{
		/// <summary>No compression</summary>
		None	= 0,
		/// <summary>The fastest compression, requiring the least cpu time</summary>
		Lowest	= 1,
		/// <summary>A low compression level, requiring less cpu time</summary>
		Low		= 3,
		/// <summary>The normal compression level, sacrifying some compression percentage for the cpu cycles</summary>
		Normal	= -1,
		/// <summary>The best compression, requiring the most cpu time</summary>
		Best	= 9
	}
}
