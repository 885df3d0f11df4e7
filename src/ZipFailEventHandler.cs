namespace MivoTix.Compression
{
	/// <summary>
	/// Event handler for the <see cref="ZipArchive.Fail"/> event
	/// </summary>
	public delegate void ZipFailEventHandler(object sender, ZipFailEventArgs e);
}
