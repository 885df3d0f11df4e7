#region Using Directives

using System;
using System.Runtime.Serialization;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The exception that is thrown when a error occurs on zip stream.
	/// </summary>
	[Serializable]
	public class ZipException : Exception, ISerializable
	{
		#region Private Fields

		/// <summary>
		/// The entry is not serialized, so after deserialization Entry is always null.
		/// </summary>
		[NonSerialized]
		private ZipEntry _entry;

		#endregion

		#region Serialization Constructors

		/// <summary>
		/// Initializes a new instance of the ZipException class with serialized data.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		protected ZipException( SerializationInfo info, StreamingContext context ) : base( info, context ) { }

		/// <summary>
		/// Initializes a new instance of the ZipException class with a specified error message, entry and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="entry">The zip entry that throws the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public ZipException( string message, ZipEntry entry, Exception inner ) : base( message, inner ) { _entry = entry; }

		/// <summary>
		/// Initializes a new instance of the ZipException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
		public ZipException( string message, Exception inner ) : base( message, inner ) { _entry = null; }
		#endregion

		#region Normal Constructors
		/// <summary>
		/// Initializes a new instance of the ZipException class with a specified error message and entry.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="entry">The zip entry that throws the exception.</param>
		public ZipException( string message, ZipEntry entry ) : base( message ) { _entry = entry; }

		/// <summary>
		/// Initializes a new instance of the ZipException class with a specified error message.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		public ZipException( string message ) : base( message ) { _entry = null; }

		/// <summary>
		/// Initializes a new instance of the ZipException class.
		/// </summary>
		public ZipException() : base() { }
		#endregion

		#region Properties

		/// <summary>
		/// Gets the zip entry that was being processed when this exception was thrown.
		/// </summary>
		public ZipEntry Entry { get { return _entry; } }

		/// <summary>
		/// Gets a message that combines the inner exception message with the error message.
		/// </summary>
		public override string Message
		{
			get
			{
				// Example: "Write failed" with an inner message "Disk full." reads "Write failed
				// Disk full."
				string msg = base.Message;

				if ( null != InnerException )
				{
					// Only the inner exception's own Message is added, so for a nested
					// ZipException that text already carries its inner message and final period.
					msg += ( " " + InnerException.Message );
				}

				// A period is added only when the text does not already end with one, so it is
				// never doubled.
				if ( !msg.EndsWith( "." ) ) { msg = msg + "."; }

				return msg;
			}
		}

		#endregion

		#region IPersistSerializationInfo Implementation
		/// <summary>
		/// Sets the SerializationInfo with information about the exception.
		/// </summary>
		/// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
		[System.Security.Permissions.SecurityPermissionAttribute( System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true )]
		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// Writes no extra values of its own, because the entry field is not serialized.
			base.GetObjectData( info, context );
		}
		#endregion
	}
}
