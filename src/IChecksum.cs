namespace MivoTix.Compression
{
	/// <summary>Interface that allows checksum classes to return their current internal checksum state</summary>
	public interface IChecksum
	{
		/// <summary>Gets the current internal checksum value, similar to a call to the Update method, but without the need to supply a buffer. The object is not modified by this property.</summary>
		uint Checksum { get;}
		/// <summary>Update the internal checksum state</summary>
		uint Update(byte[] buffer, int offset, int count);
		/// <summary>Update the internal checksum state</summary>
		uint Update(byte[] buffer);
		/// <summary>Reset the internal checksum state</summary>
		void Reset();
	}
}
