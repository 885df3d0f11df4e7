#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// A stream that inflates raw deflate data from, or deflates data to, an archive stream, and
	/// adds the uncompressed bytes to a checksum. The deflate work is done by .NET's DeflateStream.
	/// </summary>
	internal class ZStream : Stream
	{
		#region Private Fields

		/// <summary>The archive stream the compressed data is read from or written to</summary>
		private Stream _stream;

		/// <summary>Null when writing at CompressionLevel.None: the bytes then go to the archive stream as they are</summary>
		private DeflateStream _deflateStream;
		private IChecksum _checksum;
		private bool _compress;
		private bool _leaveOpen;
		private bool _started;
		private bool _closed;
		private long _startPosition;

		#endregion

		#region Constructors

		/// <summary>Initializes a stream that inflates the raw deflate data at the archive stream's position</summary>
		/// <param name="stream">The archive stream</param>
		/// <param name="leaveOpen">false to close the archive stream with this one</param>
		/// <param name="windowBits">-15, for raw deflate data with a 32K window</param>
		internal ZStream( Stream stream, bool leaveOpen, int windowBits ) : this( stream, leaveOpen, windowBits, null )
		{
		}

		/// <summary>Initializes a stream that inflates the raw deflate data at the archive stream's position</summary>
		/// <param name="stream">The archive stream</param>
		/// <param name="leaveOpen">false to close the archive stream with this one</param>
		/// <param name="windowBits">-15, for raw deflate data with a 32K window</param>
		/// <param name="checksum">Gets every byte read, when not null</param>
		internal ZStream( Stream stream, bool leaveOpen, int windowBits, IChecksum checksum )
		{
			CheckWindowBits( windowBits );
			_stream = stream;
			_leaveOpen = leaveOpen;
			_checksum = checksum;
			_compress = false;
			_deflateStream = new DeflateStream( stream, CompressionMode.Decompress, true );
		}

		/// <summary>Initializes a stream that deflates what is written to it onto the archive stream, which it leaves open</summary>
		/// <param name="stream">The archive stream</param>
		/// <param name="level">The zlib compression level; None writes the bytes as they are</param>
		/// <param name="strategy">The zlib compression strategy</param>
		/// <param name="windowBits">-15, for raw deflate data with a 32K window</param>
		/// <param name="checksum">Gets every byte written, when not null</param>
		internal ZStream( Stream stream, CompressionLevel level, CompressionStrategy strategy, int windowBits, IChecksum checksum )
		{
			CheckWindowBits( windowBits );
			_stream = stream;
			_leaveOpen = true;
			_checksum = checksum;
			_compress = true;
			_startPosition = stream.Position;
			if ( CompressionLevel.None != level )
			{
				ZLibCompressionOptions options = new ZLibCompressionOptions();
				options.CompressionLevel = (int)level;
				options.CompressionStrategy = (ZLibCompressionStrategy)strategy;
				_deflateStream = new DeflateStream( stream, options, true );
			}
		}

		#endregion

		#region Properties

		/// <summary>The number of bytes written to the archive stream; complete once the stream is closed</summary>
		public long CompressedLength { get { return _stream.Position - _startPosition; } }

		public override bool CanRead { get { return !_compress && !_closed; } }

		public override bool CanSeek { get { return false; } }

		public override bool CanWrite { get { return _compress && !_closed; } }

		public override long Length { get { throw new NotSupportedException(); } }

		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

		#endregion

		#region Methods

		public override int Read( byte[] buffer, int offset, int count )
		{
			if ( !CanRead )
			{
				throw new NotSupportedException();
			}
			_started = true;
			int read;
			try
			{
				read = _deflateStream.Read( buffer, offset, count );
			}
			catch ( InvalidDataException e )
			{
				throw new ZException( e.Message, e );
			}
			if ( null != _checksum )
			{
				_checksum.Update( buffer, offset, read );
			}
			return read;
		}

		public override void Write( byte[] buffer, int offset, int count )
		{
			if ( !CanWrite )
			{
				throw new NotSupportedException();
			}
			if ( null != _checksum )
			{
				_checksum.Update( buffer, offset, count );
			}
			if ( null == _deflateStream )
			{
				_stream.Write( buffer, offset, count );
				return;
			}
			try
			{
				_deflateStream.Write( buffer, offset, count );
			}
			catch ( IOException e )
			{
				throw new ZException( e.Message, e );
			}
		}

		/// <summary>Moves the archive stream, before the first read only</summary>
		public override long Seek( long offset, SeekOrigin origin )
		{
			if ( _compress || _started || _closed )
			{
				throw new NotSupportedException();
			}
			return _stream.Seek( offset, origin );
		}

		public override void SetLength( long value )
		{
			throw new NotSupportedException();
		}

		public override void Flush()
		{
			if ( CanWrite )
			{
				if ( null != _deflateStream )
				{
					_deflateStream.Flush();
				}
				_stream.Flush();
			}
		}

		/// <summary>Ends the deflate data; the archive stream is closed only when it was not to be left open</summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing && !_closed )
			{
				_closed = true;
				try
				{
					if ( null != _deflateStream )
					{
						_deflateStream.Dispose();
					}
				}
				catch ( IOException e )
				{
					throw new ZException( e.Message, e );
				}
				finally
				{
					if ( !_leaveOpen )
					{
						_stream.Close();
					}
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Private Methods

		private static void CheckWindowBits( int windowBits )
		{
			// DeflateStream reads and writes raw deflate data with a 32K window only.
			Debug.Assert( -15 == windowBits );
			if ( -15 != windowBits )
			{
				throw new ArgumentOutOfRangeException( "windowBits" );
			}
		}

		#endregion
	}
}
