namespace MivoTix.Compression
{
	/// <summary>
	/// The CRC-32 checksum of zip archives: reflected polynomial 0xEDB88320, started from and
	/// finished with 0xFFFFFFFF.
	/// </summary>
	public class CRC32 : IChecksum
	{
		#region Private Fields

		private static readonly uint[] _table = CreateTable();

		/// <summary>The finished checksum of the bytes so far; 0 before any</summary>
		private uint _checksum;

		#endregion

		#region Public Properties

		/// <summary>Gets the checksum of the bytes added so far</summary>
		public uint Checksum { get { return _checksum; } }

		#endregion

		#region Public Methods

		/// <summary>Adds count bytes of the buffer, from offset on, to the checksum</summary>
		/// <returns>The checksum of all the bytes added so far</returns>
		public uint Update( byte[] buffer, int offset, int count )
		{
			uint crc = ~_checksum;
			for ( int i = offset; i < offset + count; i++ )
			{
				crc = _table[( crc ^ buffer[i] ) & 0xFF] ^ ( crc >> 8 );
			}
			_checksum = ~crc;
			return _checksum;
		}

		/// <summary>Adds the whole buffer to the checksum</summary>
		/// <returns>The checksum of all the bytes added so far</returns>
		public uint Update( byte[] buffer )
		{
			return Update( buffer, 0, buffer.Length );
		}

		/// <summary>Starts the checksum again</summary>
		public void Reset()
		{
			_checksum = 0;
		}

		#endregion

		#region Private Methods

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for ( uint n = 0; n < 256; n++ )
			{
				uint c = n;
				for ( int k = 0; k < 8; k++ )
				{
					c = ( ( c & 1 ) != 0 ) ? ( 0xEDB88320 ^ ( c >> 1 ) ) : ( c >> 1 );
				}
				table[n] = c;
			}
			return table;
		}

		#endregion
	}
}
