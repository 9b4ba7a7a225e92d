using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace torneTec.SetupGen.RFAMCConfigurator
{
	public class Program
	{
		private static bool DeleteMode { get; set; }
		private static string LogFileName { get; set; }

		/// <summary>
		/// Exit codes are 1 for a missing cfg, 2 for a missing f, 3 for an empty f, 4 for a missing
		/// config file in delete mode, 5 for an empty one in delete mode and 6 for an error that
		/// is caught and logged. Otherwise the code stays 0.
		/// </summary>
		public static void Main(string[] args) 
		{	
			CmdArgParser arguments = new CmdArgParser(args);
			Program.DeleteMode = false;
            Program.LogFileName = Path.Combine(Path.GetTempPath(), "torneTecInstaller", "RFAMCCollector.log");

			// The log directory must exist before the first LogError call, since the StreamWriter
			// there does not create directories.
			FileInfo logFile = new FileInfo(Program.LogFileName);

			if ((logFile.Directory != null) && !logFile.Directory.Exists)
			{
				logFile.Directory.Create();
			}

			Program.LogFileVersion();

			string line = string.Format("Command Line: {0}", string.Join(" ", args));

			Program.LogError(string.Empty);            
			System.Console.WriteLine(line);
			Program.LogError(line);
			Program.LogError(string.Empty);

			try
			{
				if ((arguments["h"] != null) || (arguments["help"] != null))
				{
					Program.Usage();
					return;
				}

				// A parameter given without a value has an empty list.
				if ((arguments["cfg"]==null) || (arguments["cfg"].Count == 0) || (arguments["cfg"][0]==null))
				{
					Program.Usage();
					Program.LogError("Missing or incorrect parameter cfg.");
					Environment.ExitCode = 1;
					return;
				}

				if ((arguments["f"] == null) || (arguments["f"].Count == 0) || (arguments["f"][0] == null))
				{
					Program.Usage();
					Program.LogError("Missing or incorrect parameter f.");
					Environment.ExitCode = 2;
					return;
				}

				if (string.IsNullOrEmpty(arguments["f"][0].ToString()))
				{
					Program.Usage();
					Program.LogError("The contents of the file parameter is an empty string.");
					Environment.ExitCode = 3;
					return;
				}

				// -del and -r are flags, and any value given with them is ignored.
				if ((arguments["del"] != null) || (arguments["r"] != null))
				{
					Program.DeleteMode = true;
					Program.LogError("Running in delete mode");
				}

				// The config directory is created only for inserts. A delete against a missing
				// directory ends with exit code 4.
				if (!Program.DeleteMode)
				{
					string configDirectory = arguments["cfg"][0].ToString();

					DirectoryInfo info = new DirectoryInfo(configDirectory);

					if (!info.Exists)
					{
						info.Create();

						Program.LogError("Created directory " + info.FullName);
					}
				}

				string configFile = ConstructConfigFileName(arguments["cfg"][0].ToString());

				if (!Program.DeleteMode)
				{
					Program.LogError("Inserting new line into configuration file.");

					Program.InsertIntoTextFile(configFile, arguments["f"][0].ToString());
				}
				else
				{
					if (!File.Exists(configFile))
					{
						Program.LogError(string.Format("The configuration file '{0}' does not exist.",configFile));
						Environment.ExitCode = 4;
						return;
					}

					// Read only to report an empty file with exit code 5; RemoveFromTextFile reads
					// the file again.
					string[] lines = File.ReadAllLines(configFile, Encoding.Unicode);

					if (!lines.Any())
					{
						Program.LogError(string.Format("The configuration file '{0}' is empty.", configFile));
						Environment.ExitCode = 5;
						return;
					}

					Program.LogError(string.Format("Removing entry '{0}' from configuration file",
									  arguments["f"][0]));

					Program.RemoveFromTextFile(configFile, arguments["f"][0].ToString());
				}
			} 

			catch (IOException ioException)
			{
				Program.LogError("An IO exception occured.");

				if (ioException.InnerException != null)
				{
					Program.LogError(ioException.InnerException.Message);
				}

				Program.LogError(ioException.Message);
				Environment.ExitCode = 6;
			}
		
			catch (ArgumentException argException)
			{
				Program.LogError("An argument exception occured.");

				if (argException.InnerException != null)
				{
					Program.LogError(argException.InnerException.Message);
				}

				Program.LogError(argException.Message);
				Environment.ExitCode = 6;
			}
	
			catch (System.Security.SecurityException securityException)
			{
				Program.LogError("A security exception occured.");

				if (securityException.InnerException != null)
				{
					Program.LogError(securityException.InnerException.Message);
				}

				Program.LogError(securityException.Message);
				Environment.ExitCode = 6;
			}

			catch (UnauthorizedAccessException accessException)
			{
				Program.LogError("An unauthorized access exception occured.");

				if (accessException.InnerException != null)
				{
					Program.LogError(accessException.InnerException.Message);
				}

				Program.LogError(accessException.Message);
				Environment.ExitCode = 6;
			}
	
			catch (NullReferenceException nullRefExc)
			{
				Program.LogError("A null reference exception occured.");

				if (nullRefExc.InnerException != null)
				{
					Program.LogError(nullRefExc.InnerException.Message);
				}

				Program.LogError(nullRefExc.Message);
				Environment.ExitCode = 6;
			}

			Program.LogError("Finished");

			System.Console.WriteLine("Finished.");
		}

		private static void Usage()
		{
			System.Console.WriteLine("(c) 2016, torneTec GmbH. All rights reserved.");
			System.Console.WriteLine("Usage:");

			System.Console.WriteLine("RFAMCConfigurator [-h, -help] displays this usage message.");

            System.Console.WriteLine("RFAMCConfigurator -cfg:<configfiledirectory> -f:<filename> inserts the filename into the config file in the given directory.");

            System.Console.WriteLine("RFAMCConfigurator -[del,r] -cfg:<configfiledirectory> -f:<filename> removes the filename from the config file in the given directory.");		
		}

		private static string ConstructConfigFileName(string configDirectory)                       
		{
            // Removes embedded line breaks from the directory argument before the file name is
            // appended.
            string path = configDirectory.Replace(Environment.NewLine, string.Empty);

            return Path.Combine(path, "RFAMCCFG.dat");
		}

		private static void InsertIntoTextFile(string configFile,  string fileName)
		{
			if (File.Exists(configFile))
			{
				// Case-insensitive match of the whole line: "FOO.dll" counts as an entry for "foo.dll".
				bool alreadyInBaseList = File.ReadLines(configFile, Encoding.Unicode).Any(line => string.Compare(line, fileName, true, CultureInfo.CurrentCulture) == 0);

				if (alreadyInBaseList)
				{
                    Program.LogError(string.Format("The entry '{0}' already exists in the configuration file.", fileName));

					return;
				}

				using (TextWriter w = new StreamWriter(configFile, true, Encoding.Unicode))
				{
					w.WriteLine(fileName);
                    w.Close();
				}
			}
			else
			{
				// FileMode.Create truncates the file. It is written as UTF-16 (Encoding.Unicode)
				// to match the reads elsewhere.
				using (StreamWriter writer = new StreamWriter(File.Open(configFile, FileMode.Create), Encoding.Unicode))
				{
					writer.WriteLine(fileName);
					writer.Close();				
				}
			}
		}

		private static void RemoveFromTextFile(string configFile, string fileName)
		{
			if (!File.Exists(configFile))
			{
                Program.LogError(string.Format("The configuration file '{0}' does not exist.", configFile));
				
				return;
			}
			
            string tempFile = Path.GetTempFileName();

            string[] lines = File.ReadAllLines(configFile, Encoding.Unicode);
            
            // Same rule as insertion: removing "foo.dll" drops "FOO.dll" but keeps "foo.dll.bak".
            List<string> list = (from l in lines
                                 where !(string.Compare(l, fileName, true, CultureInfo.CurrentCulture) == 0)
                                 select l).ToList();
            File.WriteAllLines(tempFile, list, Encoding.Unicode);

            // File.Move does not overwrite on .NET Framework 4.0, so the old file has to be
            // deleted first.
            File.Delete(configFile);
            File.Move(tempFile, configFile);
		}

		private static void LogError(string msg)
		{
			// The log is reopened and closed for each message, so every entry is on disk before
			// the next step runs.
			using (StreamWriter w = new StreamWriter(Program.LogFileName, true, Encoding.Unicode))
			{
				// "T" is the current culture's long time pattern, so entries carry no date.
				string line = string.Format("{0}: {1}", DateTime.Now.ToString("T"), msg);

				w.WriteLine(line);
				w.Close();
			}
		}

		private static void LogFileVersion()
		{
			Assembly asm = Assembly.GetExecutingAssembly();
			// Reads the file version resource of the running executable, not the assembly version.
			FileVersionInfo fVersionInfo = FileVersionInfo.GetVersionInfo(asm.Location);
			FileInfo fInfo = new FileInfo(asm.Location);

			string line = string.Format("Name: {0}\tVersion: {1}",
			                            fInfo.Name,
			                            fVersionInfo.FileVersion);

			Program.LogError(line);
		}
	}
}
