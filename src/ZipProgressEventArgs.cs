#region Using Directives

using System;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// Occurs when a zip entry is successfully added or removed from a zip archive.
	/// </summary>
	public class ZipProgressEventArgs : EventArgs
	{
		#region Private Fields

		private ZipEntry _entry;
		private int _current;
		private int _total;
		private bool _cancel;

		#endregion

		#region Constructor
		public ZipProgressEventArgs( ZipEntry entry, int current, int total )
		{
			_entry = entry;
			_current = current;
			_total = total;
			_cancel = false;
		}
		#endregion

		#region Public Properties

		/// <summary>Gets the percentage of the action completed</summary>
		public float Percent
		{
			get
			{
				// Reports 100 when total is zero or current has reached total. Example: 3 of 12
				// gives 25.
				float retValue = 100;

				if ( _total != 0 )
				{
					if ( _current < _total )
					{
						// Computed in double before narrowing, so small ratios are not rounded to
						// zero.
						retValue = (float)( (float)_current * 100d / (float)_total );
					}
				}
				return retValue;
			}
		}

		/// <summary>Gets the zip entry for which the action has finished</summary>
		public ZipEntry Entry { get { return _entry; } }

		/// <summary>Gets the number of entries processed so far</summary>
		public int Current { get { return _current; } }

		/// <summary>Gets the total number of entries to process</summary>
		public int Total { get { return _total; } }

		/// <summary>Gets or sets whether the action should be cancelled</summary>
		public bool Cancel { get { return _cancel; } set { _cancel = value; } }

		#endregion
	}
}
