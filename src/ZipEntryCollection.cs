#region Using Directives

using System;
using System.Collections;
using System.IO;
using System.Diagnostics;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// An IList of ZipEntry objects that is used by the ZipArchive class.
	/// </summary>
	public class ZipEntryCollection : ICollection
	{
		#region Private Fields

		/// <summary>
		/// Changes go through the owning archive. Add and Remove never touch the list directly, and
		/// the archive updates it.
		/// </summary>
		private ZipArchive _archive;
		private ArrayList _zipEntries;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ZipEntryCollection class.
		/// </summary>
		internal ZipEntryCollection( ZipArchive archive )
		{
			_archive = archive;
			// Filled through GetZipEntries by the archive, not by this class.
			_zipEntries = new ArrayList();
		}
		#endregion

		#region Public Properties

		#region ICollection Members

		/// <summary>
		/// Gets the number of ZipEntry items currently in this ZipEntryCollection
		/// </summary>
		public virtual int Count { get { return _zipEntries.Count; } }

		/// <summary>
		/// An object that can be used to synchronize access to the ZipEntryCollection.
		/// </summary>
		public virtual object SyncRoot { get { return _zipEntries.SyncRoot; } }

		/// <summary>
		/// True if access to the ZipEntryCollection is synchronized (thread-safe); False otherwise.
		/// </summary>
		public virtual bool IsSynchronized { get { return _zipEntries.IsSynchronized; } }

		#endregion

		#region IList Members

		/// <summary>
		/// Gets/Sets an ZipEntry at the specified position.
		/// </summary>
		public ZipEntry this[ int index ] { get { return (ZipEntry)_zipEntries[index]; } set { _zipEntries[index] = value; } }
		#endregion
		#endregion

		#region Public Methods

		/// <summary>
		/// Returns an enumerator that can iterate through a ZipEntryCollection.
		/// </summary>
		public virtual IEnumerator GetEnumerator() { return _zipEntries.GetEnumerator(); }

		/// <summary>
		/// Copies the entire ZipEntryCollection to a one-dimensional ZipEntry array, starting at the specified index of the target array.
		/// </summary>
		/// <param name="entries">Destination ZipEntryCollection.</param>
		/// <param name="start">The zero-based index in array at which copying begins.</param>
		///<remarks>
		/// Use Count to determine the size of the target array. 
		/// This method uses Array.Copy to copy the elements.
		///</remarks>
		public void CopyTo( ZipEntry[] entries, int start ) { _zipEntries.CopyTo( entries, start ); }

		/// <summary>
		/// Copies the entire ZipEntryCollection to a one-dimensional array, starting at the specified index of the target array.
		/// </summary>
		public virtual void CopyTo( Array array, int start ) { _zipEntries.CopyTo( array, start ); }

		/// <summary>Adds an entry to the zip archive.</summary>
		/// <param name="entry">The entry to add to the zip archive.</param>
		/// <param name="recursive">true to recursively add the children of an entry.</param>
		/// <returns>The index of the entry added to the zip archive.</returns>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		public int Add( ZipEntry entry, bool recursive )
		{
			// Debug.Assert checks only in debug builds. A collection with no archive fails later
			// in release builds.
			Debug.Assert( null != _archive );

			if ( null == entry )
			{
				throw new ArgumentNullException( "entry", RS.GetResourceString( "Zip EntryNotNull" ) );
			}
			Stream archiveStream = _archive.GetArchiveStream();
			Debug.Assert( null != archiveStream );

			ZipEntry[] zipEntries = new ZipEntry[] { entry };
			// The single entry is wrapped in an array so that it can use the archive's batch path,
			// which also handles children when recursive is true.
			int count = _archive.InternalAdd( archiveStream, zipEntries, recursive );
			// Update runs after every single add, so adding many entries one at a time rewrites
			// the archive each time.
			_archive.Update();
			return count;
		}

		/// <summary>Adds an entry to the zip archive.</summary>
		/// <param name="entry">The entry to add to the zip archive.</param>
		/// <returns>The index of the entry added to the zip archive.</returns>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		public int Add( ZipEntry entry )
		{
			return Add( entry, false );
		}

		/// <summary>Removes a specific entry to the zip archive</summary>
		/// <param name="entry">The entry to remove from the zip archive.</param>
		/// <param name="recursive">true to recursively remove the children of an entry.</param>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		public void Remove( ZipEntry entry, bool recursive )
		{
			Debug.Assert( null != _archive );

			if ( null == entry ) { throw new ArgumentNullException( "entry", RS.GetResourceString( "Zip EntryNotNull" ) ); }
			Stream archiveStream = _archive.GetArchiveStream();
			Debug.Assert( null != archiveStream );

			ZipEntry[] entries = new ZipEntry[] { entry };
			_archive.InternalRemove( archiveStream, entries, recursive );

			// As with Add, the archive is updated after each remove.
			_archive.Update();
		}

		/// <summary>Removes a specific entry to the zip archive</summary>
		/// <param name="entry">The entry to remove from the zip archive.</param>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		public void Remove( ZipEntry entry )
		{
			Remove( entry, false );
		}

		///<summary>Extracts all or portion of a particular archive entry to a specified location on the disk</summary>
		/// <param name="entry">The entry to extract from the archive</param>
		/// <param name="path">The path of the location in which to extract the files contained in the archive.</param>
		/// <param name="recursive">True if children entries should be extracted along to the base entry.</param>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentNullException">path is a null reference (Nothing in Visual Basic).</exception>
		public void ExtractTo( ZipEntry entry, string path, bool recursive )
		{
			Debug.Assert( null != _archive );

			if ( null == entry ) { throw new ArgumentNullException( "entry", RS.GetResourceString( "Zip EntryNotNull" ) ); }
			if ( null == path ) { throw new ArgumentNullException( "path", RS.GetResourceString( "Zip PathNotNull" ) ); }
			Stream archiveStream = _archive.GetArchiveStream();
			Debug.Assert( null != archiveStream );

			// Extraction leaves the archive unchanged, so Update is not called.
			_archive.InternalExtractTo( archiveStream, entry, path, recursive );
		}

		///<summary>Extracts all or portion of a particular archive entry to a specified location on the disk</summary>
		/// <param name="entry">The entry to extract from the archive</param>
		/// <param name="path">The path of the location in which to extract the files contained in the archive.</param>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		/// <exception cref="ArgumentNullException">path is a null reference (Nothing in Visual Basic).</exception>
		public void ExtractTo( ZipEntry entry, string path )
		{
			ExtractTo( entry, path, false );
		}

		///<summary>Test the self consistency of all or portion of a particular archive entry</summary>
		///<param name="entry">Entry to test in the archive</param>
		///<param name="recursive">True if children entries need to be tested along to the base entry.</param>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		public bool Test( ZipEntry entry, bool recursive )
		{
			Debug.Assert( null != _archive );

			if ( null == entry ) { throw new ArgumentNullException( "entry", RS.GetResourceString( "Zip EntryNotNull" ) ); }
			Stream archiveStream = _archive.GetArchiveStream();
			Debug.Assert( null != archiveStream );

			// Reading only; the result is whatever InternalTest reports for the entry and, if
			// recursive, its children.
			return _archive.InternalTest( archiveStream, entry, recursive );
		}

		///<summary>Test the self consistency of all or portion of a particular archive entry</summary>
		///<param name="entry">Entry to test in the archive</param>
		/// <exception cref="ArgumentNullException">entry is a null reference (Nothing in Visual Basic).</exception>
		public bool Test( ZipEntry entry )
		{
			return Test( entry, false );
		}

		/// <summary>
		/// Retrieves a index of an ZipEntry in this ZipEntryCollection.
		/// </summary>
		/// <param name="entry">ZipEntry to be retrieved.</param>
		/// <returns>The zero-based index of value, if found; otherwise, -1.</returns>
		public int IndexOf( ZipEntry entry )
		{
			if ( null == entry )
			{
				throw new ArgumentNullException( "entry", RS.GetResourceString( "Zip EntryNotNull" ) );
			}

			int index, retValue = -1;

			for ( index = 0; index < _zipEntries.Count; ++index )
			{
				// Compares references, so a different ZipEntry object with the same name is not
				// found.
				if ( entry == _zipEntries[index] )
				{
					retValue = index;
					break;
				}
			}
			return retValue;
		}

		/// <summary>
		/// Retrieves a index of an ZipEntry in this ZipEntryCollection.
		/// </summary>
		/// <param name="file">Name of the file to be retrieved.</param>
		/// <returns>The zero-based index of value, if found; otherwise, -1.</returns>
		public int IndexOf( String file )
		{
			int index, retValue = -1;

			for ( index = 0; index < _zipEntries.Count; ++index )
			{
				// Ordinal, case-sensitive name match; the first match wins. A null file matches an
				// entry whose name is null.
				if ( ( (ZipEntry)_zipEntries[index] ).FileName == file )
				{
					retValue = index;
					break;
				}
			}
			return retValue;
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Gets ourselve's array list.
		/// </summary>
		internal ArrayList GetZipEntries() { return _zipEntries; }

		#endregion
	}
}
