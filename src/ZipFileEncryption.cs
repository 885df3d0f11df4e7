namespace MivoTix.Compression
{
	/// <summary>Encryption methods available in Zip files</summary>
	public enum ZipFileEncryption
	{
		/// <summary>No encryption</summary>
		None		= 0,
		/// <summary>Standard Zip encryption, which is a weak form of encryption and can easily be cracked</summary>
		Standard	= 1,
		/// <summary>Strong encryption, you cannot open this with winzip. You should be more carefull with the password you use as it is not possible to crack any files encrypted with this form of encryption</summary>
		Strong		= 2
	}
}
