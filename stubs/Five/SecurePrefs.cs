// Stand-in for the studio framework's Five.SecurePrefs, SecureInt and RemoteVars (framework not available here):
// typed prefs saved as AES-GCM encrypted JSON, a masked int, and remote config values with defaults.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace Five
{
	/// <summary>Typed values in memory. Serialize gives nonce + tag + AES-GCM ciphertext of the JSON entries
	/// (key: SHA-256 of the serialize key), so any damage to a save makes Deserialize throw.</summary>
	public static class SecurePrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static byte[] serializeKey = SHA256.HashData(new byte[0]);

		public static bool IsInitialized { get; private set; } = false;

		public static void Init(string key, string serializeKey)
		{
			SecurePrefs.serializeKey = SHA256.HashData(Encoding.UTF8.GetBytes(serializeKey ?? ""));
			values = new Dictionary<string, object>();
			IsInitialized = true;
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }

		static T Get<T>(string key, T defaultValue)
		{
			return values.TryGetValue(key, out object value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
		}

		public static bool GetBool(string key, bool defaultValue = false) { return Get(key, defaultValue); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static long GetLong(string key, long defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }

		public static void SetBool(string key, bool value) { values[key] = value; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetLong(string key, long value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }

		public static int AddInt(string key, int amount) { SetInt(key, GetInt(key) + amount); return GetInt(key); }
		public static long AddLong(string key, long amount) { SetLong(key, GetLong(key) + amount); return GetLong(key); }
		public static float AddFloat(string key, float amount) { SetFloat(key, GetFloat(key) + amount); return GetFloat(key); }

		public static byte[] Serialize()
		{
			var entries = new Dictionary<string, string[]>();
			foreach (KeyValuePair<string, object> pair in values)
			{
				entries[pair.Key] = new[] { Convert.GetTypeCode(pair.Value).ToString(), Convert.ToString(pair.Value, CultureInfo.InvariantCulture) };
			}
			byte[] plain = JsonSerializer.SerializeToUtf8Bytes(entries);
			byte[] data = new byte[12 + 16 + plain.Length];
			RandomNumberGenerator.Fill(data.AsSpan(0, 12));
			using (var aes = new AesGcm(serializeKey, 16))
			{
				aes.Encrypt(data.AsSpan(0, 12), plain, data.AsSpan(28), data.AsSpan(12, 16));
			}
			return data;
		}

		/// <summary>Replaces every value with the saved ones; throws on a damaged or foreign save.</summary>
		public static void Deserialize(byte[] data)
		{
			if (data == null || data.Length < 28)
			{
				throw new CryptographicException("Save data too short");
			}
			byte[] plain = new byte[data.Length - 28];
			using (var aes = new AesGcm(serializeKey, 16))
			{
				aes.Decrypt(data.AsSpan(0, 12), data.AsSpan(28), data.AsSpan(12, 16), plain);
			}
			var loaded = new Dictionary<string, object>();
			foreach (KeyValuePair<string, string[]> pair in JsonSerializer.Deserialize<Dictionary<string, string[]>>(plain))
			{
				loaded[pair.Key] = Convert.ChangeType(pair.Value[1], Enum.Parse<TypeCode>(pair.Value[0]), CultureInfo.InvariantCulture);
			}
			values = loaded;
		}
	}

	/// <summary>An int kept XOR-masked in memory; default(SecureInt) is 0.</summary>
	public struct SecureInt
	{
		readonly int masked;
		readonly int mask;

		SecureInt(int value)
		{
			mask = System.Random.Shared.Next();
			masked = value ^ mask;
		}

		public int Value { get { return masked ^ mask; } }

		public static implicit operator SecureInt(int value) { return new SecureInt(value); }
		public static implicit operator int(SecureInt value) { return value.Value; }
		public static SecureInt operator +(SecureInt a, SecureInt b) { return new SecureInt(a.Value + b.Value); }

		public override string ToString() { return Value.ToString(); }
	}

	/// <summary>Remote config: Add registers a default, Load asks the resolver for every var and keeps the parsed answer.</summary>
	public static class RemoteVars
	{
		static Dictionary<(string, string), object> defaults = new Dictionary<(string, string), object>();
		static Dictionary<(string, string), object> values = new Dictionary<(string, string), object>();

		public static void Add(string section, string key, int defaultValue) { Register(section, key, defaultValue); }
		public static void Add(string section, string key, float defaultValue) { Register(section, key, defaultValue); }
		public static void Add(string section, string key, string defaultValue) { Register(section, key, defaultValue); }
		public static void Add(string section, string key, bool defaultValue) { Register(section, key, defaultValue); }

		static void Register(string section, string key, object defaultValue)
		{
			if (defaults.TryAdd((section, key), defaultValue))
			{
				values[(section, key)] = defaultValue;
			}
		}

		/// <summary>The var's value, or default(T) for one never added.</summary>
		public static T Get<T>(string section, string key)
		{
			return values.TryGetValue((section, key), out object value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : default(T);
		}

		public static void Load(Func<string, string, string, string> resolver)
		{
			foreach (KeyValuePair<(string, string), object> pair in defaults)
			{
				string answer = resolver(pair.Key.Item1, pair.Key.Item2, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
				try
				{
					values[pair.Key] = Convert.ChangeType(answer, pair.Value.GetType(), CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
				{
					Debug.Log("RemoteVars: " + pair.Key.Item1 + "." + pair.Key.Item2 + " keeps its value, cannot read \"" + answer + "\"");
				}
			}
		}
	}
}
