#region Using Directives

using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The data descriptor that follows the data of an entry whose flag bit 3 is set.
	/// </summary>
	internal class DataDescriptor
	{
		#region Constants

		/// <summary>Data descriptor signature, "PK\x07\x08"</summary>
		internal const uint Signature = 0x08074b50;

		#endregion

		#region Private Fields

		private uint _crc32;
		private uint _compressedSize;
		private uint _uncompressedSize;

		#endregion

		#region Properties

		/// <summary>CRC-32 of the uncompressed data</summary>
		public uint CRC32 { get { return _crc32; } set { _crc32 = value; } }

		/// <summary>Size of the compressed data</summary>
		public uint CompressedSize { get { return _compressedSize; } set { _compressedSize = value; } }

		/// <summary>Size of the uncompressed data</summary>
		public uint UncompressedSize { get { return _uncompressedSize; } set { _uncompressedSize = value; } }

		/// <summary>Size of the descriptor as written, signature included</summary>
		public int DataDescriptorSize { get { return 16; } }

		#endregion

		#region Methods

		/// <summary>Reads the descriptor from its signature on</summary>
		/// <exception cref="ZipException">The stream holds no data descriptor here.</exception>
		internal void Read( Stream stream )
		{
			BinaryReader reader = ZipFileHeader.ReadSignature( stream, Signature );
			_crc32 = reader.ReadUInt32();
			_compressedSize = reader.ReadUInt32();
			_uncompressedSize = reader.ReadUInt32();
		}

		/// <summary>Writes the descriptor</summary>
		internal void Write( Stream stream )
		{
			BinaryWriter writer = ZipFileHeader.WriteSignature( stream, Signature );
			writer.Write( _crc32 );
			writer.Write( _compressedSize );
			writer.Write( _uncompressedSize );
			writer.Flush();
		}

		#endregion
	}
}
