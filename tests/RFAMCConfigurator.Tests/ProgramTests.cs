using System;
using System.IO;
using System.Text;
using Xunit;

// Main sets the process-wide exit code and appends to one log file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.SetupGen.RFAMCConfigurator.Tests
{
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// Each test gets a fresh directory, which Dispose deletes.
		/// </summary>
		private readonly string directory = Path.Combine(Path.GetTempPath(), "RFAMCConfiguratorTests", Guid.NewGuid().ToString("N"));

		private string ConfigFile
		{
			get
			{
				return Path.Combine(this.directory, "RFAMCCFG.dat");
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(this.directory))
			{
				Directory.Delete(this.directory, true);
			}
		}

		private int Run(params string[] args)
		{
			// Main only sets Environment.ExitCode. Clearing it first keeps an earlier run's code
			// from being read, and clearing it after keeps a deliberately failing run from
			// becoming the test host's exit code.
			Environment.ExitCode = 0;
			Program.Main(args);
			int exitCode = Environment.ExitCode;
			Environment.ExitCode = 0;
			return exitCode;
		}

		[Fact]
		public void UsageIsPrintedAndNothingWritten()
		{
			TextWriter console = Console.Out;

			foreach (string flag in new[] { "-h", "-help" })
			{
				StringWriter output = new StringWriter();
				Console.SetOut(output);

				try
				{
					Assert.Equal(0, this.Run(flag, "-cfg:" + this.directory, "-f:a.dll"));
				}
				finally
				{
					Console.SetOut(console);
				}

				Assert.Contains("RFAMCConfigurator -cfg:<configfiledirectory> -f:<filename> inserts", output.ToString());
				Assert.False(Directory.Exists(this.directory));
			}
		}

		[Fact]
		public void InsertCreatesDirectoryAndAppendsOnlyNewNames()
		{
			Assert.Equal(0, this.Run("-cfg:" + this.directory, "-f:a.dll"));
			Assert.Equal(0, this.Run("-cfg:" + this.directory, "-f:b.dll"));
			Assert.Equal(0, this.Run("-cfg:" + this.directory, "-f:A.DLL"));
			Assert.Equal(0, this.Run("-cfg:" + this.directory, "-f:a"));

			// The file is UTF-16 with a byte order mark. A.DLL counts as a duplicate of a.dll, but
			// "a" does not.
			string expected = "\uFEFFa.dll" + Environment.NewLine + "b.dll" + Environment.NewLine + "a" + Environment.NewLine;
			Assert.Equal(expected, Encoding.Unicode.GetString(File.ReadAllBytes(this.ConfigFile)));
		}

		[Fact]
		public void DeleteRemovesEveryLineEqualToTheName()
		{
			Directory.CreateDirectory(this.directory);
			File.WriteAllLines(this.ConfigFile, new[] { "a.dll", "b.dll", "A.DLL", "a.dll.bak" }, Encoding.Unicode);

			// Only whole lines equal to the name, ignoring case, are removed, so a.dll.bak stays.
			Assert.Equal(0, this.Run("-del", "-cfg:" + this.directory, "-f:a.dll"));
			Assert.Equal(new[] { "b.dll", "a.dll.bak" }, File.ReadAllLines(this.ConfigFile, Encoding.Unicode));

			// -r works the same as -del.
			Assert.Equal(0, this.Run("-r", "-cfg:" + this.directory, "-f:B.dll"));
			Assert.Equal(new[] { "a.dll.bak" }, File.ReadAllLines(this.ConfigFile, Encoding.Unicode));
		}

		[Fact]
		public void ChecksEndWithTheirExitCodes()
		{
			string cfg = "-cfg:" + this.directory;

			Assert.Equal(1, this.Run("-f:a.dll"));
			Assert.Equal(2, this.Run(cfg));
			Assert.Equal(3, this.Run(cfg, "-f:"));
			// Deleting from a missing file ends with 4 and creates no directory.
			Assert.Equal(4, this.Run("-del", cfg, "-f:a.dll"));
			Assert.False(Directory.Exists(this.directory));

			Directory.CreateDirectory(this.directory);
			File.WriteAllText(this.ConfigFile, string.Empty);
			Assert.Equal(5, this.Run("-r", cfg, "-f:a.dll"));

			// A failed read or write is reported, not shown as success.
			using (new FileStream(this.ConfigFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
			{
				// The open handle with FileShare.None makes Main's file access fail.
				Assert.Equal(6, this.Run(cfg, "-f:a.dll"));
			}
		}

		[Fact]
		public void RunIsAppendedToTheLog()
		{
			string log = Path.Combine(Path.GetTempPath(), "torneTecInstaller", "RFAMCCollector.log");
			// The log is shared with every run on the machine, so only the text appended by this
			// run is checked.
			string before = File.Exists(log) ? File.ReadAllText(log, Encoding.Unicode) : string.Empty;

			this.Run("-cfg:" + this.directory, "-f:log.dll");

			string after = File.ReadAllText(log, Encoding.Unicode);
			Assert.StartsWith(before, after);
			string run = after.Substring(before.Length);
			Assert.Contains(": Name: RFAMCConfigurator.dll\tVersion: 1.0.0.0", run);
			Assert.Contains(": Command Line: -cfg:" + this.directory + " -f:log.dll", run);
			Assert.EndsWith(": Finished" + Environment.NewLine, run);
		}

		[Fact]
		public void ParserReadsTheDescribedForms()
		{
			// A bare word that follows a value is dropped. A value is split only at its first
			// colon or equals sign, so drive letters stay whole.
			CmdArgParser parser = new CmdArgParser(new[] { "-p", "v", "-q:v 2", "/r=\"multi word\"", "--flag", "-s", "'quoted'", "-d", "D:\\dir", "-cfg:C:\\dir", "dropped" });

			Assert.Equal(new object[] { "v" }, parser["p"].ToArray());
			Assert.Equal(new object[] { "v 2" }, parser["q"].ToArray());
			Assert.Equal(new object[] { "multi word" }, parser["r"].ToArray());
			Assert.Empty(parser["flag"]);
			Assert.Equal(new object[] { "quoted" }, parser["s"].ToArray());
			Assert.Equal(new object[] { "D:\\dir" }, parser["d"].ToArray());
			Assert.Equal(new object[] { "C:\\dir" }, parser["cfg"].ToArray());
			Assert.Null(parser["absent"]);

			// A repeated parameter keeps its first value and hands none on to the next one.
			parser = new CmdArgParser(new[] { "-f", "a", "-f", "b", "-cfg", "c", "-f", "d", "-g:e" });

			Assert.Equal(new object[] { "a" }, parser["f"].ToArray());
			Assert.Equal(new object[] { "c" }, parser["cfg"].ToArray());
			Assert.Equal(new object[] { "e" }, parser["g"].ToArray());
		}
	}
}
