/*
 * Loads an INI-style text file into an in-memory table of sections and keys, lets callers read and
 * change typed values, and writes the table back in the same format. ReadConfiguration replaces
 * the whole table and remembers the file name. The parameterless Read and Write overloads reuse
 * that name, as does a null file name. Section names are matched upper-cased and key names
 * lower-cased, while each entry keeps the key's original spelling for output. Typed setters go
 * through SetString and typed getters through GetString, so all lookups share the same case rules
 * and argument checks.
 */
using System;
using System.IO;
using System.Collections.Generic;


// data reading configuration

namespace ConfigLib
{
	/// <summary>
	/// Holds one entry. Name keeps the key as written in the file or passed to SetString, while the
	/// dictionary key it sits under is the lower-cased form. Because this is a struct, changing an
	/// entry means reading it, editing the copy and storing it back, as SetString and the
	/// multi-line reader do.
	/// </summary>
	public struct KeyValue
	{
		public string Name;
		public string Value;
	}

	public class ConfigurationData
	{

		private string ConfigFileName;
		/// <summary>
		/// The outer key is the upper-cased section name and the inner key is the lower-cased key
		/// name.
		/// </summary>
		private Dictionary<string, Dictionary<string, KeyValue>> ConfigData;


		//--- constructor

		public ConfigurationData()
		{
			ConfigFileName = null;
			ConfigData = new Dictionary<string, Dictionary<string, KeyValue>>();
		}

		//--- constructor

		public ConfigurationData(string fileName)
		{
			// The returned status is dropped, but ReadConfiguration always assigns ConfigData, so
			// the object is usable (empty) even if the file could not be opened.
			ReadConfiguration(fileName);
		}

		// read config data from file
		// fileName can be null

		public bool ReadConfiguration(string fileName)
		{
			bool status, multiline;
			string line, currentKey;
			int index, lineCount;
			string[] nameValue = new string[2];

			multiline = false;
			currentKey = "";
			lineCount = 0;

			// init var
			ConfigData = new Dictionary<string, Dictionary<string, KeyValue>> ();

			// check file name
			if (fileName == null)
			{
				if (ConfigFileName != null)
					fileName = ConfigFileName;
				else
					fileName = "";
			}
			// The name is remembered before the file is opened, so a later parameterless call
			// reuses it even when this read fails.
			ConfigFileName = fileName;

			status = true;

			// An empty name leaves the table empty and still returns true; status becomes false
			// only when the file cannot be opened. Exceptions while reading lines are not caught,
			// so they reach the caller after the reader is closed.
			if (fileName.Length > 0)
			{
				// open file
				StreamReader fileIn = null;
				try
				{
					fileIn = new StreamReader(fileName);
				}
				catch
				{
					status = false;
				}

				if (fileIn != null)
				{
					// read file
					KeyValuePair<string, Dictionary<string, KeyValue>> sectionData = new KeyValuePair<string, Dictionary<string, KeyValue>>(null, null);

					try
					{
						do
						{
							line = fileIn.ReadLine();
							if (line != null)
							{
								// analyze line
								line = line.Trim();
								if (line.Length > 0)
								{
									// Section names are stored upper-cased and keys lower-cased, which
									// makes lookups ignore case. A second header with the same name
									// goes on with the section read earlier.
									if (line.StartsWith("[") && line.EndsWith("]"))
									{
										// section key
										if (sectionData.Key != null)
										{
											// copy last section to dictionary
											ConfigData[sectionData.Key] = sectionData.Value;
										}

										// create new section with data
										string sectionName = line.Substring(1, line.Length - 2).ToUpper();
										sectionData = new KeyValuePair<string, Dictionary<string, KeyValue>>(sectionName, ConfigData.ContainsKey(sectionName) ? ConfigData[sectionName] : new Dictionary<string, KeyValue>());
										// A header line also ends any multi-line value in
										// progress, even if no closing ">" was seen.
										multiline = false;
									}
									else if (sectionData.Key != null)
									{
										// split name and value
										if (multiline)
										{
											// Inside a multi-line value '=' is not a separator, so
											// the whole trimmed line becomes text.
											index = -1;
										}
										else
										{
											index = line.IndexOf('=');
										}
										// For example, "Size = 10" gives name "Size" and value
										// "10", and "Flag" gives name "Flag" with an empty value.
										// An index of 0 means the line starts with '=', which
										// leaves the name empty, so the line is ignored.
										if (index > 0)
										{
											// name and value
											nameValue[0] = line.Substring(0, index).Trim();
											nameValue[1] = line.Substring(index + 1).Trim();
										}
										else if (index < 0)
										{
											// no value
											nameValue[0] = line.Trim();
											nameValue[1] = "";
										}
										else
										{
											// empty
											nameValue[0] = "";
											nameValue[1] = "";
										}
										if (nameValue[0].Length > 0)
										{
											KeyValue entry;
											string keyName = nameValue[0].ToLower();

											if (!multiline)
											{
												// A leading '<' opens a multi-line value.
												// "<Notes=first" stores name "Notes" with value
												// "first" and sets lineCount to 1, so a following
												// "second" is appended as "first\rsecond". With
												// "<Notes=" lineCount is 0, so the first
												// continuation line replaces the empty value.
												if (nameValue[0][0] == '<')
												{
													// multi line
													nameValue[0] = nameValue[0].Substring(1).Trim();
													keyName = nameValue[0].ToLower();
													multiline = true;
													currentKey = keyName;
													if (nameValue[1].Length > 0)
														lineCount = 1;
													else
														lineCount = 0;
												}

												// insert key
												if (!sectionData.Value.ContainsKey(keyName))
												{
													// When a key repeats within a section, the first
													// value is kept and later ones are dropped.
													entry = new KeyValue();
													entry.Name = nameValue[0];
													entry.Value = nameValue[1];
													sectionData.Value.Add(keyName, entry);
												}
											}
											else if (nameValue[0].Length == 1 && nameValue[0][0] == '>')
											{
												// end of multiline
												multiline = false;
											}
											else
											{
												// add line to string
												entry = sectionData.Value[currentKey];
												// Continuation lines are joined with carriage
												// returns, the same separator WriteConfiguration
												// splits on. Only a line that is exactly ">" after
												// trimming closes the value.
												if (lineCount == 0)
													entry.Value = nameValue[0];
												else
													entry.Value = entry.Value + "\r" + nameValue[0];
												// The edited copy must be stored back because entry
												// is a struct.
												sectionData.Value[currentKey] = entry;
												lineCount++;
											}
										}
									}
								}
							}
						}
						while (line != null);
					}
					finally
					{
						fileIn.Close();
					}

					// The last section has no following header, so it is stored here.
					if (sectionData.Key != null)
					{
						// copy last section to dictionary
						ConfigData[sectionData.Key] = sectionData.Value;
					}
				}
			}
			return status;
		}

		//--- read config data from file

		public bool ReadConfiguration()
		{
			bool status;
			// Without a remembered file name, nothing is read, false is returned and the current
			// data stays as it is.
			if (ConfigFileName != null)
				status = ReadConfiguration(ConfigFileName);
			else
				status = false;
			return status;
		}

		//--- write config data to file

		public bool WriteConfiguration(string fileName)
		{
			if (fileName == null)
			{
				if (ConfigFileName != null)
					fileName = ConfigFileName;
				else
					fileName = "";
			}
			// As in ReadConfiguration, the name is remembered even if the file cannot be created.
			ConfigFileName = fileName;

			bool status = true;

			if (fileName.Length > 0)
			{

				// open file
				StreamWriter fileOut = null;
				try
				{
					// Passing false overwrites any existing file rather than appending to it.
					fileOut = new StreamWriter(fileName, false);
				}
				catch
				{
					status = false;
				}

				if (fileOut != null)
				{

					// write file
					foreach (KeyValuePair<string, Dictionary<string, KeyValue>> sectionData in ConfigData)
					{
						fileOut.WriteLine("[" + sectionData.Key.ToUpper() + "]");
						foreach (KeyValuePair<string, KeyValue> piece in sectionData.Value)
						{
							if (piece.Value.Value != null)
							{
								// A value containing carriage returns is written as a block.
								// "first\rsecond" under Notes becomes "<Notes=", then "\tfirst"
								// and "\tsecond", then ">", which ReadConfiguration reads back
								// into the same value. Each segment is trimmed, so spaces at the
								// edges of its lines are lost.
								string[] segment = piece.Value.Value.Split('\r');
								if (segment.Length == 1)
								{
									fileOut.WriteLine(String.Format("{0}={1}", piece.Value.Name, piece.Value.Value));
								}
								else
								{
									fileOut.WriteLine(String.Format("<{0}=", piece.Value.Name));
									foreach (string s in segment)
									{
										fileOut.WriteLine("\t" + s.Trim());
									}
									fileOut.WriteLine(">");
								}
							}
							else
							{
								// A null value is written as an empty value and reads back as an
								// empty string, not null.
								fileOut.WriteLine(String.Format("{0}=", piece.Value.Name));
							}
						}
						// A blank line separates sections; the reader skips empty lines.
						fileOut.WriteLine();
					}

					fileOut.Close();
				}
			}
			return status;
		}

		//--- write config data to file

		public bool WriteConfiguration()
		{
			bool status;
			if (ConfigFileName != null)
				status = WriteConfiguration(ConfigFileName);
			else
				status = false;
			return status;
		}

		//--- set

		public bool SetString(string sectionName, string keyName, string value)
		{
			bool status = false;

			// Null or empty section or key names return false and change nothing; the value itself
			// may be null.
			if (ConfigData != null && sectionName != null && keyName != null && sectionName.Length > 0 && keyName.Length > 0)
			{
				string section = sectionName.ToUpper();
				string key = keyName.ToLower();

				if (!ConfigData.ContainsKey(section))
				{
					ConfigData.Add(section, new Dictionary<string, KeyValue>());
				}

				KeyValue keyValue;
				// An existing key keeps the spelling it was first stored with. Only a new key
				// takes keyName as given, so after reading "PORT=1", a call with "Port" still
				// writes "PORT".
				if (ConfigData[section].ContainsKey(key))
				{
					// keep name case
					keyValue = ConfigData[section][key];
					keyValue.Value = value;
					ConfigData[section][key] = keyValue;
					status = true;
				}
				else
				{
                    // new
                    keyValue = new KeyValue();
					keyValue.Name = keyName;
					keyValue.Value = value;
					ConfigData[section].Add(key, keyValue);
					status = true;
				}
			}
			return status;
		}

		//--- set

		public bool SetBool(string sectionName, string keyName, bool value)
		{
			bool status;
			if (!value)
				status = SetString(sectionName, keyName, "false");
			else
				status = SetString(sectionName, keyName, "true");
			return status;
		}

		//--- set

		public bool SetInt(string sectionName, string keyName, int value)
		{
			bool status = SetString(sectionName, keyName, value.ToString());
			return status;
		}

		//--- set

		public bool SetDouble(string sectionName, string keyName, double value)
		{
			// ToString uses the current culture, as does Double.TryParse in GetDouble, so values
			// round-trip within one culture.
			bool status = SetString(sectionName, keyName, value.ToString());
			return status;
		}

		//--- get section

		public bool GetSectionKeys(string sectionName, out List<string> sectionKeys)
		{
			bool status = false;
			string section;
			List<string> back = new List<string>();

			if (ConfigData != null && sectionName != null && sectionName.Length > 0)
			{
				section = sectionName.ToUpper();
				if (ConfigData.ContainsKey(section))
				{
					foreach (KeyValuePair<string, KeyValue> entry in ConfigData[section])
					{
						// This collects the stored original spellings, not the lower-cased lookup
						// keys.
						back.Add(entry.Value.Name);
					}
					status = true;
				}
			}
			sectionKeys = back;
			return status;
		}

		//--- get section

		public List<string> GetSectionKeys(string sectionName)
		{
			// An unknown section gives an empty list here, whereas the GetSection overload returns
			// null.
			List<string> back;
			GetSectionKeys(sectionName, out back);
			return back;
		}

		//--- get section

		public bool GetSection(string sectionName, out Dictionary<string, KeyValue> sectionData)
		{
			bool status = false;
			string section;
			Dictionary<string, KeyValue> back = new Dictionary<string, KeyValue>();

			if (ConfigData != null && sectionName != null && sectionName.Length > 0)
			{
				section = sectionName.ToUpper();
				if (ConfigData.ContainsKey(section))
				{
					// This is the stored dictionary itself, so changes the caller makes to it
					// change the configuration.
					back = ConfigData[section];
					status = true;
				}
			}
			sectionData = back;
			return status;
		}

		//--- get section

		public Dictionary<string, KeyValue> GetSection(string sectionName)
		{
			Dictionary<string, KeyValue> back;
			if (!GetSection(sectionName, out back))
				back = null;
			return back;
		}


		//--- get

		public bool GetString(string sectionName, string keyName, string defaultValue, out string value)
		{
			bool status = false;
			string section, key;
			// The default applies only when the section or key is missing; a key stored with a
			// null value yields null and true.
			string back = defaultValue;

			if (ConfigData != null && sectionName != null && keyName != null && sectionName.Length > 0 && keyName.Length > 0)
			{
				section = sectionName.ToUpper();
				key = keyName.ToLower();
				if (ConfigData.ContainsKey(section) && ConfigData[section].ContainsKey(key))
				{
					status = true;
					back = ConfigData[section][key].Value;
				}
			}
			value = back;
			return status;
		}

		//--- get

		public string GetString(string sectionName, string keyName, string defaultValue)
		{
			string back;
			GetString(sectionName, keyName, defaultValue, out back);
			return back;
		}

		//--- get

		public bool GetBool(string sectionName, string keyName, bool defaultValue, out bool value)
		{
			bool status, back;
			string valueStr;

			// The empty default is never used, because status alone decides whether defaultValue
			// applies.
			status = GetString(sectionName, keyName, "", out valueStr);
			if (!status)
			{
				back = defaultValue;
			}
			else
			{
				// A key set to null through SetString reads as false.
				if (valueStr == null)
				{
					back = false;
				}
				else
				{
					valueStr = valueStr.ToLower();
					// The comparison follows lower-casing, so "YES", "On" and "1" give true.
					// Anything else goes to Boolean.TryParse, which yields false for text such as
					// "maybe" while status stays true.
					if (valueStr.CompareTo("yes") == 0 || valueStr.CompareTo("true") == 0 || valueStr.CompareTo("on") == 0 || valueStr.CompareTo("1") == 0)
					{
						back = true;
					}
					else
					{
						Boolean.TryParse(valueStr, out back);
					}
				}
			}

			value = back;
			return status;
		}

		//--- get

		public bool GetBool(string sectionName, string keyName, bool defaultValue)
		{
			bool back;
			GetBool(sectionName, keyName, defaultValue, out back);
			return back;
		}

		//--- get

		public bool GetInt(string sectionName, string keyName, int defaultValue, out int value)
		{
			bool status;
			int back;
			string valueStr;

			status = GetString(sectionName, keyName, "", out valueStr);
			if (!status)
			{
				back = defaultValue;
			}
			else
			{
				// When the key exists but does not parse, TryParse leaves 0 rather than
				// defaultValue and status is still true; for example, "12abc" gives 0.
				Int32.TryParse(valueStr, out back);
			}

			value = back;
			return status;
		}

		//--- get

		public int GetInt(string sectionName, string keyName, int defaultValue)
		{
			int back;
			GetInt(sectionName, keyName, defaultValue, out back);
			return back;
		}

		//--- get

		public bool GetDouble(string sectionName, string keyName, double defaultValue, out double value)
		{
			bool status;
			double back;
			string valueStr;

			status = GetString(sectionName, keyName, "", out valueStr);
			if (!status)
			{
				back = defaultValue;
			}
			else
			{
				// As with integers, unparsable text gives 0 with status true, not defaultValue.
				Double.TryParse(valueStr, out back);
			}

			value = back;
			return status;
		}

		//--- get

		public double GetDouble(string sectionName, string keyName, double defaultValue)
		{
			double back;
			GetDouble(sectionName, keyName, defaultValue, out back);
			return back;
		}

	}
}
