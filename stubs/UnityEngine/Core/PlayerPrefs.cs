// Stand-in for Unity's PlayerPrefs: kept in PlayerPrefs.txt under Application.persistentDataPath, read on first use, written on every change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> itsValues;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		#region Access
		public static int GetInt(string theKey, int theDefault)
		{
			object aValue;
			return Values.TryGetValue(theKey, out aValue) && aValue is int anInt ? anInt : theDefault;
		}

		public static void SetInt(string theKey, int theValue)
		{
			Values[theKey] = theValue;
			// The file is written at once on each change here, as in SetString and DeleteAll,
			// whereas Unity keeps changes in memory until PlayerPrefs.Save or a normal quit.
			Save();
		}

		public static string GetString(string theKey, string theDefault)
		{
			object aValue;
			return Values.TryGetValue(theKey, out aValue) && aValue is string aString ? aString : theDefault;
		}

		public static void SetString(string theKey, string theValue)
		{
			Values[theKey] = theValue ?? "";
			Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}
		#endregion

		#region File
		// One entry a line: type (i, f, s), tab, key, tab, value; key and string value escaped.
		private static Dictionary<string, object> Values
		{
			get
			{
				if (itsValues == null)
				{
					itsValues = new Dictionary<string, object>();
					Load();
				}
				return itsValues;
			}
		}

		private static void Load()
		{
			string aPath = FilePath;
			if (!File.Exists(aPath))
			{
				return;
			}
			foreach (string aLine in File.ReadAllLines(aPath, Encoding.UTF8))
			{
				string[] aParts = aLine.Split('\t');
				if (aParts.Length != 3)
				{
					continue;
				}
				string aKey = Unescape(aParts[1]);
				switch (aParts[0])
				{
					case "i":
						int anInt;
						if (int.TryParse(aParts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out anInt))
						{
							itsValues[aKey] = anInt;
						}
						break;
					case "f":
						float aFloat;
						if (float.TryParse(aParts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out aFloat))
						{
							itsValues[aKey] = aFloat;
						}
						break;
					case "s":
						itsValues[aKey] = Unescape(aParts[2]);
						break;
				}
			}
		}

		public static void Save()
		{
			if (itsValues == null)
			{
				return;
			}
			StringBuilder aText = new StringBuilder();
			foreach (KeyValuePair<string, object> anEntry in itsValues)
			{
				if (anEntry.Value is int anInt)
				{
					aText.Append("i\t").Append(Escape(anEntry.Key)).Append('\t').Append(anInt.ToString(CultureInfo.InvariantCulture)).Append('\n');
				}
				else if (anEntry.Value is float aFloat)
				{
					aText.Append("f\t").Append(Escape(anEntry.Key)).Append('\t').Append(aFloat.ToString("R", CultureInfo.InvariantCulture)).Append('\n');
				}
				else
				{
					aText.Append("s\t").Append(Escape(anEntry.Key)).Append('\t').Append(Escape((string)anEntry.Value)).Append('\n');
				}
			}
			File.WriteAllText(FilePath, aText.ToString(), Encoding.UTF8);
		}

		private static string Escape(string theText)
		{
			return theText.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string theText)
		{
			StringBuilder aResult = new StringBuilder();
			for (int i = 0; i < theText.Length; i++)
			{
				char aChar = theText[i];
				if (aChar == '\\' && i + 1 < theText.Length)
				{
					i++;
					char aNext = theText[i];
					aResult.Append(aNext == 't' ? '\t' : aNext == 'n' ? '\n' : aNext == 'r' ? '\r' : aNext);
				}
				else
				{
					aResult.Append(aChar);
				}
			}
			return aResult.ToString();
		}

		// Forgets the values read, so that the next use reads the file under the current persistentDataPath (Engine.Reset).
		internal static void Reset()
		{
			itsValues = null;
		}
		#endregion
	}
}
