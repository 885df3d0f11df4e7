#region Using Directives

using System.IO;
using System.Text;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The fields that a local and a central file header share, from the version needed to extract
	/// through the extra field, and the reading and writing that all zip records use.
	/// </summary>
	internal abstract class ZipFileHeader
	{
		#region Private Fields

		private ushort _versionNeeded;
		private ushort _flags;
		private ushort _compressionMethod;
		private ushort _lastModFileTime;
		private ushort _lastModFileDate;
		private uint _crc32;
		private uint _compressedSize;
		private uint _uncompressedSize;
		private string _fileName = "";
		private byte[] _extraField;

		#endregion

		#region Properties

		/// <summary>Version needed to extract</summary>
		public ushort VersionNeeded { get { return _versionNeeded; } set { _versionNeeded = value; } }

		/// <summary>General purpose bit flag</summary>
		public ushort Flags { get { return _flags; } set { _flags = value; } }

		/// <summary>Compression method number</summary>
		public ushort CompressionMethod { get { return _compressionMethod; } set { _compressionMethod = value; } }

		/// <summary>Last modification time in MS-DOS form</summary>
		public ushort LastModFileTime { get { return _lastModFileTime; } set { _lastModFileTime = value; } }

		/// <summary>Last modification date in MS-DOS form</summary>
		public ushort LastModFileDate { get { return _lastModFileDate; } set { _lastModFileDate = value; } }

		/// <summary>CRC-32 of the uncompressed data</summary>
		public uint CRC32 { get { return _crc32; } set { _crc32 = value; } }

		/// <summary>Size of the compressed data</summary>
		public uint CompressedSize { get { return _compressedSize; } set { _compressedSize = value; } }

		/// <summary>Size of the uncompressed data</summary>
		public uint UncompressedSize { get { return _uncompressedSize; } set { _uncompressedSize = value; } }

		/// <summary>Entry name</summary>
		public string FileName { get { return _fileName; } set { _fileName = value; } }

		/// <summary>Extra field data, null when there is none</summary>
		public byte[] ExtraField { get { return _extraField; } set { _extraField = value; } }

		/// <summary>Length of the extra field</summary>
		protected int ExtraFieldLength { get { return ( null != _extraField ) ? _extraField.Length : 0; } }

		#endregion

		#region Protected Methods

		/// <summary>Reads the shared fields, which end with the lengths of the name and the extra field</summary>
		protected void ReadFields( BinaryReader reader, out int fileNameLength, out int extraFieldLength )
		{
			_versionNeeded = reader.ReadUInt16();
			_flags = reader.ReadUInt16();
			_compressionMethod = reader.ReadUInt16();
			_lastModFileTime = reader.ReadUInt16();
			_lastModFileDate = reader.ReadUInt16();
			_crc32 = reader.ReadUInt32();
			_compressedSize = reader.ReadUInt32();
			_uncompressedSize = reader.ReadUInt32();
			fileNameLength = reader.ReadUInt16();
			extraFieldLength = reader.ReadUInt16();
		}

		/// <summary>Reads the name and the extra field that follow the fixed part of the record</summary>
		protected void ReadFileNameAndExtraField( BinaryReader reader, int fileNameLength, int extraFieldLength )
		{
			_fileName = ReadString( reader, fileNameLength );
			_extraField = ( extraFieldLength > 0 ) ? ReadBytes( reader, extraFieldLength ) : null;
		}

		/// <summary>Writes the shared fields, which end with the lengths of the name and the extra field</summary>
		protected void WriteFields( BinaryWriter writer, byte[] fileName )
		{
			writer.Write( _versionNeeded );
			writer.Write( _flags );
			writer.Write( _compressionMethod );
			writer.Write( _lastModFileTime );
			writer.Write( _lastModFileDate );
			writer.Write( _crc32 );
			writer.Write( _compressedSize );
			writer.Write( _uncompressedSize );
			writer.Write( (ushort)fileName.Length );
			writer.Write( (ushort)ExtraFieldLength );
		}

		/// <summary>Writes the name and the extra field</summary>
		protected void WriteFileNameAndExtraField( BinaryWriter writer, byte[] fileName )
		{
			writer.Write( fileName );
			if ( null != _extraField )
			{
				writer.Write( _extraField );
			}
		}

		#endregion

		#region Internal Static Methods

		/// <summary>Names and comments are written and read in this one encoding</summary>
		internal static byte[] GetBytes( string value )
		{
			return Encoding.UTF8.GetBytes( ( null != value ) ? value : "" );
		}

		/// <summary>Starts reading a record and checks its signature</summary>
		/// <exception cref="ZipException">The record has another signature.</exception>
		internal static BinaryReader ReadSignature( Stream stream, uint signature )
		{
			BinaryReader reader = new BinaryReader( stream, Encoding.UTF8, true );
			if ( signature != reader.ReadUInt32() )
			{
				throw new ZipException( RS.GetResourceString( "Zip BadArchive" ) );
			}
			return reader;
		}

		/// <summary>Starts writing a record with its signature</summary>
		internal static BinaryWriter WriteSignature( Stream stream, uint signature )
		{
			BinaryWriter writer = new BinaryWriter( stream, Encoding.UTF8, true );
			writer.Write( signature );
			return writer;
		}

		/// <summary>Reads exactly count bytes</summary>
		internal static byte[] ReadBytes( BinaryReader reader, int count )
		{
			byte[] buffer = reader.ReadBytes( count );
			if ( buffer.Length != count )
			{
				throw new EndOfStreamException();
			}
			return buffer;
		}

		/// <summary>Reads a name or a comment of count bytes</summary>
		internal static string ReadString( BinaryReader reader, int count )
		{
			return Encoding.UTF8.GetString( ReadBytes( reader, count ) );
		}

		#endregion
	}
}
