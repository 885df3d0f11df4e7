namespace MivoTix.Compression
{
	/// <summary>
	/// Event handler for the <see cref="ZipFile.Fail"/> event
	/// </summary>
	public delegate void ZipFailEventHandler(object sender, ZipFailEventArgs e);
}
