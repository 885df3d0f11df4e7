#region Using Directives

using System;
using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// An entry within a zip file (either reading or writing)
	/// </summary>
	public partial class ZipEntry
	{
		#region Private Fields

		/// <summary>
		/// Stored exactly as given; the archive looks entries up by this name (see
		/// ZipEntryCollection.IndexOf).
		/// </summary>
		private string _fileName;
		private FileAttributes _fileAttributes;
		private string _fullPath;
		private string _comment;

		/// <summary>
		/// General purpose bit flags. Bit 0 (0x0001) marks encryption, bits 1-2 carry the
		/// compression level, bit 3 (0x0008) says CRC and sizes are kept in a data descriptor, and
		/// bit 6 (0x0040) selects strong over standard encryption.
		/// </summary>
		private short _flags;
		private uint _crc32;
		private int _diskNumber;
		private short _versionNeeded;
		private long _uncompressedSize;
		private long _compressedSize;
		private long _offsetLocalHeader;
		private DateTime _lastModifiedDateTime;

		private CompressionLevel _compressionLevel;
		private ZipCompressionMethod _compressionMethod;
		private ZipFileEncryption _fileEncryption;
		private byte[] _extraField;

		private ZipArchive _archive = null;
		private LocalFileHeader _localFileHeader = null;
		private DataDescriptor _dataDescriptor = null;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ZipEntry class from a ZipArchive
		/// </summary>
		/// <param name="archive">The archive this entry belongs to</param>
		/// <param name="localHeader">The local header for the zip file entry</param>
		internal ZipEntry( ZipArchive archive, LocalFileHeader localHeader )
		{
			_archive = archive;
			_localFileHeader = localHeader;
			Initialize( localHeader );
		}

		/// <summary>
		/// Initializes a new instance of the ZipEntry class from a ZipArchive
		/// </summary>
		/// <param name="archive">The archive this entry belongs to</param>
		/// <param name="centralHeader">The central header for the zip file entry</param>
		internal ZipEntry( ZipArchive archive, CentralFileHeader centralHeader )
		{
			_archive = archive;
			// Initialize must run before GetLocalFileHeader, because the header is built from the
			// fields Initialize fills in.
			Initialize( centralHeader );
			_localFileHeader = GetLocalFileHeader();
			// Kept so ArchiveFileSize can add the size of the descriptor when bit 3 is set.
			_dataDescriptor = GetDataDescriptor();
		}

		/// <summary>
		/// Initializes a new instance of the ZipEntry class from a ZipArchive
		/// </summary>
		/// <param name="archive">The archive this entry belongs to</param>
		/// <param name="file">The file contents to compress</param>
		/// <param name="level">The level of compression</param>
		internal ZipEntry( ZipArchive archive, String file, CompressionLevel level )
		{
			_compressionLevel = level;
			_archive = archive;

			Initialize( file );
			Stream stream = _archive.GetArchiveStream();
			if ( null != stream )
			{
				// A stream that cannot seek cannot be rewound to patch the local header after
				// compressing, so the entry is flagged to carry a data descriptor instead.
				HasDataDescriptor = !stream.CanSeek;
			}
		}

		/// <summary>
		/// Initializes a new instance of the ZipEntry class from a stream
		/// </summary>
		/// <param name="stream">The stream to read the zip entry from</param>
		public ZipEntry( Stream stream )
		{
			_archive = null;

			// Taken before Read, which moves the stream past the header.
			long offsetLocalHeader = stream.Position;
			LocalFileHeader localHeader = new LocalFileHeader();
			localHeader.Read( stream );

			_offsetLocalHeader = offsetLocalHeader;
			_localFileHeader = localHeader;
			Initialize( localHeader );

			// With bit 3 set the CRC and sizes from the local header are replaced by the values of
			// the data descriptor after the compressed data. The header leaves the compressed size
			// out, so the descriptor is the first one after the header whose compressed size is
			// the number of bytes before it.
			if ( ( ( _flags & 0x0008 ) >> 3 ) > 0 )
			{
				long dataStart = stream.Position;
				DataDescriptor dataDescriptor = new DataDescriptor();
				uint signature = 0;
				int value;
				while ( -1 != ( value = stream.ReadByte() ) )
				{
					signature = ( signature >> 8 ) | ( (uint)value << 24 );
					if ( DataDescriptor.Signature == signature )
					{
						long position = stream.Position - 4;
						stream.Seek( position, SeekOrigin.Begin );
						dataDescriptor.Read( stream );
						if ( dataDescriptor.CompressedSize == position - dataStart )
						{
							break;
						}
						stream.Seek( position + 4, SeekOrigin.Begin );
					}
				}
				if ( -1 == value )
				{
					throw new ZipException( RS.GetResourceString( "Zip BadArchive" ) );
				}
				_dataDescriptor = dataDescriptor;

				_crc32 = dataDescriptor.CRC32;
				_compressedSize = dataDescriptor.CompressedSize;
				_uncompressedSize = dataDescriptor.UncompressedSize;
			}
		}

		/// <summary>
		/// Initializes a new instance of the ZipEntry class from a ZipArchive
		/// </summary>
		/// <param name="file">The file contents to compress</param>
		/// <param name="level">The level of compression</param>
		public ZipEntry( String file, CompressionLevel level )
		{
			_compressionLevel = level;
			_archive = null;

			Initialize( file );
		}

		/// <summary>
		/// Initializes a new instance of the ZipEntry class from a ZipArchive
		/// </summary>
		/// <param name="file">The file contents to compress</param>
		public ZipEntry( String file )
		{
			_compressionLevel = CompressionLevel.Normal;
			_archive = null;

			Initialize( file );
		}
		#endregion

		#region Public Properties

		/// <summary>Item indentifier</summary>
		public string FileName { get { return _fileName; } set { _fileName = value; } }

		/// <summary>Extra field data</summary>
		public byte[] ExtraField { get { return _extraField; } set { _extraField = value; } }

		/// <summary>Item comment</summary>
		public string Comment
		{
			get
			{
				return _comment;
			}
			set
			{
				_comment = value;
				// Entries attached to an archive make it rewrite through Update on every comment
				// change; a detached entry only stores the text.
				if ( null != _archive )
				{
					_archive.Update();
				}
			}
		}

		/// <summary>Is the entry followed by a data descriptor?</summary>
		public bool HasDataDescriptor { get { return ( ( _flags & 0x0008 ) > 0 ); } set { if ( value ) { _flags |= 0x0008; } else { _flags &= ~0x0008; } } }

		/// <summary>Archive this entry belongs to</summary>
		public ZipArchive Archive { get { return _archive; } }

		/// <summary>File attributes</summary>
		public FileAttributes Attributes { get { return _fileAttributes; } }

		/// <summary>Entry data CRC32</summary>
		public uint CRC32 { get { return _crc32; } }

		/// <summary>Entry compression size</summary>
		public long CompressedSize { get { return _compressedSize; } }

		/// <summary>Entry uncompressed size</summary>
		public long UncompressedSize { get { return _uncompressedSize; } }

		/// <summary>General purpose bit flag</summary>
		public int Flags { get { return _flags; } }

		/// <summary>Disk number for split/spanned archive spec</summary>
		public int DiskNumber { get { return _diskNumber; } }

		/// <summary>Is the entry a directory?</summary>
		public bool IsDirectory { get { return ( Path.GetFileName( _fullPath ).Length == 0 ); } }

		/// <summary>Item start offset</summary>
		public long ArchiveFileOffset { get { return _offsetLocalHeader; } }

		/// <summary>Item start and end size</summary>
		public long ArchiveFileSize
		{
			get
			{
				// Total bytes the entry occupies in the archive. Example: a 46 byte local header,
				// 1000 bytes of compressed data and a 16 byte descriptor give 1062.
				int sizeDataDescriptor = ( ( _flags & 0x0008 ) > 0 ) ? _dataDescriptor.DataDescriptorSize : 0;
				long sizeCompressedData = _compressedSize;

				return _localFileHeader.LocalHeaderSize + sizeDataDescriptor + sizeCompressedData;
			}
		}

		/// <summary>Compression level</summary>
		public CompressionLevel CompressionLevel { get { return _compressionLevel; } }

		/// <summary>Compression algorithm</summary>
		public ZipCompressionMethod CompressionMethod { get { return _compressionMethod; } }

		/// <summary>Encryption used for the entry data</summary>
		public ZipFileEncryption Encryption { get { return _fileEncryption; } }

		/// <summary>Last time updated</summary>
		public DateTime LastModifiedDateTime { get { return _lastModifiedDateTime; } }

		/// <summary>Compression ratio between source and compressed data</summary>
		public float CompressRatio
		{
			get
			{
				// Guards against dividing by zero for empty files and directories, which report 0.
				// Example: 1000 bytes compressed to 400 gives 60.
				if ( _uncompressedSize > 0 )
				{
					return (float)( (float)( _uncompressedSize - _compressedSize ) * 100d / (float)_uncompressedSize );
				}
				return 0;
			}
		}

		/// <summary>Entry file path.</summary>
		internal string FullPath { get { return _fullPath; } }

		#endregion

		#region Public Methods

		/// <summary>Sets the archive this entry belongs to</summary>
		internal void SetArchive( ZipArchive value ) { _archive = value; }

		/// <summary>Sets the entry start offset in archive</summary>
		internal void SetArchiveFileOffset( long value ) { _offsetLocalHeader = value; }

		/// <summary>Sets the entry comment read from the archive, without rewriting the archive</summary>
		internal void SetComment( string value ) { _comment = value; }

		/// <summary>Creates a local file header from a zip archive entry</summary>
		internal LocalFileHeader GetLocalFileHeader()
		{
			LocalFileHeader localHeader = new LocalFileHeader();

			localHeader.VersionNeeded = (ushort)( _versionNeeded );
			localHeader.Flags = (ushort)( _flags );
			localHeader.CompressionMethod = (ushort)_compressionMethod;

			DosDateTime dosDateTime = new DosDateTime( _lastModifiedDateTime );
			localHeader.LastModFileTime = dosDateTime.Time;
			localHeader.LastModFileDate = dosDateTime.Date;

			// While bit 3 is set the header carries zeros, and the real values go into the data
			// descriptor.
			localHeader.CRC32 = 0;
			localHeader.CompressedSize = 0;
			localHeader.UncompressedSize = 0;
			if ( ( ( _flags & 0x0008 ) >> 3 ) == 0 )
			{
				localHeader.CRC32 = _crc32;
				localHeader.CompressedSize = (uint)_compressedSize;
				localHeader.UncompressedSize = (uint)_uncompressedSize;
			}
			localHeader.FileName = _fileName;
			localHeader.ExtraField = _extraField;
			return localHeader;
		}

		/// <summary>Reads a local header from a file input archive</summary>
		internal LocalFileHeader ReadLocalFileHeader( Stream stream )
		{
			LocalFileHeader localFileHeader = new LocalFileHeader();
			localFileHeader.Read( stream );

			return localFileHeader;
		}

		/// <summary>Appends a local header on an input stream</summary>
		internal void WriteLocalFileHeader( Stream stream )
		{
			LocalFileHeader localFileHeader = GetLocalFileHeader();
			// Kept so ArchiveFileSize measures the header that was actually written.
			_localFileHeader = localFileHeader;
			localFileHeader.Write( stream );
		}

		/// <summary>Creates a Data Descriptor</summary>
		internal DataDescriptor GetDataDescriptor()
		{
			DataDescriptor dataDescriptor = new DataDescriptor();
			dataDescriptor.CompressedSize = (uint)_compressedSize;
			dataDescriptor.UncompressedSize = (uint)_uncompressedSize;
			dataDescriptor.CRC32 = _crc32;

			return dataDescriptor;
		}

		/// <summary>Reads a DataDescriptor from a file input archive.</summary>
		internal DataDescriptor ReadDataDescriptor( Stream stream )
		{
			DataDescriptor dataDescriptor = new DataDescriptor();
			dataDescriptor.Read( stream );
			return dataDescriptor;
		}

		/// <summary>Writes a DataDescriptor to an input archive.</summary>
		internal void WriteDataDescriptor( Stream stream )
		{
			DataDescriptor dataDescriptor = GetDataDescriptor();
			// Kept so ArchiveFileSize can add the size of the descriptor that was written.
			_dataDescriptor = dataDescriptor;
			dataDescriptor.Write( stream );
		}

		/// <summary>Compress file and add to stream</summary>
		internal void WriteTo( Stream stream )
		{
			ZStream zstream = null;
			FileStream fileStream = null;
			try
			{
				long headerPosition = 0;

				// Remember where the header starts so it can be written again once CRC and
				// compressed size are known.
				if ( stream.CanSeek )
				{
					headerPosition = stream.Position;
				}
				// This first header holds whatever CRC and sizes the entry has at this point; they
				// are final only after compression.
				WriteLocalFileHeader( stream );

				// Directories and empty files write no data, so their CRC and compressed size stay
				// as they are.
				if ( !IsDirectory && _uncompressedSize > 0 )
				{
					fileStream = new FileStream( _fullPath, FileMode.Open, FileAccess.Read );

					CRC32 crc = new CRC32();
					// Negative window bits ask for raw deflate output without the zlib wrapper,
					// which is the form zip entry data takes.
					zstream = new ZStream(
						stream, _compressionLevel, CompressionStrategy.Filtered, -15, crc
					);

					StreamUtilities.StreamCopy( fileStream, zstream, _uncompressedSize );
					// Closed before CompressedLength and the checksum are read, so that all
					// buffered output is counted.
					zstream.Close();

					_compressedSize = zstream.CompressedLength;
					_crc32 = crc.Checksum;
				}
				if ( HasDataDescriptor )
				{
					WriteDataDescriptor( stream );
				}
				else
				{
					if ( stream.CanSeek )
					{
						// Rewinds and writes the header again, now with the final CRC and
						// compressed size, then returns to the end of the entry.
						long endPosition = stream.Position;
						stream.Seek( headerPosition, SeekOrigin.Begin );
						WriteLocalFileHeader( stream );
						stream.Seek( endPosition, SeekOrigin.Begin );
					}
					else
					{
						// Without a descriptor and without seeking there is nowhere to record the
						// final CRC and sizes.
						throw new ZipException( RS.GetResourceString( "Zip NoSeek" ) );
					}
				}
			}
			catch ( Exception )
			{
				// The compression stream is closed here on any failure; the source file is
				// always closed in finally.
				if ( null != zstream ) { zstream.Close(); }
				throw;
			}
			finally
			{
				if ( null != fileStream ) { fileStream.Close(); }
			}
		}
		#endregion Methods

		/// <summary>Initialize a new zip entry from a file header</summary>
		private void Initialize( LocalFileHeader fh )
		{
			_fileName = fh.FileName;
			_extraField = fh.ExtraField;
			_fullPath = _fileName;
			_comment = "";

			_versionNeeded = (short)fh.VersionNeeded;
			_flags = (short)fh.Flags;
			_crc32 = fh.CRC32;
			_uncompressedSize = fh.UncompressedSize;
			_compressedSize = fh.CompressedSize;
			_diskNumber = 0;

			_lastModifiedDateTime = DosDateTime.ToDateTime( fh.LastModFileDate, fh.LastModFileTime );

			ushort flags = fh.Flags;

			// Bit 0 means encrypted; bit 6 then picks strong over standard encryption.
			ZipFileEncryption fileEncryption = ( ( flags & 0x0001 ) > 0 ) ? ( ( flags & 0x0040 ) == 0 ) ?
				ZipFileEncryption.Standard :
				ZipFileEncryption.Strong :
				ZipFileEncryption.None;

			_fileEncryption = fileEncryption;

			// Any encrypted entry stops construction with a ZipException, so reading such an entry
			// never yields an object.
			if ( fileEncryption != ZipFileEncryption.None )
			{
				throw new ZipException( RS.GetResourceString( "Zip NoEncryption" ) );
			}

			ZipCompressionMethod zipCompressionMethod = GetCompressionMethod( fh.CompressionMethod );
			_compressionMethod = zipCompressionMethod;

			// Stored entries have no level, and bits 1-2 are ignored for them.
			if ( ZipCompressionMethod.Store == zipCompressionMethod )
			{
				_compressionLevel = CompressionLevel.None;
				return;
			}

			CompressionLevel compressionLevel =  CompressionLevel.None;
			// Bits 1-2: 0 gives Normal, 1 gives Best, 2 gives Low and 3 gives Lowest. Example:
			// flags 0x0004 give 2, so Low.
			switch ( fh.Flags >> 1 & 3 )
			{
				case 0:
				{
					compressionLevel = CompressionLevel.Normal;
					break;
				}
				case 1:
				{
					compressionLevel = CompressionLevel.Best;
					break;
				}
				case 2:
				{
					compressionLevel = CompressionLevel.Low;
					break;
				}
				case 3:
				{
					compressionLevel = CompressionLevel.Lowest;
					break;
				}
			}
			_compressionLevel = compressionLevel;
		}

		/// <summary>Initialize a new zip entry from a file or folder on disk</summary>
		private void Initialize( string file )
		{
			FileSystemInfo info;
			if ( Directory.Exists( file ) )
			{
				info = new DirectoryInfo( file );
				_fullPath = info.FullName;
				// A folder's path ends with the separator, which makes IsDirectory true.
				if ( !_fullPath.EndsWith( Path.DirectorySeparatorChar.ToString() ) )
				{
					_fullPath += Path.DirectorySeparatorChar;
				}
				_uncompressedSize = 0;
			}
			else
			{
				FileInfo fileInfo = new FileInfo( file );
				info = fileInfo;
				_fullPath = fileInfo.FullName;
				_uncompressedSize = fileInfo.Length;
			}
			_fileName = info.Name;
			_fileAttributes = info.Attributes;
			_lastModifiedDateTime = info.LastWriteTime;
			_comment = "";

			_versionNeeded = 20;
			// Bit 11: the name and comment are UTF-8, the encoding the records are written in.
			_flags = 0x0800;
			_crc32 = 0;
			_compressedSize = 0;
			_diskNumber = 0;
			_fileEncryption = ZipFileEncryption.None;

			// Folders and empty files have no data, and level None writes the data as it is.
			if ( IsDirectory || 0 == _uncompressedSize || CompressionLevel.None == _compressionLevel )
			{
				_compressionMethod = ZipCompressionMethod.Store;
				return;
			}
			_compressionMethod = ZipCompressionMethod.Deflated;

			// Bits 1-2 carry the level, in the mapping that Initialize reads back.
			switch ( _compressionLevel )
			{
				case CompressionLevel.Best:
				{
					_flags |= 1 << 1;
					break;
				}
				case CompressionLevel.Low:
				{
					_flags |= 2 << 1;
					break;
				}
				case CompressionLevel.Lowest:
				{
					_flags |= 3 << 1;
					break;
				}
			}
		}

		/// <summary>Initialize a zip entry from its record in the central directory</summary>
		private void Initialize( CentralFileHeader fh )
		{
			_fileName = fh.FileName;
			_extraField = fh.ExtraField;
			_fullPath = _fileName;
			_comment = fh.FileComment;
			_fileAttributes = (FileAttributes)( fh.ExternalAttributes & CentralFileHeader.DosAttributes );

			_versionNeeded = (short)fh.VersionNeeded;
			_flags = (short)fh.Flags;
			_crc32 = fh.CRC32;
			_uncompressedSize = fh.UncompressedSize;
			_compressedSize = fh.CompressedSize;
			_diskNumber = fh.DiskNumberStart;
			_offsetLocalHeader = fh.LocalHeaderOffset;

			_lastModifiedDateTime = DosDateTime.ToDateTime( fh.LastModFileDate, fh.LastModFileTime );

			_fileEncryption = GetFileEncryption( fh.Flags );
			if ( _fileEncryption != ZipFileEncryption.None )
			{
				throw new ZipException( RS.GetResourceString( "Zip NoEncryption" ) );
			}

			_compressionMethod = GetCompressionMethod( fh.CompressionMethod );
			_compressionLevel = ( ZipCompressionMethod.Store == _compressionMethod ) ? CompressionLevel.None : GetCompressionLevel( fh.Flags );
		}

		/// <summary>The compression method of a header's method number</summary>
		private ZipCompressionMethod GetCompressionMethod( ushort method )
		{
			return (ZipCompressionMethod)method;
		}

		/// <summary>
		/// Same mapping as in Initialize; keep the two in step.
		/// </summary>
		private CompressionLevel GetCompressionLevel( ushort flags )
		{
			CompressionLevel compressionLevel = CompressionLevel.None;
			switch ( flags >> 1 & 3 )
			{
				case 0:
				{
					compressionLevel = CompressionLevel.Normal;
					break;
				}
				case 1:
				{
					compressionLevel = CompressionLevel.Best;
					break;
				}
				case 2:
				{
					compressionLevel = CompressionLevel.Low;
					break;
				}
				case 3:
				{
					compressionLevel = CompressionLevel.Lowest;
					break;
				}
			}
			return compressionLevel;
		}

		/// <summary>
		/// Same rule as in Initialize; keep the two in step.
		/// </summary>
		private ZipFileEncryption GetFileEncryption( ushort flags )
		{
			ZipFileEncryption fileEncryption = ( ( flags & 0x0001 ) > 0 ) ?
				( ( flags & 0x0040 ) == 0 ) ?
				( ZipFileEncryption.Standard ) : ( ZipFileEncryption.Strong ) : ZipFileEncryption.None;

			return fileEncryption;
		}
	}
}
