#region Using Directives

using System;
using System.IO;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// Occurs when the files of a directory are filtered for a zip action.
	/// </summary>
	public class ZipFilterEventArgs : EventArgs
	{
		#region Private Fields

		private string _directory;
		/// <summary>
		/// Handed back as the same array, so changes a handler makes to its elements are visible to
		/// the caller.
		/// </summary>
		private FileSystemInfo[] _files;
		private int _filesFound;
		private bool _cancel;

		#endregion

		#region Constructor
		public ZipFilterEventArgs( string directory, FileSystemInfo[] files, int found )
		{
			_directory = directory;
			_files = files;
			// The count as supplied by the caller; it is not checked against the array length.
			_filesFound = found;
			_cancel = false;
		}
		#endregion

		#region Public Properties

		/// <summary>Gets the name of the directory being filtered</summary>
		public string DirectoryName { get { return _directory; } }

		/// <summary>Gets the number of files found</summary>
		public int FilesFound { get { return _filesFound; } }

		/// <summary>Gets or sets whether the action should be cancelled</summary>
		public bool Cancel { get { return _cancel; } set { _cancel = value; } }

		#endregion

		#region Public Methods

		/// <summary>Gets the filtered files</summary>
		public FileSystemInfo[] GetFilteredFiles() { return _files; }

		#endregion
	}
}
