namespace MivoTix.Compression
{
	/// <summary>
	/// Event handler for the <see cref="ZipArchive.Filter"/> event
	/// </summary>
	public delegate void ZipFilterEventHandler(object sender, ZipFilterEventArgs e);
}
