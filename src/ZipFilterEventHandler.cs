namespace MivoTix.Compression
{
	/// <summary>
	/// Event handler for the <see cref="ZipFile.Filter"/> event
	/// </summary>
	public delegate void ZipFilterEventHandler(object sender, ZipFilterEventArgs e);
}
