#region Using Directives

using System;
using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// The exception that ZStream throws when deflate data is damaged or compression fails.
	/// </summary>
	public class ZException : IOException
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ZException class with a specified error message and a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="inner">The exception that is the cause of the current exception.</param>
		public ZException( string message, Exception inner ) : base( message, inner ) { }

		#endregion
	}
}
