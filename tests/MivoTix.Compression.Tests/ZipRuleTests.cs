/*
 * Checks the rules the archive class enforces: argument checks, refusal of unknown names,
 * extraction paths leaving the target folder, damaged or unsupported input, and the layout of an
 * archive with no entries. Damaged archives are built by patching single bytes of a sound archive
 * at offsets worked out from zip record sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoTix.Compression;
using Xunit;
using NetZip = System.IO.Compression;

namespace MivoTix.Compression.Tests
{
	/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
	public class ZipRuleTests : TempFolder
	{
		[Fact]
		public void NullArgumentsAndUnknownNamesAreRefused()
		{
			using (ZipArchive archive = new ZipArchive(PathOf("a.zip"), FileMode.Create))
			{
				archive.Add(WriteFile("a.txt", 10, 1));
				ArgumentNullException nullFile = Assert.Throws<ArgumentNullException>(() => archive.Add((string)null));
				Assert.StartsWith("The file name cannot be null", nullFile.Message);
				Assert.Throws<ArgumentNullException>(() => archive.Add((string[])null));
				Assert.Throws<ArgumentNullException>(() => archive.Entries.Add(null));

				// _root comes from the base class.
				ZipException unknown = Assert.Throws<ZipException>(() => archive.ExtractTo(_root, "no-such-name"));
				Assert.Equal("The archive holds no entry with that name.", unknown.Message);
				// One unknown name stops the call before anything is removed.
				Assert.Throws<ZipException>(() => archive.Remove(new string[] { "a.txt", "no-such-name" }));
				Assert.Equal(new string[] { "a.txt" }, Names(archive));
			}
		}

		[Fact]
		public void ExtractRefusesNamesOutsideTheFolderAndFoldersWithoutBuildTree()
		{
			string zip = PathOf("evil.zip");
			using (NetZip.ZipArchive net = NetZip.ZipFile.Open(zip, NetZip.ZipArchiveMode.Create))
			{
				// Each file's content is its own name, so an extracted file shows which entry
				// wrote it; the ".." names point above the destination.
				foreach (string name in new string[] { "sub/", "../evil.txt", "sub/../../evil.txt", "sub/ok.txt" })
				{
					NetZip.ZipArchiveEntry entry = net.CreateEntry(name);
					using (StreamWriter writer = new StreamWriter(entry.Open()))
					{
						writer.Write(name.EndsWith("/") ? "" : name);
					}
				}
			}
			string folder = Directory.CreateDirectory(PathOf("dest/out")).FullName;
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
			{
				List<ZipFailEventArgs> failures = CollectFailures(archive);
				archive.ExtractTo(folder);
				// Without BuildTree, only the folder entry sub/ is reported.
				Assert.Equal("sub/", Assert.Single(failures).Entry.FileName);
				Assert.Contains("BuildTree is off", failures[0].Exception.Message);
			}
			// The same refusals must hold for a relative and an absolute destination.
			foreach (string destination in new string[] { Path.GetRelativePath(Environment.CurrentDirectory, folder), folder })
			{
				using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
				{
					List<ZipFailEventArgs> failures = CollectFailures(archive);
					// Ignore keeps extraction going, so both escaping names are reported while
					// sub/ok.txt is still written.
					archive.Fail += delegate(object sender, ZipFailEventArgs e) { e.RecoveryAction = ZipRecoveryAction.Ignore; };
					archive.BuildTree = true;
					archive.OverwriteExisting = true;
					archive.ExtractTo(destination);
					Assert.Equal(new string[] { "../evil.txt", "sub/../../evil.txt" }, failures.ConvertAll(e => e.Entry.FileName));
				}
			}
			Assert.False(File.Exists(PathOf("dest/evil.txt")));
			Assert.Equal("sub/ok.txt", File.ReadAllText(PathOf("dest/out/sub/ok.txt")));
		}

		[Fact]
		public void DamagedOrUnsupportedArchivesAreRefused()
		{
			string zip = PathOf("a.zip");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				archive.Add(WriteFile("a.txt", 100, 1));
			}
			byte[] sound = File.ReadAllBytes(zip);
			// The single central record starts at the length minus the 22-byte end record, minus
			// 46 bytes, minus the 5-byte name "a.txt".
			int central = sound.Length - 22 - (46 + 5);
			// Offset 6 is the low byte of the local header's flag field; setting bit 0 marks the
			// entry as encrypted.
			AssertOpenFails(Patched(sound, 6, 1), "Encrypted entries are not supported");
			// Offset 4 of the end record is this disk's number; a nonzero value means a spanned
			// archive.
			AssertOpenFails(Patched(sound, sound.Length - 22 + 4, 1), "Archives spanned over several disks are not supported");
			// Zeroing the first signature byte of the central record makes it unrecognisable.
			AssertOpenFails(Patched(sound, central, 0), "The archive is damaged or is not a zip archive");
			// Zeroing the local header's first signature byte makes reading an entry from the
			// stream fail.
			Assert.Throws<ZipException>(() => new ZipEntry(new MemoryStream(Patched(sound, 0, 0))));

			// With bytes before the first local header, the entry comes from its central record.
			byte[] stubbed = new byte[sound.Length + 4];
			Array.Copy(sound, 0, stubbed, 4, sound.Length);
			// With four stub bytes in front, the central record's local header offset (at +42) and
			// the end record's central directory offset (6 bytes before the end) both grow by 4.
			stubbed[4 + central + 42] += 4;
			stubbed[stubbed.Length - 6] += 4;
			File.WriteAllBytes(zip, stubbed);
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Open, FileAccess.Read))
			{
				Assert.True(archive.Test());
			}
			// Offset 8 of the central record is its flag field, so encryption is detected from the
			// central record too.
			AssertOpenFails(Patched(stubbed, 4 + central + 8, 1), "Encrypted entries are not supported");
		}

		private static byte[] Patched(byte[] bytes, int offset, byte value)
		{
			byte[] patched = (byte[])bytes.Clone();
			patched[offset] = value;
			return patched;
		}

		private void AssertOpenFails(byte[] bytes, string cause)
		{
			File.WriteAllBytes(PathOf("bad.zip"), bytes);
			ZipException exception = Assert.Throws<ZipException>(() => new ZipArchive(PathOf("bad.zip"), FileMode.Open, FileAccess.Read));
			Assert.StartsWith("The archive could not be opened", exception.Message);
			Assert.Contains(cause, exception.Message);
		}

		[Fact]
		public void AnArchiveWithNoEntriesKeepsItsComment()
		{
			string zip = PathOf("a.zip");
			using (ZipArchive archive = new ZipArchive(zip, FileMode.Create))
			{
				archive.Comment = "hi";
			}
			// The 22-byte end record plus the 2-byte comment "hi".
			Assert.Equal(22 + 2, new FileInfo(zip).Length);
			using (NetZip.ZipArchive net = NetZip.ZipFile.OpenRead(zip))
			{
				Assert.Empty(net.Entries);
				Assert.Equal("hi", net.Comment);
			}
		}
	}
}
