/*
 * Exercises the zip archive class end to end: building archives from files and folder trees,
 * reopening and listing them, testing, extracting and removing entries, and keeping comments.
 * System.IO.Compression serves as an independent reader and writer, so each result is checked
 * against a second implementation. Inputs are built through the inherited helpers PathOf,
 * WriteFile and WriteTree. Results are read back with ReadWithDotNet, Names and CollectFailures.
 * Checks that read a file with another reader mostly run after the archive's using block has
 * ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoTix.Compression;
using Xunit;
using NetZip = System.IO.Compression;

namespace MivoTix.Compression.Tests
{
	/// <summary>One test a job, run as a caller runs it.</summary>
	public class ZipArchiveTests : TempFolder
	{
		[Fact]
		public void AddedFilesAreReadByDotNet()
		{
			string zip = PathOf("a.zip");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				// The single-file, array and zero-length adds cover the Add shapes used here; the
				// empty file shows that a zero-byte entry still round-trips.
				archive.Add(WriteFile("in/one.txt", 1000, 1));
				archive.Add(new string[] { WriteFile("in/two.txt", 2000, 2), WriteFile("in/three.txt", 3000, 3) });
				archive.Add(WriteFile("in/empty.txt", 0, 4));
				foreach (CompressionLevel level in Enum.GetValues(typeof(CompressionLevel)))
				{
					archive.Add(WriteFile("in/" + level + ".txt", 300000, (int)level + 10), level);
					ZipEntry entry = archive.Entries[archive.Entries.Count - 1];
					// None must come out stored, so its compressed size equals the 300000 input
					// bytes exactly; every other level must deflate and land below 200000.
					Assert.Equal(level == CompressionLevel.None ? ZipCompressionMethod.Store : ZipCompressionMethod.Deflated, entry.CompressionMethod);
					Assert.True(level == CompressionLevel.None ? entry.CompressedSize == 300000 : entry.CompressedSize < 200000);
				}
			}

			Dictionary<string, byte[]> files = ReadWithDotNet(zip);
			// Nine is one, two, three and empty plus one file per level, so this count holds only
			// while CompressionLevel has five members.
			Assert.Equal(9, files.Count);
			foreach (KeyValuePair<string, byte[]> file in files)
			{
				// Entry names carry no folder here, so each key maps back to in/ plus that key.
				Assert.Equal(File.ReadAllBytes(PathOf("in/" + file.Key)), file.Value);
			}
		}

		[Fact]
		public void AddFolderRecursively()
		{
			// The expected lists below show what WriteTree produces: src/a.txt, src/sub/b.txt and
			// src/sub/c.md.
			string src = WriteTree();
			WriteFile("src/skip.txt", 10, 4);
			Directory.CreateDirectory(PathOf("src/empty"));
			List<string> filtered = new List<string>();
			List<string> outside = new List<string>();
			using (ZipArchive archive = new ZipArchive(PathOf("a.zip"), FileMode.Create))
			{
				archive.Filter += delegate(object sender, ZipFilterEventArgs e)
				{
					// DirectoryName ends with '/', which is trimmed first; otherwise
					// Path.GetFileName would return an empty string.
					filtered.Add(Path.GetFileName(e.DirectoryName.TrimEnd('/')));
					foreach (FileSystemInfo file in e.GetFilteredFiles())
					{
						// Any item whose full path does not start with the folder plus '/' belongs
						// to another folder and is collected.
						if (!file.FullName.StartsWith(e.DirectoryName.TrimEnd('/') + "/")) { outside.Add(file.FullName); }
					}
				};
				archive.Add(src, true);
				// Each folder once, before its contents; a folder with nothing kept is left out.
				AssertTree(new string[] { "src/", "src/a.txt", "src/skip.txt", "src/sub/", "src/sub/b.txt", "src/sub/c.md" }, Names(archive));
				Assert.Contains("src", filtered);
				Assert.Contains("sub", filtered);
				// Each event carries the items of its own folder.
				Assert.Empty(outside);

				// Recursive removal of "src/" drops the folder and everything under it, leaving
				// the archive empty for the next pass.
				archive.Remove("src/", true);
				Assert.Equal(0, archive.Entries.Count);
				// Several include patterns are joined with Path.PathSeparator (';' on Windows, ':'
				// elsewhere); the exclude pattern then drops skip.txt even though it matches
				// *.txt.
				archive.IncludeFilter = "*.txt" + Path.PathSeparator + "*.md";
				archive.ExcludeFilter = "skip.txt";
				archive.Add(src, true);
				AssertTree(new string[] { "src/", "src/a.txt", "src/sub/", "src/sub/b.txt", "src/sub/c.md" }, Names(archive));

				archive.Remove("src/", true);
				archive.IncludeFilter = "*.md";
				archive.ExcludeFilter = "";
				// With DoNotStorePath and only *.md included, the result is the single entry c.md
				// with no folder entries.
				archive.StoreFilePaths = ZipStoreFilePath.DoNotStorePath;
				archive.Add(src, true);
				Assert.Equal(new string[] { "c.md" }, Names(archive));

				archive.StoreFilePaths = ZipStoreFilePath.StoreFullPath;
				archive.Add(PathOf("src/a.txt"));
				// StoreFullPath keeps the whole path without its leading '/'; this entry sits at
				// index 1, after c.md.
				Assert.Equal(PathOf("src/a.txt").TrimStart('/'), archive.Entries[1].FileName);
			}
		}

		/// <summary>The names are the expected ones, and each folder comes before its contents.</summary>
		private static void AssertTree(string[] expected, List<string> names)
		{
			// The sorted copy checks which names are present regardless of order, and the unsorted
			// list is then used to check order.
			List<string> sorted = new List<string>(names);
			sorted.Sort(string.CompareOrdinal);
			Assert.Equal(expected, sorted);
			foreach (string name in names)
			{
				// Takes everything up to the last '/' before any trailing one: "src/sub/b.txt"
				// gives "src/sub/", "src/sub/" gives "src/", and "src/" trims to "src", which has
				// no '/', so the result is empty.
				string folder = name.Substring(0, name.TrimEnd('/').LastIndexOf('/') + 1);
				// A top-level name has an empty folder and needs no check; any other name must
				// appear after its folder.
				Assert.True(folder.Length == 0 || names.IndexOf(folder) < names.IndexOf(name));
			}
		}

		[Fact]
		public void OpenAndListArchives()
		{
			string ours = PathOf("ours.zip");
			using (ZipArchive archive = new ZipArchive(ours, FileMode.Create))
			{
				archive.Add(WriteTree(), true);
			}
			string theirs = PathOf("theirs.zip");
			// PathOf("src") exists because WriteTree above created it.
			NetZip.ZipFile.CreateFromDirectory(PathOf("src"), theirs);
			// Written to a stream that cannot seek, each entry's sizes and CRC follow its data.
			string streamed = PathOf("streamed.zip");
			using (UnseekableStream stream = new UnseekableStream())
			{
				NetZip.ZipFile.CreateFromDirectory(PathOf("src"), stream);
				// ToArray reads the MemoryStream's buffer whether or not CanSeek reports true.
				File.WriteAllBytes(streamed, stream.ToArray());
			}

			foreach (string zip in new string[] { ours, theirs, streamed })
			{
				// The .NET reader's view of each archive is the reference, keyed by full entry
				// name.
				Dictionary<string, NetZip.ZipArchiveEntry> expected = new Dictionary<string, NetZip.ZipArchiveEntry>();
				using (NetZip.ZipArchive net = NetZip.ZipFile.OpenRead(zip))
				{
					foreach (NetZip.ZipArchiveEntry entry in net.Entries)
					{
						expected.Add(entry.FullName, entry);
					}
					// The same file is opened three ways: by path with default access, by path
					// read-only, and through an already open stream.
					ZipArchive[] opened =
					{
						new ZipArchive(zip, FileMode.Open),
						new ZipArchive(zip, FileMode.Open, FileAccess.Read),
						new ZipArchive(new FileStream(zip, FileMode.Open, FileAccess.Read))
					};
					foreach (ZipArchive archive in opened)
					{
						using (archive)
						{
							Assert.Equal(expected.Count, archive.Entries.Count);
							foreach (ZipEntry entry in archive.Entries)
							{
								NetZip.ZipArchiveEntry net1 = expected[entry.FileName];
								Assert.Equal(net1.Length, entry.UncompressedSize);
								Assert.Equal(net1.CompressedLength, entry.CompressedSize);
								Assert.Equal(net1.Crc32, entry.CRC32);
								// LastWriteTime.DateTime gives the clock time without the offset,
								// which is what LastModifiedDateTime is compared to.
								Assert.Equal(net1.LastWriteTime.DateTime, entry.LastModifiedDateTime);
							}
							// Test must report success on all three archives, whoever wrote them.
							Assert.True(archive.Test());
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports CanSeek as false so the .NET writer switches to the streamed layout described
		/// above, while the bytes still collect in memory.
		/// </summary>
		private class UnseekableStream : MemoryStream
		{
			public override bool CanSeek { get { return false; } }
		}

		[Fact]
		public void ExtractArchive()
		{
			string zip = PathOf("a.zip");
			string src = WriteTree();
			string top = WriteFile("top.txt", 70000, 5);
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				archive.Add(src, true);
				archive.Add(top);
				// CollectFailures records every Fail event raised by this archive.
				List<ZipFailEventArgs> failures = CollectFailures(archive);
				// BuildTree recreates the entries' folder paths under the target. The single-name
				// call below writes only top.txt into "one". The recursive "src/sub/" call keeps
				// the full entry path, which gives sub/src/sub/c.md.
				archive.BuildTree = true;
				archive.ExtractTo(PathOf("all"));
				Directory.CreateDirectory(PathOf("one"));
				archive.ExtractTo(PathOf("one"), "top.txt");
				archive.ExtractTo(PathOf("sub"), "src/sub/", true);
				Assert.Empty(failures);
			}
			foreach (string name in new string[] { "src/a.txt", "src/sub/b.txt", "src/sub/c.md", "top.txt" })
			{
				Assert.Equal(File.ReadAllBytes(PathOf(name)), File.ReadAllBytes(PathOf("all/" + name)));
				// Zip timestamps have a two-second resolution, so the extracted time may trail the
				// source by up to 2 seconds but must never be later.
				Assert.InRange((File.GetLastWriteTime(PathOf(name)) - File.GetLastWriteTime(PathOf("all/" + name))).TotalSeconds, 0, 2);
			}
			Assert.Equal(new string[] { PathOf("one/top.txt") }, Directory.GetFileSystemEntries(PathOf("one")));
			Assert.True(File.Exists(PathOf("sub/src/sub/c.md")));
			Assert.False(File.Exists(PathOf("sub/src/a.txt")));

			// With OverwriteExisting left off, extracting over a changed file leaves it alone and
			// raises exactly one Fail carrying a ZipException.
			File.WriteAllText(PathOf("one/top.txt"), "changed");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
			{
				List<ZipFailEventArgs> failures = CollectFailures(archive);
				archive.ExtractTo(PathOf("one"), "top.txt");
				Assert.Equal("changed", File.ReadAllText(PathOf("one/top.txt")));
				Assert.IsType<ZipException>(Assert.Single(failures).Exception);

				archive.OverwriteExisting = true;
				archive.ExtractTo(PathOf("one"), "top.txt");
				Assert.Equal(File.ReadAllBytes(top), File.ReadAllBytes(PathOf("one/top.txt")));
			}
		}

		[Fact]
		public void TestFindsDamagedEntries()
		{
			string zip = PathOf("a.zip");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				archive.Add(WriteFile("deflated.txt", 100000, 1));
				archive.Add(WriteFile("stored.txt", 1000, 2), CompressionLevel.None);
				Assert.True(archive.Test());
			}
			byte[] bytes = File.ReadAllBytes(zip);
			// Offset 2000 lies past the first local header (30 bytes plus the 12-byte name),
			// inside the deflated entry's data.
			for (int i = 0; i < 5; i++)
			{
				bytes[2000 + i] ^= 0x55;
			}
			// The stored data ends where the two central records (46 bytes and the name) begin.
			int stored = bytes.Length - 22 - (46 + 12) - (46 + 10) - 1000;
			// stored is the offset of the first stored byte. That is the file length minus the
			// 22-byte end record, minus two central records (46 + 12 for deflated.txt and 46 + 10
			// for stored.txt), minus the 1000 data bytes. One flipped bit there still reads but
			// changes the CRC.
			bytes[stored + 500] ^= 1;
			File.WriteAllBytes(zip, bytes);

			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
			{
				List<ZipFailEventArgs> failures = CollectFailures(archive);
				// Ignore lets Test carry on past the first damaged entry, so both entries are
				// reported.
				archive.Fail += delegate(object sender, ZipFailEventArgs e) { e.RecoveryAction = ZipRecoveryAction.Ignore; };
				Assert.False(archive.Test());
				Assert.Equal(2, failures.Count);
				Assert.Equal("deflated.txt", failures[0].Entry.FileName);
				// Failing the stored entry's check yields a ZipBadCrc32Exception whose CRC32 must
				// differ from the value recorded in the entry.
				ZipBadCrc32Exception badCrc = Assert.IsType<ZipBadCrc32Exception>(failures[1].Exception.InnerException);
				Assert.Equal(archive.Entries[1], badCrc.Entry);
				Assert.NotEqual(archive.Entries[1].CRC32, badCrc.CRC32);
			}
		}

		[Fact]
		public void RemoveEntries()
		{
			string zip = PathOf("a.zip");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				archive.Add(new string[] { WriteFile("a.txt", 4000, 1), WriteFile("b.txt", 5000, 2), WriteFile("c.txt", 6000, 3) });
				archive.Add(WriteTree(), true);
			}
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open))
			{
				// Removing from a reopened archive rewrites it; the remaining entries must still
				// read through .NET once it is disposed.
				archive.Remove("a.txt");
			}
			Dictionary<string, byte[]> files = ReadWithDotNet(zip);
			Assert.Equal(File.ReadAllBytes(PathOf("b.txt")), files["b.txt"]);
			Assert.Equal(File.ReadAllBytes(PathOf("c.txt")), files["c.txt"]);

			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open))
			{
				archive.Remove(new string[] { "c.txt", "src/a.txt" });
				// src/a.txt went individually and src/sub/ recursively, so only the bare folder
				// entry src/ stays.
				archive.Remove("src/sub/", true);
				Assert.Equal(new string[] { "b.txt", "src/" }, Names(archive));
				Assert.True(archive.Test());
			}
			// The two entries are b.txt and the folder entry src/.
			Assert.Equal(2, ReadWithDotNet(zip).Count);

			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open))
			{
				archive.Remove(new string[] { "b.txt", "src/" });
			}
			Assert.Empty(ReadWithDotNet(zip));
			// An archive with no entries is just the 22-byte end-of-central-directory record.
			Assert.Equal(22, new FileInfo(zip).Length);
		}

		[Fact]
		public void CommentsSurviveReopening()
		{
			string zip = PathOf("a.zip");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				archive.Add(new string[] { WriteFile("a.txt", 10, 1), WriteFile("b.txt", 20, 2), WriteFile("c.txt", 30, 3) });
				foreach (ZipEntry entry in archive.Entries)
				{
					entry.Comment = "on " + entry.FileName;
				}
				archive.Comment = "archive";
			}
			byte[] written = File.ReadAllBytes(zip);
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open))
			{
				// Opening for writing and closing with no change leaves the file byte for byte the
				// same.
				Assert.Equal(written, File.ReadAllBytes(zip));
			}
			// The central records in another order than the local headers: each record is 46
			// bytes, a 5-byte name and an 8-byte comment.
			byte[] swapped = (byte[])written.Clone();
			// The central directory starts at the length minus the 22-byte end record, minus the
			// 7-byte archive comment, minus three 59-byte records.
			int central = written.Length - 22 - 7 - 3 * 59;
			// The first two records swap places, so each comment must be matched to its own entry
			// rather than taken in order.
			Array.Copy(written, central, swapped, central + 59, 59);
			Array.Copy(written, central + 59, swapped, central, 59);
			File.WriteAllBytes(PathOf("swapped.zip"), swapped);
			using (ZipArchive archive = new ZipArchive(PathOf("swapped.zip"), FileMode.Open, FileAccess.Read))
			{
				foreach (ZipEntry entry in archive.Entries)
				{
					Assert.Equal("on " + entry.FileName, entry.Comment);
				}
			}
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
			{
				Assert.Equal("archive", archive.Comment);
				foreach (ZipEntry entry in archive.Entries)
				{
					Assert.Equal("on " + entry.FileName, entry.Comment);
				}
				Assert.True(archive.Test());
				archive.ExtractTo(Directory.CreateDirectory(PathOf("out")).FullName);
				Assert.Equal(3, Directory.GetFiles(PathOf("out")).Length);
			}
			using (NetZip.ZipArchive net = NetZip.ZipFile.OpenRead(zip))
			{
				Assert.Equal("archive", net.Comment);
				// The .NET reader must see both the archive comment and each entry comment.
				Assert.Equal("on c.txt", net.GetEntry("c.txt").Comment);
			}
		}

		[Fact]
		public void EntryCollection()
		{
			using (ZipArchive archive = new ZipArchive(PathOf("a.zip"), FileMode.Create))
			{
				ZipEntryCollection entries = archive.Entries;
				// Add returns the index the new entry takes.
				Assert.Equal(0, entries.Add(new ZipEntry(WriteFile("a.txt", 100, 1))));
				Assert.Equal(1, entries.Add(new ZipEntry(WriteFile("b.txt", 200, 2), CompressionLevel.Best)));
				ZipEntry b = entries[1];
				Assert.Equal(1, entries.IndexOf("b.txt"));
				Assert.Equal(1, entries.IndexOf(b));
				// A fresh entry for the same file gives -1, while the entry taken from the
				// collection gives 1, so IndexOf on an entry does not match by file.
				Assert.Equal(-1, entries.IndexOf(new ZipEntry(PathOf("b.txt"))));

				ZipEntry[] copy = new ZipEntry[3];
				// Copying at index 1 into a 3-slot array leaves slot 0 null.
				entries.CopyTo(copy, 1);
				List<ZipEntry> enumerated = new List<ZipEntry>();
				foreach (ZipEntry entry in entries)
				{
					enumerated.Add(entry);
				}
				Assert.Equal(new ZipEntry[] { null, entries[0], b }, copy);
				Assert.Equal(new ZipEntry[] { entries[0], b }, enumerated);

				Assert.True(entries.Test(b));
				Directory.CreateDirectory(PathOf("out"));
				entries.ExtractTo(b, PathOf("out"));
				Assert.Equal(File.ReadAllBytes(PathOf("b.txt")), File.ReadAllBytes(PathOf("out/b.txt")));
				entries.Remove(entries[0]);
				Assert.Equal(new string[] { "b.txt" }, Names(archive));
			}
			Assert.Equal(new string[] { "b.txt" }, new List<string>(ReadWithDotNet(PathOf("a.zip")).Keys));
		}

		[Fact]
		public void ProgressAndFailEvents()
		{
			using (ZipArchive archive = new ZipArchive(PathOf("a.zip"), FileMode.Create))
			{
				List<ZipProgressEventArgs> progress = new List<ZipProgressEventArgs>();
				// The tree has five items (src/, a.txt, sub/, b.txt, c.md). Cancelling on the
				// third event stops the add at three entries, and 3 of 5 gives 60 percent.
				archive.Progress += delegate(object sender, ZipProgressEventArgs e) { progress.Add(e); e.Cancel = e.Current == 3; };
				archive.Add(WriteTree(), true);
				Assert.Equal(3, progress.Count);
				Assert.Equal(new int[] { 1, 2, 3 }, progress.ConvertAll(e => e.Current));
				Assert.All(progress, e => Assert.Equal(5, e.Total));
				Assert.Equal(60f, progress[2].Percent);
				Assert.Equal(3, archive.Entries.Count);
			}

			using (ZipArchive archive = new ZipArchive(PathOf("b.zip"), FileMode.Create))
			{
				archive.Add(new string[] { WriteFile("z.txt", 10, 1), WriteFile("y.txt", 10, 2), WriteFile("x.txt", 10, 3) });
				// x.txt and y.txt already exist in out, so extracting without overwrite clashes on
				// them.
				WriteFile("out/x.txt", 1, 4);
				WriteFile("out/y.txt", 1, 5);
				List<ZipFailEventArgs> failures = CollectFailures(archive);
				archive.ExtractTo(PathOf("out"));
				Assert.Single(failures);
				// The first run stops at its first clash without writing z.txt; the thrown entry
				// below shows x.txt is met first although z.txt was added first.
				Assert.False(File.Exists(PathOf("out/z.txt")));

				ZipRecoveryAction action = ZipRecoveryAction.Ignore;
				// ThrowException is set only for Abort, which makes ExtractTo throw a ZipException
				// naming the entry.
				archive.Fail += delegate(object sender, ZipFailEventArgs e) { e.RecoveryAction = action; e.ThrowException = action == ZipRecoveryAction.Abort; };
				archive.ExtractTo(PathOf("out"));
				// With Ignore both clashes are reported (1 + 2 = 3) and z.txt is written.
				Assert.Equal(3, failures.Count);
				Assert.True(File.Exists(PathOf("out/z.txt")));

				action = ZipRecoveryAction.Abort;
				ZipException thrown = Assert.Throws<ZipException>(() => archive.ExtractTo(PathOf("out")));
				Assert.Equal("x.txt", thrown.Entry.FileName);
			}
		}

		[Fact]
		public void ZipEntryReadsTheFirstLocalEntry()
		{
			using (ZipArchive archive = new ZipArchive(PathOf("a.zip"), FileMode.Create))
			{
				archive.Add(WriteFile("first.txt", 5000, 1), CompressionLevel.Best);
				archive.Add(WriteFile("second.txt", 10, 2));
			}
			using (FileStream stream = File.OpenRead(PathOf("a.zip")))
			{
				// Built from a stream at offset 0, the entry describes the first local entry only.
				ZipEntry entry = new ZipEntry(stream);
				Assert.Equal("first.txt", entry.FileName);
				Assert.Equal(5000, entry.UncompressedSize);
				Assert.Equal(0, entry.ArchiveFileOffset);
				// The local header is 30 bytes, plus the 9-byte name "first.txt", plus the
				// compressed data.
				Assert.Equal(30 + 9 + entry.CompressedSize, entry.ArchiveFileSize);
				Assert.Equal(CompressionLevel.Best, entry.CompressionLevel);
			}
		}

		[Fact]
		public void ExceptionMessagesAndSerialization()
		{
			// The outer and inner messages are joined with a space and end in one period, whether
			// or not the inner one had it.
			Assert.Equal("Outer Inner.", new ZipException("Outer", new IOException("Inner.")).Message);
			Assert.Equal("Outer Inner.", new ZipException("Outer", new IOException("Inner")).Message);

			ZipBadCrc32Exception exception = new ZipBadCrc32Exception(0x1F);
			Assert.EndsWith(". 0x1F", exception.Message);
			SerializationInfo info = new SerializationInfo(typeof(ZipBadCrc32Exception), new FormatterConverter());
			exception.GetObjectData(info, new StreamingContext());
			// GetObjectData followed by the serialization constructor must round-trip the CRC as
			// the uint 0x1F.
			Assert.Equal(0x1Fu, new DeserializedCrc(info).CRC32);
		}

		private class DeserializedCrc : ZipBadCrc32Exception
		{
			/// <summary>
			/// Gives the test a way to call the base serialization constructor.
			/// </summary>
			public DeserializedCrc(SerializationInfo info) : base(info, new StreamingContext()) { }
		}

		[Fact]
		public void ArchiveAfterAStubOpensFromItsCentralDirectory()
		{
			string zip = PathOf("sfx.zip");
			using (FileStream stream = new FileStream(zip, FileMode.Create))
			{
				// The stub moves every local header away from offset 0, so the archive has to be
				// found from its end.
				stream.Write(Encoding.ASCII.GetBytes("#!/bin/sh stub before the archive\n"));
				using (NetZip.ZipArchive net = new NetZip.ZipArchive(stream, NetZip.ZipArchiveMode.Create))
				{
					net.CreateEntry("dir/");
					using (Stream entry = net.CreateEntry("dir/file.txt").Open())
					{
						entry.Write(File.ReadAllBytes(WriteFile("file.txt", 20000, 1)));
					}
				}
			}
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
			{
				Assert.Equal(new string[] { "dir/", "dir/file.txt" }, Names(archive));
				Assert.Equal(20000, archive.Entries[1].UncompressedSize);
				Assert.True(archive.Test());
				// BuildTree is needed to write dir/file.txt into out/dir.
				archive.BuildTree = true;
				archive.ExtractTo(PathOf("out"));
			}
			Assert.Equal(File.ReadAllBytes(PathOf("file.txt")), File.ReadAllBytes(PathOf("out/dir/file.txt")));
		}
	}
}
