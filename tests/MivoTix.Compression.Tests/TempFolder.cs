using System;
using System.Collections.Generic;
using System.IO;
using MivoTix.Compression;
using NetZip = System.IO.Compression;

namespace MivoTix.Compression.Tests
{
	/// <summary>A temporary folder for one test, with the files and archives it makes.</summary>
	public abstract class TempFolder : IDisposable
	{
		/// <summary>Below the working folder, so that a relative path to it needs no "..".</summary>
		protected readonly string _root = Path.Combine(Environment.CurrentDirectory, "mivotix-" + Guid.NewGuid().ToString("N"));

		protected TempFolder()
		{
			Directory.CreateDirectory(_root);
		}

		public void Dispose()
		{
			Directory.Delete(_root, true);
		}

		protected string PathOf(string name)
		{
			return Path.Combine(_root, name);
		}

		/// <summary>Writes size bytes of text that deflates, different for each seed.</summary>
		protected string WriteFile(string name, int size, int seed)
		{
			Random random = new Random(seed);
			byte[] data = new byte[size];
			for (int i = 0; i < size; i++)
			{
				data[i] = (byte)(random.Next(4) == 0 ? 'a' + random.Next(26) : "zip entry "[i % 10]);
			}
			string file = PathOf(name);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, data);
			return file;
		}

		/// <summary>src/a.txt, src/sub/b.txt and src/sub/c.md</summary>
		protected string WriteTree()
		{
			WriteFile("src/a.txt", 5000, 1);
			WriteFile("src/sub/b.txt", 3000, 2);
			WriteFile("src/sub/c.md", 100, 3);
			return PathOf("src");
		}

		protected static List<ZipFailEventArgs> CollectFailures(ZipArchive archive)
		{
			List<ZipFailEventArgs> failures = new List<ZipFailEventArgs>();
			archive.Fail += delegate(object sender, ZipFailEventArgs e) { failures.Add(e); };
			return failures;
		}

		protected static List<string> Names(ZipArchive archive)
		{
			List<string> names = new List<string>();
			foreach (ZipEntry entry in archive.Entries)
			{
				names.Add(entry.FileName);
			}
			return names;
		}

		/// <summary>The names and bytes of the files that .NET's own zip reader finds in an archive.</summary>
		protected static Dictionary<string, byte[]> ReadWithDotNet(string zip)
		{
			Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
			using (NetZip.ZipArchive archive = NetZip.ZipFile.OpenRead(zip))
			{
				foreach (NetZip.ZipArchiveEntry entry in archive.Entries)
				{
					using (Stream stream = entry.Open())
					using (MemoryStream memory = new MemoryStream())
					{
						stream.CopyTo(memory);
						files.Add(entry.FullName, memory.ToArray());
					}
				}
			}
			return files;
		}
	}
}
