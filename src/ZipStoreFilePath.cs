namespace MivoTix.Compression
{
	/// <summary>Specifies the way that file paths are stored in the zip file</summary>
	public enum ZipStoreFilePath
	{
		/// <summary>Do not store the path information</summary>
		DoNotStorePath			= 0,
		/// <summary>Store the relative path information</summary>
		StoreRelativePath		= 1,
		/// <summary>Store the full file path</summary>
		StoreFullPath			= 2
	}
}
