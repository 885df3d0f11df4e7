#region Using Directives

using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The end of central directory record, the last record of a zip archive.
	/// </summary>
	internal class EndOfCentralDirectory
	{
		#region Constants

		/// <summary>End of central directory signature, "PK\x05\x06"</summary>
		internal const uint Signature = 0x06054b50;

		#endregion

		#region Private Fields

		private ushort _diskNumber;
		private ushort _diskNumberStartCD;
		private ushort _thisDiskEntriesCD;
		private ushort _totalEntriesCD;
		private uint _sizeCD;
		private uint _offsetCD;
		private string _archiveComment = "";

		#endregion

		#region Properties

		/// <summary>Number of this disk</summary>
		public ushort DiskNumber { get { return _diskNumber; } set { _diskNumber = value; } }

		/// <summary>Number of the disk on which the central directory starts</summary>
		public ushort DiskNumberStartCD { get { return _diskNumberStartCD; } set { _diskNumberStartCD = value; } }

		/// <summary>Number of central directory entries on this disk</summary>
		public ushort ThisDiskEntriesCD { get { return _thisDiskEntriesCD; } set { _thisDiskEntriesCD = value; } }

		/// <summary>Total number of central directory entries</summary>
		public ushort TotalEntriesCD { get { return _totalEntriesCD; } set { _totalEntriesCD = value; } }

		/// <summary>Size of the central directory</summary>
		public uint SizeCD { get { return _sizeCD; } set { _sizeCD = value; } }

		/// <summary>Offset of the central directory</summary>
		public uint OffsetCD { get { return _offsetCD; } set { _offsetCD = value; } }

		/// <summary>Archive comment</summary>
		public string ArchiveComment { get { return _archiveComment; } set { _archiveComment = value; } }

		#endregion

		#region Methods

		/// <summary>Reads the record from its signature on</summary>
		/// <exception cref="ZipException">The stream holds no end of central directory record here.</exception>
		internal void Read( Stream stream )
		{
			BinaryReader reader = ZipFileHeader.ReadSignature( stream, Signature );
			_diskNumber = reader.ReadUInt16();
			_diskNumberStartCD = reader.ReadUInt16();
			_thisDiskEntriesCD = reader.ReadUInt16();
			_totalEntriesCD = reader.ReadUInt16();
			_sizeCD = reader.ReadUInt32();
			_offsetCD = reader.ReadUInt32();
			int archiveCommentLength = reader.ReadUInt16();
			_archiveComment = ZipFileHeader.ReadString( reader, archiveCommentLength );
		}

		/// <summary>Writes the record</summary>
		internal void Write( Stream stream )
		{
			byte[] archiveComment = ZipFileHeader.GetBytes( _archiveComment );
			BinaryWriter writer = ZipFileHeader.WriteSignature( stream, Signature );
			writer.Write( _diskNumber );
			writer.Write( _diskNumberStartCD );
			writer.Write( _thisDiskEntriesCD );
			writer.Write( _totalEntriesCD );
			writer.Write( _sizeCD );
			writer.Write( _offsetCD );
			writer.Write( (ushort)archiveComment.Length );
			writer.Write( archiveComment );
			writer.Flush();
		}

		#endregion
	}
}
