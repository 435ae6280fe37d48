// Replacement for PreviewLabs.PlayerPrefs, written from this project's callers.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PreviewLabs
{
	// Values live in memory; Flush writes them to PlayerPrefs.txt, one "type value key" line each.
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> _Values;

		static PlayerPrefs()
		{
			Host.Resetting += () => _Values = null;
		}

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		// Read from the file on first use.
		private static Dictionary<string, object> Values
		{
			get
			{
				if (_Values == null)
				{
					_Values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						foreach (var line in File.ReadAllLines(FilePath))
						{
							var parts = line.Split(' ', 3);
							if (parts[0] == "bool")
							{
								_Values[parts[2]] = bool.Parse(parts[1]);
							}
							else
							{
								_Values[parts[2]] = float.Parse(parts[1], CultureInfo.InvariantCulture);
							}
						}
					}
				}
				return _Values;
			}
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is bool ? (bool)value : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			Values[key] = value;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is float ? (float)value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Values[key] = value;
		}

		public static void Flush()
		{
			var lines = Values.Select(p => p.Value is bool
				? "bool " + p.Value + " " + p.Key
				: "float " + ((float)p.Value).ToString("R", CultureInfo.InvariantCulture) + " " + p.Key);
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(FilePath, lines);
		}
	}
}
