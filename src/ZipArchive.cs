/*
 * Reads, edits and writes a zip archive held in one stream, either a file opened by a constructor
 * or a stream supplied by the caller. Opening scans the local file headers from the start of the
 * stream to build the entry list, then searches backwards from the end for the
 * end-of-central-directory record and matches its central headers to those entries by name.
 * Entries lie back to back: additions go right after the last entry's data, removals shift every
 * later entry down, and the central directory is always written straight after the last entry
 * before the stream is cut to length. The public Add, Remove, ExtractTo and Test methods check
 * their arguments and the stream, then hand a list of entries to an internal loop that raises the
 * Fail event on each error and the Progress event after each item. After each edit, and when the
 * archive is disposed while writable, the central directory is rebuilt from the current entry
 * order.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.ComponentModel;

namespace MivoTix.Compression
{
	[DefaultEvent("Progress")]
	public partial class ZipArchive : IDisposable
	{
		//
		// Member variables
		private string _file;
		/// <summary>
		/// When true, ExtractToEntry creates a directory entry's folder if it is missing; when
		/// false, a missing folder is an error.
		/// </summary>
		private bool _buildTree;
		/// <summary>
		/// When true, ExtractToEntry replaces an existing target file with FileMode.Create;
		/// otherwise an existing file is an error.
		/// </summary>
		private bool _overwriteExisting;
		private string _archiveComment;
		/// <summary>
		/// Patterns separated by Path.PathSeparator, for example "*.txt;*.log", that pick the files
		/// taken from each folder when a directory is added recursively; empty means "*.*".
		/// </summary>
		private string _includeFilter;
		/// <summary>
		/// Patterns in the same form whose matches are taken out of the included files; empty
		/// excludes nothing.
		/// </summary>
		private string _excludeFilter;
		private CompressionLevel _defaultCompressionLevel;
		/// <summary>
		/// Selects how GetEntryName turns a disk path into an entry name: file name only, path
		/// relative to the added item's parent, or full path without its root.
		/// </summary>
		private ZipStoreFilePath _storeFilePaths;
		/// <summary>
		/// Set to null by Dispose; each public operation reads it into a local and throws
		/// ObjectDisposedException when it is null.
		/// </summary>
		private Stream _archiveStream;
		/// <summary>
		/// When true, every edit and every change to Comment rewrites the central directory at
		/// once. Initialize sets it to true, and OpenArchive sets it again when an
		/// end-of-central-directory record is found.
		/// </summary>
		private bool _hasCentralDirectory;

		//
		// CentralDirectory variables
		private ArrayList _fhCD;
		/// <summary>
		/// The order of this collection is the order of the data in the stream; its last entry's
		/// offset plus size marks where new data or the central directory goes.
		/// </summary>
		private ZipEntryCollection _zipEntries;

		//
		// Constructors
        public ZipArchive(string file, FileMode mode, FileAccess access, FileShare share)
		{
			// Initialize runs first so the entry collection and header list exist before
			// OpenArchive fills them.
			Initialize();
			try
			{
				// If the FileStream constructor throws, _archiveStream is still null and the catch
				// block has nothing to close.
				FileStream fileStream = new FileStream(file, mode, access, share);
				_file = file;
				_archiveStream = fileStream;
				OpenArchive(fileStream);
			}
			catch (Exception e)
			{
				// Any failure, including a missing file or bad data, is wrapped so callers see a
				// single exception type; the inner exception holds the cause. The file opened here
				// is closed first.
				if (null != _archiveStream) { _archiveStream.Close(); }
				throw new ZipException(RS.GetResourceString("Zip OpenFail"), e);
			}
		}

        public ZipArchive(string file, FileMode mode, FileAccess access)
		{
			Initialize();
			try
			{
				FileStream fileStream = new FileStream(file, mode, access);
				_file = file;
				_archiveStream = fileStream;
				OpenArchive(fileStream);
			}
			catch (Exception e)
			{
				if (null != _archiveStream) { _archiveStream.Close(); }
				throw new ZipException(RS.GetResourceString("Zip OpenFail"), e);
			}
		}

        public ZipArchive(string file, FileMode mode)
		{
			Initialize();
			try
			{
				FileStream fileStream = new FileStream(file, mode);
				_file = file;
				_archiveStream = fileStream;
				OpenArchive(fileStream);
			}
			catch (Exception e)
			{
				if (null != _archiveStream) { _archiveStream.Close(); }
				throw new ZipException(RS.GetResourceString("Zip OpenFail"), e);
			}
		}

		/// <summary>
		/// The caller's stream is kept as the archive stream, and a failed open does not close it
		/// here; Dispose or Close later writes the central directory into it if it is writable and
		/// then closes it.
		/// </summary>
		public ZipArchive(Stream stream)
		{
			// Initialize does not touch _archiveStream, so setting it before Initialize runs is
			// harmless.
			_archiveStream = stream;
			Initialize();
			try
			{
				OpenArchive(stream);
			}
			catch (Exception e)
			{
				// The original failure, such as a bad central directory, is kept as the inner
				// exception.
				throw new ZipException(RS.GetResourceString("Zip OpenFail"), e);
			}
		}

		//
		// Events
		//
		public event ZipProgressEventHandler Progress;

		/// <summary>
		/// Raised by the internal add, remove, extract and test loops after each item; a handler
		/// that sets Cancel stops the loop before the next item.
		/// </summary>
		protected virtual void OnZipProgress(ZipProgressEventArgs args)
		{
			Debug.Assert(null != args);
			if (null != Progress)
			{
				Progress(this, args);
			}
		}

		/// <summary>
		/// Raised by BuildFileList once for the root folder and once for each subfolder that yields
		/// files, with the running total of collected items.
		/// </summary>
		public event ZipFilterEventHandler Filter;

		/// <summary>
		/// Handlers see the folder's full name and the items it produced.
		/// </summary>
		protected virtual void OnZipFilter(ZipFilterEventArgs args)
		{
			Debug.Assert(null != args);
			if (null != Filter)
			{
				Filter(this, args);
			}
		}

		/// <summary>
		/// Raised once for each entry whose operation throws; the handler decides through
		/// ThrowException and RecoveryAction what the loop does next.
		/// </summary>
		public event ZipFailEventHandler Fail;

		/// <summary>
		/// With no handler attached, the event arguments keep their default ThrowException and
		/// RecoveryAction values.
		/// </summary>
		protected virtual void OnZipFail(ZipFailEventArgs args)
		{
			Debug.Assert(null != args);
			if (null != Fail)
			{
				Fail(this, args);
			}
		}

		public string Comment
		{
			get
			{
				return _archiveComment;
			}
			set
			{
				// The comment is stored in the end-of-central-directory record, so the whole
				// central directory is written again to save it.
				_archiveComment = value;
				if (_hasCentralDirectory)
				{
					Stream stream = _archiveStream;
					if (null == stream)
					{
						throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
					}
					WriteCentralDirectory(stream);
				}
			}
		}

		public ZipEntryCollection Entries
		{
			get
			{
				return _zipEntries;
			}
		}

		public bool BuildTree
		{
			get
			{
				return _buildTree;
			}
			set
			{
				_buildTree = value;
			}
		}

		public bool OverwriteExisting
		{
			get
			{
				return _overwriteExisting;
			}
			set
			{
				_overwriteExisting = value;
			}
		}

		public CompressionLevel DefaultCompressionLevel
		{
			get
			{
				return _defaultCompressionLevel;
			}
			set
			{
				_defaultCompressionLevel = value;
			}
		}

		public ZipStoreFilePath StoreFilePaths
		{
			get
			{
				return _storeFilePaths;
			}
			set
			{
				_storeFilePaths = value;
			}
		}

		public string IncludeFilter
		{
			get
			{
				return _includeFilter;
			}
			set
			{
				_includeFilter = value;
			}
		}

		public string ExcludeFilter
		{
			get
			{
				return _excludeFilter;
			}
			set
			{
				_excludeFilter = value;
			}
		}

		public bool HasCentralDirectory
		{
			get
			{
				return _hasCentralDirectory;
			}
			// Setting this to false only stops the rewrites after edits and comment changes;
			// Dispose still writes the central directory whenever the stream is writable.
			set
			{
				_hasCentralDirectory = value;
			}
		}

        public Stream ArchiveStream
        {
            get
            {
                return _archiveStream;
            }
        }

		//
		// Destructor
		private void Dispose(bool disposing)
		{
			Monitor.Enter(this);
			if (disposing && null != _archiveStream)
			{
				if (_archiveStream.CanWrite)
				{
					WriteCentralDirectory(_archiveStream);
				}
				_archiveStream.Close();
				_archiveStream = null;
			}
			Monitor.Exit(this);
		}

        //
        // Destructor
        public virtual void Dispose()
        {
            // Finalization is suppressed first, and the lock on this instance keeps two threads
            // from writing and closing at the same time.
            GC.SuppressFinalize(this);
            Monitor.Enter(this);
            try
            {
                // A second call finds the stream null and does nothing.
                if (null != _archiveStream)
                {
                    try
                    {
                        if (_archiveStream.CanWrite)
                        {
                            WriteCentralDirectory(_archiveStream);
                        }
                    }
                    finally
                    {
                        // Closed even when the central directory cannot be written.
                        _archiveStream.Close();
                        _archiveStream = null;
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

		//
		// Methods
        //

		//
		// Adding
		public int Add(string[] files, CompressionLevel level, bool recursive)
		{
			Debug.Assert(null != files);
			if (null == files)
			{
				throw new ArgumentNullException("files", RS.GetResourceString("Zip FilesNotNull"));
			}

			// A ZipEntry is built for every path before the stream is checked, so bad paths fail
			// before the archive is touched.
			int n = files.Length;
			ZipEntry[] zipEntries = new ZipEntry[n];
			{
				int i = 0;
				if (0 < n)
				{
					do
					{
						zipEntries[i] = new ZipEntry(this, files[i], level);
						i++;
					}
					while (i < n);
				}
			}

			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}
			// k is the collection index of the last entry that was added, or -1 when none was
			// added.
			int k = InternalAdd(stream, zipEntries, recursive);
			if (_hasCentralDirectory)
			{
				stream = _archiveStream;
				if (null == stream)
				{
					throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
				}
				WriteCentralDirectory(stream);
			}
			return k;
		}

		public int Add(string[] files, CompressionLevel level)
		{
			return Add(files, level, false);
		}

		public int Add(string[] files, bool recursive)
		{
			return Add(files, _defaultCompressionLevel, recursive);
		}

		public int Add(string[] files)
		{
			return Add(files, _defaultCompressionLevel, false);
		}

		public int Add(string file, CompressionLevel level, bool recursive)
		{
			Debug.Assert(null != file);
			if (null == file)
			{
				throw new ArgumentNullException("file", RS.GetResourceString("Zip FileNotNull"));
			}

			ZipEntry[] zipEntries = new ZipEntry[1];
			zipEntries[0] = new ZipEntry(this, file, level);

			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}
			int i = InternalAdd(stream, zipEntries, recursive);
			// Update does the same central-directory rewrite as the array overload does inline.
			Update();
			return i;
		}

		public int Add(string file, CompressionLevel level)
		{
			return Add(file, level, false);
		}

		public int Add(string file, bool recursive)
		{
			return Add(file, _defaultCompressionLevel, recursive);
		}

		public int Add(string file)
		{
			return Add(file, _defaultCompressionLevel, false);
		}

		//
		// Removing
		public void Remove(string[] files, bool recursive)
		{
			Debug.Assert(null != files);
			if (null == files)
			{
				throw new ArgumentNullException("files", RS.GetResourceString("Zip FilesNotNull"));
			}

			int n = files.Length;
			ZipEntry[] zipEntries = new ZipEntry[n];
			{
				int i = 0;
				if (0 < n)
				{
					do
					{
						// Every name is looked up before anything is removed, so one unknown name
						// throws and leaves the archive unchanged.
						int j = _zipEntries.IndexOf(files[i]);
						if (-1 == j)
						{
							throw new ZipException(RS.GetResourceString("Zip EntryNotFound"));
						}
						zipEntries[i] = _zipEntries[j];
						i++;
					}
					while (i < n);
				}
			}

			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}
			InternalRemove(stream, zipEntries, recursive);
			if (_hasCentralDirectory)
			{
				stream = _archiveStream;
				if (null == stream)
				{
					throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
				}
				WriteCentralDirectory(stream);
			}
		}

		public void Remove(string[] files)
		{
			Remove(files, false);
		}

		public void Remove(string file, bool recursive)
		{
			Debug.Assert(null != file);
			if (null == file)
			{
				throw new ArgumentNullException("file", RS.GetResourceString("Zip FileNotNull"));
			}

			int i = _zipEntries.IndexOf(file);
			if (-1 == i)
			{
				throw new ZipException(RS.GetResourceString("Zip EntryNotFound"));
			}

			ZipEntry[] zipEntries = new ZipEntry[1];
			zipEntries[0] = _zipEntries[i];

			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}
			InternalRemove(stream, zipEntries, recursive);
			Update();
		}

		public void Remove(string file)
		{
			Remove(file, false);
		}

		//
		// Extracting
		public void ExtractTo(string path, string file, bool recursive)
		{
			Debug.Assert(null != path);
			if (null == path)
			{
				throw new ArgumentNullException("path", RS.GetResourceString("Zip PathNotNull"));
			}
			Debug.Assert(null != file);
			if (null == file)
			{
				throw new ArgumentNullException("file", RS.GetResourceString("Zip FileNotNull"));
			}

			int i = _zipEntries.IndexOf(file);
			if (i == -1)
			{
				throw new ZipException(RS.GetResourceString("Zip EntryNotFound"));
			}
			ZipEntry entry = _zipEntries[i];

			// GetArchiveStream performs the disposed check that the other overloads write out
			// inline.
			InternalExtractTo(GetArchiveStream(), entry, path, recursive);
		}

		public void ExtractTo(string path, string file)
		{
			ExtractTo(path, file, false);
		}

		public void ExtractTo(string path)
		{
			Debug.Assert(null != path);
			if (null == path)
			{
				throw new ArgumentNullException("path", RS.GetResourceString("Zip PathNotNull"));
			}

			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}
			// A null entry with recursive set makes InternalExtractTo take every entry in the
			// archive, because GetChildrensOf(null) returns the whole list.
			InternalExtractTo(stream, null, path, true);
		}

		//
		// Testing

		public bool Test(string file, bool recursive)
		{
			Debug.Assert(null != file);
			if (null == file)
			{
				throw new ArgumentNullException("file", RS.GetResourceString("Zip FileNotNull"));
			}

			int i = _zipEntries.IndexOf(file);
			if (i == -1)
			{
				throw new ZipException(RS.GetResourceString("Zip EntryNotFound"));
			}
			ZipEntry entry = _zipEntries[i];

			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}

			return InternalTest(stream, entry, recursive);
		}

		public bool Test(string file)
		{
			return Test(file, false);
		}

		public bool Test()
		{
			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}

			// As in ExtractTo(path), a null entry with recursive set tests every entry in the
			// archive.
			return InternalTest(stream, null, true);
		}

		//
		// Closing
		public void Close()
		{
			Dispose();
		}

		//
		// Internals
		//

		internal Stream GetArchiveStream()
		{
			Stream stream = _archiveStream;
			if (null == stream)
			{
				throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
			}
			return stream;
		}

		//
		// Main Functions
		internal int InternalAdd(Stream stream, ZipEntry[] entries, bool recursive)
		{
			// Expands each requested entry into a list, with a directory's files and subfolders
			// when recursive is set. Each item is then written and appended in turn, with failure
			// and progress handling on each one. The return value is the collection index of the
			// last entry appended, or -1.
			Debug.Assert(null != stream);
			Debug.Assert(null != entries);

			//
			// Building files master list
			int zipEntriesCount = -1;
			ArrayList zipEntriesToAdd = new ArrayList();
			{
				int i = 0;
				if (0 < entries.Length)
				{
					do
					{
						ZipEntry zipEntry = entries[i];
						if (null != zipEntry)
						{
							//
							// ROOT folder
							string rootPath;
							// For a directory the root is its parent, so the directory's own name
							// begins every entry name: adding C:\data\docs gives "docs" and
							// "docs/a.txt". A drive root has no parent, so its name reduces to ""
							// and it is skipped.
							if (zipEntry.IsDirectory)
							{
								DirectoryInfo directoryEntry = new DirectoryInfo(zipEntry.FullPath);
								if (null != directoryEntry.Parent)
								{
									rootPath = directoryEntry.Parent.FullName;
								}
								else
								{
									rootPath = directoryEntry.FullName;
								}

								if (recursive)
								{
									// BuildFileList applies IncludeFilter and ExcludeFilter and
									// lists each non-empty subfolder before its files.
									ArrayList directoryEntries = BuildFileList(zipEntry.FullPath);
									{
										int j = 0;
										if (0 < directoryEntries.Count)
										{
											do
											{
												FileSystemInfo info = (FileSystemInfo)directoryEntries[j];
												// Children always use DefaultCompressionLevel, not
												// the level passed with the parent entry.
												ZipEntry childsZipEntry = new ZipEntry(this, info.FullName, _defaultCompressionLevel);
												childsZipEntry.FileName = GetEntryName(childsZipEntry.FullPath, rootPath);
												// An empty name means GetEntryName had nothing left
												// after stripping, and such items are left out.
												if (childsZipEntry.FileName.Length > 0)
												{
													zipEntriesToAdd.Add(childsZipEntry);
												}
												j++;
											}
											while (j < directoryEntries.Count);
										}
									}
								}
							}
							else
							{
								// For a plain file the root is its own folder, so with
								// StoreRelativePath only the file name is kept.
								rootPath = Path.GetDirectoryName(zipEntry.FullPath);
							}

							zipEntry.FileName = GetEntryName(zipEntry.FullPath, rootPath);
							if (zipEntry.FileName.Length > 0)
							{
								// Inserting at the front places each requested entry ahead of the
								// children appended above it. For inputs A (a folder holding a1
								// and a2) and then B, the list becomes [B, A, a1, a2].
								zipEntriesToAdd.Insert(0, zipEntry);
							}
						}
						i++;
					}
					while (i < entries.Length);
				}
			}

			//
			// Detecting Duplicate
			ArrayList zipFileEntries = _zipEntries.GetZipEntries();
			// Entries are added straight into this list, which the collection hands out.
			Debug.Assert(null != zipFileEntries);

			int j1;
			for (j1 = 0; j1 < zipEntriesToAdd.Count; )
			{
				ZipEntry entry = (ZipEntry)zipEntriesToAdd[j1];
				try
				{
					// AddEntry places the data after the collection's current last entry, so the
					// entry must be appended only after it is written; a throw leaves it out of
					// the collection.
					AddEntry(stream, entry);
					zipEntriesCount = zipFileEntries.Add(entry);
				}
				catch (Exception e)
				{
					ZipException zipException = new ZipException(RS.GetResourceString("Zip AddFail"), entry, e);

					ZipFailEventArgs args = new ZipFailEventArgs(entry, zipException);
					OnZipFail(args);
					// The handler may have changed these arguments, so they are read back after
					// the event.
					ZipRecoveryAction recoveryAction = args.RecoveryAction;

					// ThrowException takes priority over any recovery action.
					if (args.ThrowException)
					{
						throw zipException;
					}

					//
					// Honoring the recovery action
					if (ZipRecoveryAction.Abort == recoveryAction)
					{
						// Abort stops the loop and returns the index of the last entry added so
						// far.
						break;
					}
					else
					if (ZipRecoveryAction.Ignore != recoveryAction)
					{
						// Any action other than Abort or Ignore leaves j1 as it is, so the same
						// entry is tried again; Ignore falls through to the progress step and
						// moves on.
						continue;
					}
				}

				//
				// Progress Event
				int added = j1 + 1;
				// Progress reports a one-based position, for example 3 of 10 after the third item.
				ZipProgressEventArgs eventArgs = new ZipProgressEventArgs(entry, added, zipEntriesToAdd.Count);
				OnZipProgress(eventArgs);
				if (eventArgs.Cancel)
				{
					break;
				}
				j1 = added;
			}
			return zipEntriesCount;
		}

		/// <summary>
		/// Collects the entries to delete, with the children of directories when recursive is set,
		/// then removes each from the stream and from the collection. Failures and progress are
		/// handled the same way as in InternalAdd.
		/// </summary>
		internal void InternalRemove(Stream stream, ZipEntry[] entries, bool recursive)
		{
			Debug.Assert(null != stream);
			Debug.Assert(null != entries);

			ArrayList zipEntries = _zipEntries.GetZipEntries();
			Debug.Assert(null != zipEntries);

			ArrayList removeZipEntries = new ArrayList();
			{
				int i = 0;
				if (0 < entries.Length)
				{
					do
					{
						ZipEntry zipEntry = entries[i];
						if (null != zipEntry)
						{
							// Every entry must already be in the collection; an unknown one throws
							// before any bytes are moved.
							if (_zipEntries.IndexOf(zipEntry) == -1)
							{
								throw new ZipException(RS.GetResourceString("Zip EntryNotFound"));
							}
							removeZipEntries.Add(zipEntry);
							if (recursive)
							{
								// Children are the entries whose names start with the directory's
								// name, as chosen by GetChildrensOf.
								removeZipEntries.AddRange(GetChildrensOf(zipEntry));
							}
						}
						i++;
					}
					while (i < entries.Length);
				}
			}

			int j;
			for (j = 0; j < removeZipEntries.Count; )
			{
				ZipEntry zipEntry = (ZipEntry)removeZipEntries[j];
				try
				{
					// RemoveEntry looks the entry up by its index in the collection, so it must
					// run before the entry is taken out of the list.
					RemoveEntry(stream, zipEntry);
					zipEntries.Remove(zipEntry);
				}
				catch (Exception e)
				{
					ZipException zipException = new ZipException(RS.GetResourceString("Zip RemoveFail"), zipEntry, e);

					ZipFailEventArgs args = new ZipFailEventArgs(zipEntry, zipException);
					OnZipFail(args);
					ZipRecoveryAction recoveryAction = args.RecoveryAction;

					if (args.ThrowException)
					{
						throw zipException;
					}

					//
					// Honoring the recovery action
					if (ZipRecoveryAction.Abort == recoveryAction)
					{
						break;
					}
					else
					if (ZipRecoveryAction.Ignore != recoveryAction)
					{
						// As in InternalAdd, this retries the same entry without advancing j.
						continue;
					}
				}

				//
				// Progress Event
				int removed = j + 1;
				ZipProgressEventArgs eventArgs = new ZipProgressEventArgs(zipEntry, removed, removeZipEntries.Count);
				OnZipProgress(eventArgs);
				if (eventArgs.Cancel)
				{
					break;
				}
				j = removed;
			}
		}

		/// <summary>
		/// Writes the given entry, and its children when recursive is set, under destination. A
		/// null entry with recursive set means the whole archive; a null entry without it extracts
		/// nothing.
		/// </summary>
		internal void InternalExtractTo(Stream stream, ZipEntry entry, string destination, bool recursive)
		{
			Debug.Assert(null != stream);
			Debug.Assert(null != destination);

			ArrayList zipEntries = _zipEntries.GetZipEntries();
			Debug.Assert(null != zipEntries);

			//
			// Building files master list
			ArrayList zipEntriesToExtract = new ArrayList();
			if (null != entry)
			{
				zipEntriesToExtract.Add(entry);
			}
			if (recursive)
			{
				// For a non-directory entry this adds nothing, because GetChildrensOf returns an
				// empty list.
				zipEntriesToExtract.AddRange(GetChildrensOf(entry));
			}

			int j;
			for (j = 0; j < zipEntriesToExtract.Count; )
			{
				ZipEntry zipEntry = (ZipEntry)zipEntriesToExtract[j];
				try
				{
					ExtractToEntry(stream, zipEntry, destination);
				}
				catch (Exception e)
				{
					ZipException zipException = new ZipException(RS.GetResourceString("Zip ExtractToFail"), zipEntry, e);

					ZipFailEventArgs args = new ZipFailEventArgs(zipEntry, zipException);
					OnZipFail(args);
					ZipRecoveryAction recoveryAction = args.RecoveryAction;

					if (args.ThrowException)
					{
						throw zipException;
					}

					//
					// Honoring the recovery action
					if (ZipRecoveryAction.Abort == recoveryAction)
					{
						break;
					}
					else
					if (ZipRecoveryAction.Ignore != recoveryAction)
					{
						// Retries the same entry, as in the other loops.
						continue;
					}
				}

				//
				// Progress Event
				int extracted = j + 1;
				ZipProgressEventArgs eventArgs = new ZipProgressEventArgs(zipEntry, extracted, zipEntriesToExtract.Count);
				OnZipProgress(eventArgs);
				if (eventArgs.Cancel)
				{
					break;
				}
				j = extracted;
			}
		}

		/// <summary>
		/// Returns true only when every entry checked passed its CRC check. Any failure makes the
		/// result false, even when the Fail handler chose to go on.
		/// </summary>
		internal bool InternalTest(Stream stream, ZipEntry entry, bool recursive)
		{
			Debug.Assert(null != stream);

			ArrayList zipEntriesToTest = new ArrayList();
			if (null != entry)
			{
				zipEntriesToTest.Add(entry);
			}
			if (recursive)
			{
				zipEntriesToTest.AddRange(GetChildrensOf(entry));
			}

			// The result stays true when the list is empty, for example for a null entry without
			// recursive set.
			bool results = true;
			{
				int i = 0;
				if (0 < zipEntriesToTest.Count)
				{
					do
					{
						ZipEntry zipEntry = (ZipEntry)zipEntriesToTest[i];
						try
						{
							TestEntry(stream, zipEntry);
						}
						catch (Exception e)
						{
							// Set before the Fail event, so recovering from a failed check does
							// not bring the result back to true.
							results = false;

							ZipException zipException = new ZipException(RS.GetResourceString("Zip TestFail"), zipEntry, e);

							ZipFailEventArgs args = new ZipFailEventArgs(zipEntry, zipException);
							OnZipFail(args);
							ZipRecoveryAction recoveryAction = args.RecoveryAction;

							if (args.ThrowException)
							{
								throw zipException;
							}

							//
							// Honoring the recovery action
							if (ZipRecoveryAction.Abort == recoveryAction)
							{
								break;
							}
							else
							if (ZipRecoveryAction.Ignore != recoveryAction)
							{
								// i is not advanced, so the same entry is tested again.
								continue;
							}
						}

						//
						// Progress Event
						ZipProgressEventArgs eventArgs = new ZipProgressEventArgs(zipEntry, i + 1, zipEntriesToTest.Count);
						OnZipProgress(eventArgs);
						if (eventArgs.Cancel)
						{
							break;
						}
						// i advances only after a pass, an ignored failure and an uncancelled
						// progress event.
						i++;
					}
					while (i < zipEntriesToTest.Count);
				}
			}
			return results;
		}

		/// <summary>
		/// Rewrites the central directory after an edit, but only while HasCentralDirectory is
		/// true.
		/// </summary>
		internal void Update()
		{
			if (_hasCentralDirectory)
			{
				Stream stream = _archiveStream;
				if (null == stream)
				{
					throw new ObjectDisposedException(RS.GetResourceString("Zip StreamNotNull"));
				}
				WriteCentralDirectory(stream);
			}
		}

		//
		// Private functions
		//
		private void Initialize()
		{
			// Gives the defaults used before any archive is read: empty comment and filters,
			// Normal compression, relative paths, no folder building and no overwriting.
			_archiveComment = "";
			_buildTree = false;
			_overwriteExisting = false;
			_defaultCompressionLevel = CompressionLevel.Normal;
			_storeFilePaths = ZipStoreFilePath.StoreRelativePath;
			_includeFilter = "";
			_excludeFilter = "";

			// A fresh ZipEntryCollection and an empty central header list make both constructors
			// start from the same state.
			_hasCentralDirectory = true;
			_zipEntries = new ZipEntryCollection(this);
			_fhCD = new ArrayList();
		}

		/// <summary>
		/// Builds the entry list from an existing stream. An empty stream is treated as a new
		/// archive with no entries.
		/// </summary>
		private void OpenArchive(Stream stream)
		{
			Debug.Assert(null != stream);
			if (null == stream)
			{
				throw new ArgumentNullException("stream", RS.GetResourceString("Zip StreamNotNull"));
			}

			//
			// If it's an empty stream then no archive yet
			if (stream.Length != 0)
			{
				// Entries found while scanning are appended to the collection's list, in the order
				// they appear in the stream.
				ArrayList zipFileEntries = _zipEntries.GetZipEntries();

				//
				// Find the first LFH
				if (LocalFileHeader.HasValidSignature(stream))
				{
					// Each local header is followed by its data. Seeking to the entry's offset
					// plus its stored size lands on the next header, and the scan stops at the
					// first position that has no local header signature.
					ZipEntry zipEntry;
					do
					{
						zipEntry = new ZipEntry(stream);
						zipEntry.SetArchive(this);
						zipFileEntries.Add(zipEntry);
						// ArchiveFileSize must cover the header and its data for this seek to
						// reach the next record.
						stream.Seek(zipEntry.ArchiveFileOffset + zipEntry.ArchiveFileSize, SeekOrigin.Begin);
					} while (LocalFileHeader.HasValidSignature(stream));
				}

				//
				// Seek to the first CENTRALDIRECTORYFILEHEADER's FH record
				#region CentralDirectoryHeader
				long fhCDOffset = SearchEndOfCentralDirectory(stream);
				if (0 != fhCDOffset)
				{
					_hasCentralDirectory = true;
					stream.Seek(fhCDOffset, SeekOrigin.Begin);
					ReadCentralDirectory(stream);
					int i;
					for (i = 0; i < _fhCD.Count; i++)
					{
						CentralFileHeader ccFH = (CentralFileHeader)_fhCD[i];
						// The lookup is by name, so the central directory may list the entries in
						// another order than the local headers.
						int j = _zipEntries.IndexOf(ccFH.FileName);
						if (j != -1)
						{
							ZipEntry zipEntry = _zipEntries[j];
							zipEntry.SetComment(ccFH.FileComment);
							ccFH.Entry = zipEntry;
						}
						else
						{
							// A central header whose name matched no scanned entry becomes an
							// entry built from the central header alone.
							ZipEntry zipEntry = new ZipEntry(this, ccFH);
							ccFH.Entry = zipEntry;
							zipFileEntries.Add(zipEntry);
						}
					}
				}
				else
				{
					// With no end-of-central-directory record, a central header is made for each
					// scanned entry so that _fhCD lines up with the collection.
					int i;
					for (i = 0; i < zipFileEntries.Count; i++)
					{
						CentralFileHeader ccFH = new CentralFileHeader((ZipEntry)zipFileEntries[i]);
						_fhCD.Add(ccFH);
					}
				}
				#endregion
				// A mismatch means the central directory named entries in a way the local headers
				// could not account for, and the archive is rejected.
				if (_hasCentralDirectory && zipFileEntries.Count != _fhCD.Count)
				{
					throw new ZipException(RS.GetResourceString("Zip BadArchive"));
				}
			}
		}

		/// <summary>
		/// Turns a disk path into the stored entry name. With root C:\data and file
		/// C:\data\docs\a.txt, StoreRelativePath gives "docs/a.txt", DoNotStorePath gives "a.txt",
		/// and StoreFullPath gives "data/docs/a.txt" once the drive root is dropped.
		/// </summary>
		private string GetEntryName(string file, string root)
		{
			Debug.Assert(null != file);
			Debug.Assert(null != root);

			if (null != file && 0 != file.Length)
			{
				if (null == root)
				{
					// Returns the path unchanged when no root is given.
					return file;
				}

				//
				// Make sure to add the directory separator character if missing for the stripping logic below
				if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					// The trailing separator keeps C:\data from stripping the front of
					// C:\database\x.
					root = root + Path.DirectorySeparatorChar;
				}

				string entryName = file;
				switch (_storeFilePaths)
				{
					case ZipStoreFilePath.DoNotStorePath:
					{
						// Only the last component is kept, so files with the same name in
						// different folders end up with the same entry name.
						entryName = Path.GetFileName(entryName);
						break;
					}
					case ZipStoreFilePath.StoreRelativePath:
					{
						// Check for root occurrence at start of file and remove it
						if (entryName.StartsWith(root))
						{
							// A path equal to the root is left whole here and then reduced to ""
							// by the rooted-path step below.
							if(entryName.Length > root.Length)
								entryName = entryName.Remove(0, root.Length);
						}
						break;
					}
					case ZipStoreFilePath.StoreFullPath:
					{
						// Relative input is resolved against the current directory before the root
						// is dropped.
						entryName = Path.GetFullPath(entryName);
						break;
					}
				}

				//
				// Drop the root (or anything else) if entry is prefixed with '\'
				if (Path.IsPathRooted(entryName))
				{
					// Removes the drive or leading separator, so stored names are never rooted.
					string entryRoot = Path.GetPathRoot(entryName);
					entryName = entryName.Remove(0, entryRoot.Length);
				}
				// Stored names use the alternate separator, which is the forward slash on Windows.
				entryName = entryName.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

				return entryName;
			}
			// A null or empty path gives "", which the callers treat as "skip this item".
			return "";
		}

		/// <summary>
		/// A null entry gives the collection's full list, and a file entry gives an empty list. A
		/// directory entry gives every other entry whose name starts with the directory's name, in
		/// collection order.
		/// </summary>
		private ArrayList GetChildrensOf(ZipEntry entry)
		{
			ArrayList zipFileEntries = _zipEntries.GetZipEntries();
			if (null != entry)
			{
				//
				// Dealing with the entire tree and subfolder
				ArrayList unsortedEntries = zipFileEntries;
				zipFileEntries = new ArrayList();

				// Files have no children.
				if (!entry.IsDirectory)
				{
					return zipFileEntries;
				}

				int i;
				for (i = 0; i < unsortedEntries.Count; i++)
				{
					ZipEntry zipEntry = (ZipEntry)unsortedEntries[i];
					// The directory's own entry is left out so it is not handled twice.
					if (zipEntry.FileName.StartsWith(entry.FileName) && zipEntry.FileName != entry.FileName)
					{
						zipFileEntries.Add(zipEntry);
					}
				}
			}
			return zipFileEntries;
		}

		/// <summary>
		/// Looks for the end-of-central-directory signature within the last 65,535 bytes of the
		/// stream, or the whole stream if it is shorter. Returns the record's absolute offset, or 0
		/// when nothing is found or a read fails.
		/// </summary>
		private long SearchEndOfCentralDirectory(Stream stream)
		{
			Debug.Assert(null != stream);
			if (null == stream)
			{
				throw new ArgumentNullException("stream", RS.GetResourceString("Zip StreamNotNull"));
			}

			// The offset of the Central Directory
			long fhCDOffset = 0;

			// Seeking to the end does not change the search, which works from Length and seeks
			// again before each read.
			stream.Seek(0, SeekOrigin.End);
			long streamEnd = stream.Length;

			// The search window is capped at ushort.MaxValue bytes back from the end.
			long searchMaximumBackwards = ushort.MaxValue;
			if (ushort.MaxValue > streamEnd)
			{
				searchMaximumBackwards = streamEnd;
			}

			// Each read covers 1028 bytes, but the window moves back only 1024 bytes each time, so
			// consecutive reads overlap by 4 bytes and a signature that crosses a boundary is
			// still seen.
			int posStop = 1024 + 4;
			byte[] buffer = new byte[posStop];
			long posHere;
			long pos = 4;
			if (pos < searchMaximumBackwards)
			{
				do
				{
					// pos is the distance from the end to the start of this read. The first pass
					// reads the last 1028 bytes, the second starts 2052 bytes from the end, and
					// the last pass is clamped at the search limit.
					long posRead = pos + 1024;
					if (posRead > searchMaximumBackwards)
					{
						pos = searchMaximumBackwards;
					}
					else
					{
						pos = posRead;
					}
					// For a 100-byte stream the limit is 100, so a single pass reads bytes 0 to
					// 99.
					posHere = streamEnd - pos;
					int bytesToRead = (int)(streamEnd - posHere);
					if (posStop < bytesToRead)
					{
						bytesToRead = posStop;
					}
					//
					// Read as much as we can, chances are it's likely found it below
					if (stream.Seek(posHere, SeekOrigin.Begin) != posHere || stream.Read(buffer, 0, bytesToRead) != bytesToRead)
					{
						// A short read or failed seek ends the search with whatever has been found
						// so far, which is 0.
						break;
					}

					//
					// search backwards for end of central dir signature
					int i = bytesToRead - 3;
					// The scan starts at bytesToRead - 4, the last index where a full 4-byte
					// signature fits, and works down to index 0, so the match nearest the end
					// wins.
					bool found = false;
					if (i > 0)
					{
						do
						{
							i--;
							// The four bytes are put together little-endian, the byte order of zip
							// records.
							if ((buffer[i]
								| (buffer[i + 1] << 8)
								| (buffer[i + 2] << 16)
								| (buffer[i + 3] << 24)) == EndOfCentralDirectory.Signature)
							{
								found = true;
								break;
							}
						} while (i > 0);
					}

					if (found)
					{
						// The buffer index is turned into an absolute stream position.
						fhCDOffset = i + posHere;
						// A match at offset 0 cannot be told apart from "not found", so the search
						// goes on.
						if (fhCDOffset != 0)
						{
							break;
						}
					}
				} while (pos < searchMaximumBackwards);
			}
			return fhCDOffset;
		}

		/// <summary>
		/// Reads the end-of-central-directory record at the current position, then reads that many
		/// central headers from the directory's offset, replacing _fhCD. Only IOException is
		/// wrapped, so the multi-disk ZipException passes through unchanged.
		/// </summary>
		private void ReadCentralDirectory(Stream stream)
		{
			Debug.Assert(null != stream);
			if (null == stream)
			{
				throw new ArgumentNullException("stream", RS.GetResourceString("Zip StreamNotNull"));
			}

			try
			{
				EndOfCentralDirectory ccEOCD = new EndOfCentralDirectory();
				ccEOCD.Read(stream);
				// The archive comment is taken from this record, so opening a file also loads
				// Comment.
				_archiveComment = ccEOCD.ArchiveComment;

				// A non-zero disk number means a spanned archive, which is rejected.
				if (ccEOCD.DiskNumber != 0)
				{
					throw new ZipException(RS.GetResourceString("Zip NoSpan"));
				}

				stream.Seek(ccEOCD.OffsetCD, SeekOrigin.Begin);
				// The record's entry count for this disk sets how many headers are read.
				_fhCD = new ArrayList(ccEOCD.ThisDiskEntriesCD);
				int i = 0;
				while (i < ccEOCD.ThisDiskEntriesCD)
				{
					CentralFileHeader ccFH = new CentralFileHeader();
					ccFH.Read(stream);
					_fhCD.Add(ccFH);
					i++;
				}
			}
			catch (IOException e)
			{
				throw new ZipException(RS.GetResourceString("Zip ReadCDFail"), e);
			}
		}

		/// <summary>
		/// Writes one central header for each entry in collection order, followed by the
		/// end-of-central-directory record, then truncates the stream so nothing stale follows. Any
		/// failure is wrapped in a ZipException.
		/// </summary>
		private void WriteCentralDirectory(Stream stream)
		{
			Debug.Assert(null != stream);
			try
			{
				long posCDStart = 0;
				int zipEntriesCount = _zipEntries.Count;

				_fhCD = new ArrayList(zipEntriesCount);
				if (zipEntriesCount > 0)
				{
					ZipEntry lastEntry = _zipEntries[zipEntriesCount - 1];
					// The directory starts right after the last entry's data, overwriting any old
					// directory. With no entries it starts at 0.
					posCDStart = lastEntry.ArchiveFileOffset + lastEntry.ArchiveFileSize;
				}
				stream.Seek(posCDStart, SeekOrigin.Begin);
				int i = 0;
				while (i < zipEntriesCount)
				{
					CentralFileHeader ccFH = new CentralFileHeader(_zipEntries[i]);
					ccFH.Write(stream);
					_fhCD.Add(ccFH);
					i++;
				}

				// The directory's size is the number of bytes the headers just took.
				long sizeCD = stream.Position - posCDStart;
				EndOfCentralDirectory ccEOCD = new EndOfCentralDirectory();
				#region End Of Central Directory
				ccEOCD.ArchiveComment = _archiveComment;
				ccEOCD.DiskNumber = 0;
				ccEOCD.DiskNumberStartCD = 0;
				// The entry counts are stored as 16-bit values, and the size and offset below as
				// 32-bit values.
				ushort numEntries = (ushort)zipEntriesCount;
				ccEOCD.ThisDiskEntriesCD = numEntries;
				ccEOCD.TotalEntriesCD = numEntries;
				ccEOCD.SizeCD = (uint)sizeCD;
				ccEOCD.OffsetCD = (uint)posCDStart;
				ccEOCD.Write(stream);
				#endregion
				// Cuts off whatever a longer old directory or comment left past the new end
				// record.
				stream.SetLength(stream.Position);
			}
			catch (Exception e)
			{
				throw new ZipException(RS.GetResourceString("Zip WriteCDFail"), e);
			}
		}

		/// <summary>
		/// Writes the entry's local header and data after the collection's current last entry and
		/// appends a matching central header. Returns that header's index in _fhCD.
		/// </summary>
		private int AddEntry(Stream stream, ZipEntry entry)
		{
			Debug.Assert(null != stream);
			Debug.Assert(null != entry);

			///
			/// Write the record first
			entry.SetArchive(this);

			// For example, if the last entry starts at 100 and takes 250 bytes, the new entry is
			// written at 350. An empty archive starts at 0.
			long fhOffset = 0;
			int zipEntriesCount = _zipEntries.Count;
			if (zipEntriesCount > 0)
			{
				ZipEntry lastEntry = _zipEntries[zipEntriesCount - 1];
				fhOffset = lastEntry.ArchiveFileOffset + lastEntry.ArchiveFileSize;
			}

			try
			{
				stream.Seek(fhOffset, SeekOrigin.Begin);
				// The offset is recorded before WriteTo, so the entry knows where its header
				// starts.
				entry.SetArchiveFileOffset(stream.Position);
				entry.WriteTo(stream);
			}
			catch (IOException e)
			{
				throw new ZipException(RS.GetResourceString("Zip AddError"), e);
			}

			///
			/// Append file to the master list
			#region FileHeader
			CentralFileHeader ccFH = new CentralFileHeader(entry);
			// The central header is built after WriteTo, so it reflects what was written.
			return _fhCD.Add(ccFH);
			#endregion
		}

		private void ExtractToEntry(Stream stream, ZipEntry entry, string path)
		{
			Debug.Assert(null != stream);
			Debug.Assert(null != entry);
			Debug.Assert(null != path);

			Stream entryStream = null;
			// The entry name is combined with the destination. An entry whose name resolves
			// outside that folder, such as "../x.txt", is refused before anything is written.
			string fileTarget = Path.Combine(path, entry.FileName);
			if (!IsWithinFolder(path, fileTarget))
			{
				throw new ZipException(RS.GetResourceString("Zip ExtractError") + fileTarget, entry);
			}
			// Directory entries never copy data: an existing folder is accepted, and a missing one
			// is created only when BuildTree is set.
			if (entry.IsDirectory)
			{
				DirectoryInfo directoryTarget = new DirectoryInfo(fileTarget);
				if (directoryTarget.Exists)
				{
					return;
				}
				// The folder gets the entry's timestamp and attributes right after it is created.
				if (_buildTree)
				{
					directoryTarget.Create();
					directoryTarget.LastWriteTime = entry.LastModifiedDateTime;
					directoryTarget.Attributes = entry.Attributes;
					return;
				}
				throw new ZipException(RS.GetResourceString("Zip NoExtractFolder") + fileTarget, entry);
			}

			///
			/// Set the default
			FileMode fileMode = FileMode.CreateNew;
			// CreateNew makes the open fail if the file appears between this check and the open.
			if (File.Exists(fileTarget))
			{
				if (!_overwriteExisting)
				{
					throw new ZipException(RS.GetResourceString("Zip OverWrite") + fileTarget, entry);
				}
				else
				{
					fileMode = FileMode.Create;
				}
			}

			FileStream fileStream = null;
			FileInfo fileInfo = null;
			try
			{
				fileInfo = new FileInfo(fileTarget);
				fileStream = fileInfo.Open(fileMode, FileAccess.Write, FileShare.Read);
				CRC32 crc32 = new CRC32();

				entryStream = stream;
				// Compressed entries are read through a ZStream that inflates the data and is
				// given the CRC32 object; stored entries are read straight from the archive
				// stream.
				if (entry.CompressionLevel != CompressionLevel.None)
				{
					// Negative window bits select raw deflate data without the zlib header
					entryStream = new ZStream(stream, false, -15, crc32);
				}

				//
				// Seek to the data portion
				int localHeaderSize = entry.GetLocalFileHeader().LocalHeaderSize;
				// The data starts right after the local header, so the header's size is added to
				// the entry's offset.
				entryStream.Seek(entry.ArchiveFileOffset + localHeaderSize, SeekOrigin.Begin);
				//
				// Extract the file to hedge out data integrity on the fly whilst..
				// extracting the raw data out
				#region Stream Extraction routine
				StreamUtilities.StreamCopy(entryStream, fileStream, entry.UncompressedSize);
				#endregion
			}
			catch (IOException e)
			{
				throw new ZipException(RS.GetResourceString("Zip ExtractError"), entry, e);
			}
			finally
			{
				//
				// Always close the extracted file with the correct attributes and timestamp
				if (null != fileStream)
				{
					// This runs even after a failed copy, so a partly written file still gets the
					// entry's timestamp and attributes. If opening failed, fileStream is null and
					// nothing is changed.
					fileStream.Close();

					if (null != fileInfo)
					{
						// The timestamp is set after Close, so the writes done before it do not
						// overwrite it.
						fileInfo.LastWriteTime = entry.LastModifiedDateTime;
						fileInfo.Attributes = entry.Attributes;
					}
				}
			}
		}

		/// <summary>
		/// Tells whether target resolves to folder or somewhere beneath it, comparing full paths
		/// without regard to case.
		/// </summary>
		private static bool IsWithinFolder(string folder, string target)
		{
			// An empty folder means the current directory.
			string basePath = Path.GetFullPath(folder.Length == 0 ? "." : folder);
			string fullTarget = Path.GetFullPath(target);
			// The added separator keeps C:\out from matching C:\outside\file.
			string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			// A target equal to the folder itself is accepted as well.
			return fullTarget.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(fullTarget, basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Closes the gap left by the entry by copying each later entry down, updating its offset,
		/// then cutting the stream after the last one moved. This also removes the old central
		/// directory, which the caller's rewrite puts back.
		/// </summary>
		private void RemoveEntry(Stream stream, ZipEntry entry)
		{
			Debug.Assert(null != stream);
			Debug.Assert(null != entry);

			/// Remove the record
			long fhOffset = entry.ArchiveFileOffset;

			// The entry's index is needed to know which entries come after it and which central
			// header to drop.
			int zipEntryRemove = _zipEntries.IndexOf(entry);
			if (-1 == zipEntryRemove)
			{
				throw new ZipException(RS.GetResourceString("Zip EntryNotFound"), entry);
			}

			try
			{
				long fileBytes;
				// Example: A at 0 (100 bytes), B at 100 (50 bytes), C at 150 (70 bytes). Removing
				// B copies C to 100, sets its offset to 100, and cuts the stream at 170.
				for (int i = zipEntryRemove + 1; i < _zipEntries.Count; i++)
				{
					ZipEntry zipEntry = _zipEntries[i];
					fileBytes = StreamUtilities.StreamCopy
						(stream, zipEntry.ArchiveFileOffset, stream, fhOffset, zipEntry.ArchiveFileSize);
					// The new offset is stored so that later AddEntry and WriteCentralDirectory
					// calls use the shifted position.
					zipEntry.SetArchiveFileOffset(fhOffset);
					fhOffset += fileBytes;
				}
				// When the last entry is removed the loop does not run, and the stream is cut at
				// that entry's own offset.
				stream.SetLength(fhOffset);
				// Now update the actual master list
				_fhCD.RemoveAt(zipEntryRemove);
			}
			catch (IOException e)
			{
				throw new ZipException(RS.GetResourceString("Zip RemoveError"), e);
			}
		}

		/// <summary>
		/// Recomputes the CRC-32 of a file entry's uncompressed data and compares it with the
		/// stored value. A mismatch throws ZipBadCrc32Exception, which InternalTest handles like
		/// any other failure.
		/// </summary>
		private void TestEntry(Stream stream, ZipEntry entry)
		{
			Debug.Assert(null != stream);
			Debug.Assert(null != entry);

			// Directory entries have no data and always pass.
			if (!entry.IsDirectory)
			{
				Stream entryStream = stream;
				LocalFileHeader fh = entry.GetLocalFileHeader();
				CRC32 crc32 = new CRC32();
				try
				{
					int fhSize = fh.LocalHeaderSize;
					stream.Seek(entry.ArchiveFileOffset + fhSize, SeekOrigin.Begin);
					if (entry.CompressionLevel != CompressionLevel.None)
					{
						// Raw deflate data, as in ExtractToEntry; here the checksum is fed by
						// StreamChecksum instead.
						entryStream = new ZStream(stream, false, -15);
					}
					// Exactly UncompressedSize bytes are passed through the checksum.
					StreamUtilities.StreamChecksum(entryStream, crc32, entry.UncompressedSize);
				}
				catch (IOException e)
				{
					throw new ZipException(RS.GetResourceString("Zip TestError"), entry, e);
				}
				if (crc32.Checksum != entry.CRC32)
				{
					throw new ZipBadCrc32Exception(crc32.Checksum, entry);
				}
			}
		}

		/// <summary>
		/// Recursively lists the filtered files of a folder and its subfolders. Each subfolder
		/// appears just before its contents, and a subfolder whose whole tree yields no files is
		/// left out. A null or empty path gives an empty list.
		/// </summary>
		private ArrayList BuildFileList(string directory)
		{
			ArrayList fullList = new ArrayList();
			Debug.Assert(null != directory);

			if (null != directory && 0 != directory.Length)
			{
				DirectoryInfo rootInfo = new DirectoryInfo(directory);

				// Get all files on the ROOT level and filter using inclusion / exclusion, then append to the list
				FileSystemInfo[] infos = GetFilteredFileSystemInfos(rootInfo, _includeFilter, _excludeFilter);
				// Only files are included here; each subfolder is added below, before its files.
				fullList.AddRange(infos);

				// Fire the filter event to indicate the files have been retrieved
				ZipFilterEventArgs rootEventArgs = new ZipFilterEventArgs(rootInfo.FullName, infos, fullList.Count);
				// The count passed is the running total, not this folder's count alone.
				OnZipFilter(rootEventArgs);

				// We got the root, now recursively iterate all the sub-folders
				DirectoryInfo[] directoryInfos = rootInfo.GetDirectories();
				int i;
				for (i = 0; i < directoryInfos.Length; i++)
				{
					DirectoryInfo info = directoryInfos[i];
					// The same filters are applied again at each level.
					ArrayList list = BuildFileList(info.FullName);
					// This is why empty folders, and folders whose files were all filtered out,
					// never appear.
					if (list.Count > 0)
					{
						// Add the folder entry
						fullList.Add(info);
						// Concantenate the files list to the master list
						fullList.AddRange(list);

						// The event carries the whole subtree gathered from this subfolder,
						// including its nested folders.
						ZipFilterEventArgs folderEventArgs = new ZipFilterEventArgs(info.FullName, (FileSystemInfo[])list.ToArray(typeof(FileSystemInfo)), fullList.Count);
						OnZipFilter(folderEventArgs);
					}
				}
				return fullList;
			}
			return fullList;
		}

		/// <summary>
		/// Returns the files that match the include patterns, minus those matched by the exclude
		/// patterns, compared by full name. Folders are never returned, because FilterFiles lists
		/// only files.
		/// </summary>
		private FileSystemInfo[] GetFilteredFileSystemInfos(DirectoryInfo info, string include, string exclude)
		{
			Debug.Assert(null != info);

			// No include filter means every file.
			if (null == include || include.Length == 0)
			{
				include = "*.*";
			}
			ArrayList includeInformation = FilterFiles(info, include);
			if (includeInformation.Count > 0)
			{
				// Exclude patterns are checked only when something was included.
				ArrayList excludeInformation = FilterFiles(info, exclude);
				if (excludeInformation.Count > 0)
				{
					foreach (FileSystemInfo excludeInfo in excludeInformation)
					{
						for (int i = 0; i < includeInformation.Count; i++)
						{
							// Only the first matching item is removed for each excluded file.
							if (((FileSystemInfo)includeInformation[i]).FullName == excludeInfo.FullName)
							{
								includeInformation.RemoveAt(i);
								break;
							}
						}
					}
				}
			}
			return (FileSystemInfo[])(includeInformation.ToArray(typeof(FileSystemInfo)));
		}

		/// <summary>
		/// Returns the files in the folder that match any of the patterns in filter, in pattern
		/// order. A null or empty filter gives an empty list.
		/// </summary>
		private ArrayList FilterFiles(DirectoryInfo info, string filter)
		{
			ArrayList filterInformation = new ArrayList();
			if (null != filter && filter.Length > 0)
			{
				// A file that matches two patterns appears twice in the result.
				foreach (string testFilter in filter.Split(Path.PathSeparator))
				{
					FileSystemInfo[] testInformation = info.GetFiles(testFilter);
					filterInformation.AddRange(testInformation);
				}
			}
			return filterInformation;
		}							
	}
}
