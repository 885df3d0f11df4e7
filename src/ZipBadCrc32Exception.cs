#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// Represents a exception when dealing with zip bad crc checksum data.
	/// </summary>
	[Serializable]
	public class ZipBadCrc32Exception : ZipException
	{
		#region Private Fields

		/// <summary>
		/// Serialized under the key "_crc32". The deserializing constructor and GetObjectData must
		/// use the same key.
		/// </summary>
		private uint _crc32;

		#endregion

		#region Serialization Constructors

		/// <summary>
		/// Initializes a new instance of the ZipBadCrc32Exception class with serialized data.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		protected ZipBadCrc32Exception( SerializationInfo info, StreamingContext context ) : base( info, context ) { _crc32 = info.GetUInt32( "_crc32" ); }

		/// <summary>
		/// Initializes a new instance of the ZipBadCrc32Exception class with a specified error message, crc32 and a reference to the
		/// inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="crc32">The crc32 of the failed entry that produce the exception.</param>
		/// <param name="entry">The zip entry that throws the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public ZipBadCrc32Exception( uint crc32, ZipEntry entry, Exception inner ) : base( RS.GetResourceString( "Zip BadCrc32" ), entry, inner )
		{
			// Keeps the CRC value supplied by the caller, which Message reports.
			_crc32 = crc32;
		}

		/// <summary>
		/// Initializes a new instance of the ZipBadCrc32Exception class with a specified error message, crc32 and a reference to the
		/// inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="crc32">The crc32 of the failed entry that produce the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public ZipBadCrc32Exception( uint crc32, Exception inner ) : base( RS.GetResourceString( "Zip BadCrc32" ), inner ) { _crc32 = crc32; }
		#endregion

		#region Normal Constructors

		/// <summary>
		/// Initializes a new instance of the ZipBadCrc32Exception class with a specified error message and crc32.
		/// </summary>
		/// <param name="crc32">The crc32 of the failed entry that produce the exception.</param>
		/// <param name="entry">The zip entry that throws the exception.</param>
		public ZipBadCrc32Exception( uint crc32, ZipEntry entry ) : base( RS.GetResourceString( "Zip BadCrc32" ), entry ) { _crc32 = crc32; }

		/// <summary>
		/// Initializes a new instance of the ZipBadCrc32Exception class with a specified error message and crc32.
		/// </summary>
		/// <param name="crc32">The crc32 of the failed entry that produce the exception.</param>
		public ZipBadCrc32Exception( uint crc32 ) : base( RS.GetResourceString( "Zip BadCrc32" ) ) { _crc32 = crc32; }

		#endregion

		#region Properties

		/// <summary>
		/// Gets the crc of the entry that produce the exception.
		/// </summary>
		public uint CRC32 { get { return _crc32; } }

		/// <summary>
		/// Gets a message that adds the zip bad crc error message with the crc32 of the entry.
		/// </summary>
		public override string Message
		{
			get
			{
				// Uppercase hex without padding. Example: 31 shows as " 0x1F". It is appended
				// after the base message, which already ends with a period.
				return base.Message + " 0x" + _crc32.ToString( "X" );
			}
		}
		#endregion

		#region IPersistSerializationInfo Implementation

		/// <summary>
		/// Sets the SerializationInfo with information about the crc32 of the entry.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		[System.Security.Permissions.SecurityPermissionAttribute( System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true )]
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// Added before the base data is written. Only the key name matters to the
			// deserializing constructor.
			info.AddValue( "_crc32", _crc32 );
			base.GetObjectData( info, context );
		}
		#endregion
	}
}
