namespace MivoTix.Compression
{	
	/// <summary>Defines the compression strategy for compressing an object stream.</summary>
	public enum CompressionStrategy
	{
		/// <summary>Normal compression, select the compression method that suits the data best</summary>
		DefaultStrategy		= 0,
		/// <summary>Filtered compression, using more memory and cpu time, the compression ratio is raised</summary>
		Filtered			= 1,
		/// <summary>Huffman compression, the least cpu time and memory, the compression ratio is lowered</summary>
		Huffman				= 2,
		/// <summary>Run length encoding compression method, a compression method for data determined to be a bitmap</summary>
		RunLengthEncoding	= 3
	}
}
