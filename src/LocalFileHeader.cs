#region Using Directives

using System.Buffers.Binary;
using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The local file header that stands before the data of each entry in a zip archive.
	/// </summary>
	internal class LocalFileHeader : ZipFileHeader
	{
		#region Constants

		/// <summary>Local file header signature, "PK\x03\x04"</summary>
		internal const uint Signature = 0x04034b50;

		#endregion

		#region Properties

		/// <summary>Size of the header as written: 30 bytes, the name and the extra field</summary>
		public int LocalHeaderSize { get { return 30 + GetBytes( FileName ).Length + ExtraFieldLength; } }

		#endregion

		#region Methods

		/// <summary>Reads the header from its signature on</summary>
		/// <exception cref="ZipException">The stream holds no local file header here.</exception>
		internal void Read( Stream stream )
		{
			BinaryReader reader = ReadSignature( stream, Signature );
			int fileNameLength, extraFieldLength;
			ReadFields( reader, out fileNameLength, out extraFieldLength );
			ReadFileNameAndExtraField( reader, fileNameLength, extraFieldLength );
		}

		/// <summary>Writes the header</summary>
		internal void Write( Stream stream )
		{
			byte[] fileName = GetBytes( FileName );
			BinaryWriter writer = WriteSignature( stream, Signature );
			WriteFields( writer, fileName );
			WriteFileNameAndExtraField( writer, fileName );
			writer.Flush();
		}

		/// <summary>
		/// Tells whether a local file header starts at the stream's position, which it leaves as it
		/// was. False at the end of the stream.
		/// </summary>
		internal static bool HasValidSignature( Stream stream )
		{
			long position = stream.Position;
			byte[] buffer = new byte[4];
			int count = stream.ReadAtLeast( buffer, buffer.Length, false );
			stream.Seek( position, SeekOrigin.Begin );
			return ( buffer.Length == count ) && ( Signature == BinaryPrimitives.ReadUInt32LittleEndian( buffer ) );
		}

		#endregion
	}
}
