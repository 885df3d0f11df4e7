namespace MivoTix.Compression
{
	/// <summary>
	/// Event handler for the <see cref="ZipArchive.Progress"/> event
	/// </summary>
	public delegate void ZipProgressEventHandler(object sender, ZipProgressEventArgs e);
}
