#region Using Directives

using System;

#endregion

namespace MivoTix.Compression
{
	/// <summary>
	/// A date and time in the MS-DOS form that zip records hold: 2-second steps, years from 1980.
	/// </summary>
	internal class DosDateTime
	{
		#region Private Fields

		private ushort _time;
		private ushort _date;

		#endregion

		#region Constructors

		/// <summary>Initializes the MS-DOS form of a date and time; earlier dates than 1980 give 1980-01-01</summary>
		internal DosDateTime( DateTime value )
		{
			if ( value.Year < 1980 )
			{
				value = new DateTime( 1980, 1, 1 );
			}
			_time = (ushort)( ( value.Hour << 11 ) | ( value.Minute << 5 ) | ( value.Second / 2 ) );
			_date = (ushort)( ( ( value.Year - 1980 ) << 9 ) | ( value.Month << 5 ) | value.Day );
		}

		#endregion

		#region Properties

		/// <summary>Time: hour in bits 11-15, minute in bits 5-10, seconds divided by 2 in bits 0-4</summary>
		public ushort Time { get { return _time; } }

		/// <summary>Date: years from 1980 in bits 9-15, month in bits 5-8, day in bits 0-4</summary>
		public ushort Date { get { return _date; } }

		#endregion

		#region Methods

		/// <summary>The date and time that MS-DOS values stand for; values that name no date give 1980-01-01</summary>
		internal static DateTime ToDateTime( ushort date, ushort time )
		{
			try
			{
				return new DateTime( 1980 + ( date >> 9 ), ( date >> 5 ) & 0x0F, date & 0x1F, time >> 11, ( time >> 5 ) & 0x3F, ( time & 0x1F ) * 2 );
			}
			catch ( ArgumentOutOfRangeException )
			{
				return new DateTime( 1980, 1, 1 );
			}
		}

		#endregion
	}
}
