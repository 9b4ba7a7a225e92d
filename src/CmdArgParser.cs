using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.RFAMCConfigurator
{
	/// <summary>
	/// Command Line Argument Parser
	/// </summary>
	public class CmdArgParser
	{
		/// <summary>
		/// Parameter List
		/// </summary>
		private readonly Hashtable parameters;

		/// <summary>
		/// Initializes a new instance of the instance <see cref="CmdArgParser"/> class
		/// </summary>
		/// <param name="arguments">Command Line Arguments to parse in the form: {-,/,--}param{ ,=,:}((",')value(",'))</param>
		public CmdArgParser(string[] arguments)
		{
			this.parameters = new Hashtable();
			// Splits off a leading -, -- or / and the first = or :. The count of 3 keeps later
			// separators in the value, so -cfg:C:\dir gives "", "cfg", "C:\dir". An argument
			// without a leading -, -- or / is not split, so a value such as C:\dir stays whole.
			Regex splitRegex = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			// Strips at most one leading and one trailing quote, so 'a b' becomes a b.
			Regex removeQuotesRegex = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			string currentParameter = null;
			string[] parts;
			ArrayList values = new ArrayList();

			// Valid parameter forms:
			// {-,/,--}param{ ,=,:}((",')value(",'))
			// Examples: 
			// -param1 value1  
			// -param2:value 2
			// param3="Multiword value" param4
			foreach (string txt in arguments)
			{
				// Look for new parameters (-,/ or --) and a possible enclosed value (=,:)
				parts = (txt.StartsWith("-") || txt.StartsWith("/")) ? splitRegex.Split(txt, 3) : new string[] { txt };

				switch (parts.Length)
				{
					// Found a value (for the last parameter found!!!!)
					case 1:
						// A bare value with no pending parameter is dropped.
						if (currentParameter != null)
						{
							parts[0] = removeQuotesRegex.Replace(parts[0], "$1");
							values.Add(parts[0]);
						}

						continue;

					// Found a parameter
					case 2:

						// Previous parameter had no value, so store it now
						if (currentParameter != null && !this.parameters.ContainsKey(currentParameter))
						{
							// The first occurrence of a parameter wins and later duplicates are
							// ignored. A parameter without a value is stored with an empty list,
							// so looking up a flag gives non-null.
							this.parameters.Add(currentParameter, values);
						}

						values = new ArrayList();
						currentParameter = parts[1];
						continue;

					// Found a parameter with an enclosed value
					case 3:
						break;

					default:
						continue;
				}

				// When a parameter is found, the value 
				// (if enclosed in the same string) is 
				// at parts[2].
				if (parts.Length == 3)
				{
					if (currentParameter != null && !this.parameters.ContainsKey(currentParameter))
					{
						this.parameters.Add(currentParameter, values);
					}

					values = new ArrayList();
					currentParameter = parts[1];
					parts[2] = removeQuotesRegex.Replace(parts[2], "$1");
					values.Add(parts[2]);

					// An enclosed value closes the parameter, so a bare value that follows it is
					// dropped.
					if (!this.parameters.ContainsKey(currentParameter))
					{
						this.parameters.Add(currentParameter, values);
					}

					currentParameter = null;
					values = new ArrayList();
				}
			}

			// In case a parameter is still being processed
			if (currentParameter != null && !this.parameters.ContainsKey(currentParameter))
			{
				this.parameters.Add(currentParameter, values);
			}
		}

		/// <summary>
		/// Gets the Parameter List
		/// </summary>
		public Hashtable Parameters
		{
			get
			{
				return this.parameters;
			}
		}

		/// <summary>
		/// Gets the ArrayList of Values for Parameter at Array Index "key"
		/// </summary>
		public ArrayList this[string key]
		{
			get
			{
				// Returns null for a parameter that was not given. Keys are case-sensitive, so
				// -CFG does not match "cfg".
				return (ArrayList)this.parameters[key];
			}
		}
	}
}
