#region Using Directives

using System;
using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// Copies and checksums parts of streams.
	/// </summary>
	internal static class StreamUtilities
	{
		#region Constants

		private const int BufferSize = 81920;

		#endregion

		#region Methods

		/// <summary>Copies exactly count bytes from the position of one stream to the position of another</summary>
		/// <exception cref="EndOfStreamException">The source ends before count bytes.</exception>
		internal static void StreamCopy( Stream from, Stream to, long count )
		{
			byte[] buffer = new byte[BufferSize];
			while ( count > 0 )
			{
				int read = ReadChunk( from, buffer, count );
				to.Write( buffer, 0, read );
				count -= read;
			}
		}

		/// <summary>
		/// Copies count bytes from one offset to another, which may lie in the same stream below
		/// the source.
		/// </summary>
		/// <returns>The number of bytes copied</returns>
		/// <exception cref="EndOfStreamException">The source ends before count bytes.</exception>
		internal static long StreamCopy( Stream from, long fromOffset, Stream to, long toOffset, long count )
		{
			byte[] buffer = new byte[BufferSize];
			long copied = 0;
			while ( copied < count )
			{
				from.Seek( fromOffset + copied, SeekOrigin.Begin );
				int read = ReadChunk( from, buffer, count - copied );
				to.Seek( toOffset + copied, SeekOrigin.Begin );
				to.Write( buffer, 0, read );
				copied += read;
			}
			return copied;
		}

		/// <summary>Reads exactly count bytes from the position of a stream into a checksum</summary>
		/// <exception cref="EndOfStreamException">The stream ends before count bytes.</exception>
		internal static void StreamChecksum( Stream from, IChecksum checksum, long count )
		{
			byte[] buffer = new byte[BufferSize];
			while ( count > 0 )
			{
				int read = ReadChunk( from, buffer, count );
				checksum.Update( buffer, 0, read );
				count -= read;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>Reads at least one byte and at most a buffer or count bytes</summary>
		/// <exception cref="EndOfStreamException">The stream has ended.</exception>
		private static int ReadChunk( Stream from, byte[] buffer, long count )
		{
			int read = from.Read( buffer, 0, (int)Math.Min( buffer.Length, count ) );
			if ( 0 == read )
			{
				throw new EndOfStreamException();
			}
			return read;
		}

		#endregion
	}
}
