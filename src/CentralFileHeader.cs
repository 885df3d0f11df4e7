#region Using Directives

using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The record of an entry in the central directory of a zip archive.
	/// </summary>
	internal class CentralFileHeader : ZipFileHeader
	{
		#region Constants

		/// <summary>Central file header signature, "PK\x01\x02"</summary>
		internal const uint Signature = 0x02014b50;

		/// <summary>The MS-DOS attribute bits kept in the low byte of the external attributes</summary>
		internal const uint DosAttributes = 0x3F;

		#endregion

		#region Private Fields

		private ushort _versionMadeBy;
		private ushort _diskNumberStart;
		private ushort _internalAttributes;
		private uint _externalAttributes;
		private uint _localHeaderOffset;
		private string _fileComment = "";
		private ZipEntry _entry;

		#endregion

		#region Constructors

		/// <summary>Initializes an empty central file header, for reading</summary>
		internal CentralFileHeader()
		{
		}

		/// <summary>Initializes the central file header of an entry</summary>
		/// <param name="entry">The entry the header describes</param>
		internal CentralFileHeader( ZipEntry entry )
		{
			LocalFileHeader localHeader = entry.GetLocalFileHeader();
			_versionMadeBy = localHeader.VersionNeeded;
			VersionNeeded = localHeader.VersionNeeded;
			Flags = localHeader.Flags;
			CompressionMethod = localHeader.CompressionMethod;
			LastModFileTime = localHeader.LastModFileTime;
			LastModFileDate = localHeader.LastModFileDate;
			// The local header carries zeros for these when the entry has a data descriptor.
			CRC32 = entry.CRC32;
			CompressedSize = (uint)entry.CompressedSize;
			UncompressedSize = (uint)entry.UncompressedSize;
			FileName = localHeader.FileName;
			ExtraField = localHeader.ExtraField;
			_fileComment = entry.Comment;
			_diskNumberStart = (ushort)entry.DiskNumber;
			_externalAttributes = (uint)entry.Attributes & DosAttributes;
			_localHeaderOffset = (uint)entry.ArchiveFileOffset;
			_entry = entry;
		}

		#endregion

		#region Properties

		/// <summary>Number of the disk on which the entry starts</summary>
		public ushort DiskNumberStart { get { return _diskNumberStart; } }

		/// <summary>External file attributes</summary>
		public uint ExternalAttributes { get { return _externalAttributes; } }

		/// <summary>Offset of the entry's local header</summary>
		public uint LocalHeaderOffset { get { return _localHeaderOffset; } }

		/// <summary>Entry comment</summary>
		public string FileComment { get { return _fileComment; } }

		/// <summary>The entry this header belongs to</summary>
		public ZipEntry Entry { get { return _entry; } set { _entry = value; } }

		#endregion

		#region Methods

		/// <summary>Reads the header from its signature on</summary>
		/// <exception cref="ZipException">The stream holds no central file header here.</exception>
		internal void Read( Stream stream )
		{
			BinaryReader reader = ReadSignature( stream, Signature );
			_versionMadeBy = reader.ReadUInt16();
			int fileNameLength, extraFieldLength;
			ReadFields( reader, out fileNameLength, out extraFieldLength );
			int fileCommentLength = reader.ReadUInt16();
			_diskNumberStart = reader.ReadUInt16();
			_internalAttributes = reader.ReadUInt16();
			_externalAttributes = reader.ReadUInt32();
			_localHeaderOffset = reader.ReadUInt32();
			ReadFileNameAndExtraField( reader, fileNameLength, extraFieldLength );
			_fileComment = ReadString( reader, fileCommentLength );
		}

		/// <summary>Writes the header</summary>
		internal void Write( Stream stream )
		{
			byte[] fileName = GetBytes( FileName );
			byte[] fileComment = GetBytes( _fileComment );
			BinaryWriter writer = WriteSignature( stream, Signature );
			writer.Write( _versionMadeBy );
			WriteFields( writer, fileName );
			writer.Write( (ushort)fileComment.Length );
			writer.Write( _diskNumberStart );
			writer.Write( _internalAttributes );
			writer.Write( _externalAttributes );
			writer.Write( _localHeaderOffset );
			WriteFileNameAndExtraField( writer, fileName );
			writer.Write( fileComment );
			writer.Flush();
		}

		#endregion
	}
}
