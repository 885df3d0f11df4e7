#region Using Directives

using System;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// Occurs when an zip action fails or an exception. Recover from fails by setting ZipRecoveryAction.
	/// </summary>
	/// <example>
	/// <code>
	/// <![CDATA[
	///     private void _zipArchive_Fail( object sender, ZipFailEventArgs e )
	///     { e.RecoveryAction = MivoTix.Compression.ZipRecoveryAction.Ignore; }
	/// ]]>
	/// </code>
	/// <code lang="VB.NET">
	/// <![CDATA[
	///     Private Sub _zipArchive_Fail( ByVal sender As Object, ByVal e As ZipFailEventArgs )
	///         e.RecoveryAction = ZipRecoveryAction.Ignore
	///     End Sub
	/// ]]>
	/// </code>
	/// </example>
	public class ZipFailEventArgs : EventArgs
	{
		#region Private Fields

		private ZipEntry _entry;
		private ZipRecoveryAction _recoveryAction;
		private Exception _exception;
		private bool _throwException;

		#endregion

		#region Constructor
		public ZipFailEventArgs( ZipEntry entry, Exception e )
		{
			_entry = entry;
			// Abort stays the default unless a handler picks another recovery action.
			_recoveryAction = ZipRecoveryAction.Abort;
			_exception = e;
			// False by default, so the caller does not rethrow the exception unless a handler asks
			// for it.
			_throwException = false;
		}
		#endregion

		#region Public Properties

		/// <summary>Gets the zip entry for which the action has failed</summary>
		public ZipEntry Entry { get { return _entry; } }

		/// <summary>Gets the cause of the zip action failed</summary>
		public Exception Exception { get { return _exception; } }

		/// <summary>Action to take to recover from the zip error</summary>
		public ZipRecoveryAction RecoveryAction { get { return _recoveryAction; } set { _recoveryAction = value; } }

		/// <summary>The exception has to be thrown by the caller or not.</summary>
		public bool ThrowException { get { return _throwException; } set { _throwException = value; } }

		#endregion
	}
}
