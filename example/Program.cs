/*
 * Drives the archive classes from the command line. "-x ZIP DIR" creates DIR and extracts ZIP into
 * it, printing each failure message on standard error. "ZIP PATH..." adds every path, then reopens
 * the archive read-only to list each entry and print the test result. Anything else prints the
 * usage text and returns 1.
 */
using System;
using System.IO;
using MivoTix.Compression;

namespace MivoTix.Compression.Example
{
	/// <summary>Adds files and folders to an archive and lists it, or extracts an archive.</summary>
	internal static class Program
	{
		private static int Main( string[] args )
		{
			if ( args.Length >= 3 && "-x" == args[0] )
			{
				Directory.CreateDirectory( args[2] );
				using ( ZipArchive archive = new ZipArchive( args[1], FileMode.Open, FileAccess.Read ) )
				{
					archive.BuildTree = true;
					archive.Fail += delegate( object sender, ZipFailEventArgs e ) { Console.Error.WriteLine( e.Exception.Message ); };
					archive.ExtractTo( args[2] );
				}
				return 0;
			}
			// A lone "-x ZIP" passes neither test, so it falls through to the usage text.
			if ( args.Length >= 2 && "-x" != args[0] )
			{
				using ( ZipArchive archive = new ZipArchive( args[0], FileMode.OpenOrCreate ) )
				{
					for ( int i = 1; i < args.Length; i++ )
					{
						archive.Add( args[i], true );
					}
				}
				using ( ZipArchive archive = new ZipArchive( args[0], FileMode.Open, FileAccess.Read ) )
				{
					foreach ( ZipEntry entry in archive.Entries )
					{
						// The CRC is padded to eight hex digits, so 0x1A2B prints as 00001A2B.
						Console.WriteLine( "{0}\t{1}\t{2}\t{3:X8}", entry.FileName, entry.UncompressedSize, entry.CompressedSize, entry.CRC32 );
					}
					Console.WriteLine( archive.Test() );
				}
				return 0;
			}
			Console.WriteLine( "usage: example ZIP PATH...   add each PATH (a folder with everything below it) to ZIP, then list and test it" );
			Console.WriteLine( "       example -x ZIP DIR    extract ZIP into DIR" );
			return 1;
		}
	}
}
