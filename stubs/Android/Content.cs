// Stand-in of Android.Content, Android.Net, Android.OS, Android.Runtime, Android.Graphics and the
// Java namespaces for the app's host side: a device and its OS are not rebuilt. Shared preferences
// are kept in the device's data folder; the network is there unless the device switches it off.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0 }

	public class Context
	{
		public const string ConnectivityService = "connectivity";

		/// <summary>
		/// The mode is ignored and each call reads the file into a new object, whereas Android
		/// keeps one shared instance per name.
		/// </summary>
		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return new SharedPreferences(Path.Combine(Device.Current.DataDir, "shared_prefs", name + ".json"));
		}

		public object GetSystemService(string name)
		{
			return name == ConnectivityService ? new Android.Net.ConnectivityManager() : null;
		}

		public void StartActivity(Intent intent) { Device.Current.Open(intent); }
	}

	public class Intent
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		internal readonly string Action;
		internal readonly Android.Net.Uri Data;
		internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();
		internal Intent Target;

		public Intent(string action, Android.Net.Uri uri = null)
		{
			Action = action;
			Data = uri;
		}

		public Intent PutExtra(string name, string value)
		{
			Extras[name] = value;
			return this;
		}

		public static Intent CreateChooser(Intent target, string title)
		{
			return new Intent(ActionChooser) { Target = target }.PutExtra(ExtraTitle, title);
		}
	}

	public interface ISharedPreferences
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		void Apply();
	}

	class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
	{
		readonly string file;
		readonly Dictionary<string, string> values;

		internal SharedPreferences(string file)
		{
			this.file = file;
			values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
		}

		public string GetString(string key, string defValue) { return values.TryGetValue(key, out string value) ? value : defValue; }
		/// <summary>
		/// The editor is the preferences object itself, so a PutString is seen by GetString before
		/// Apply, and Apply writes the file at once; on Android edits show only after apply or
		/// commit, and apply writes to disk later.
		/// </summary>
		public ISharedPreferencesEditor Edit() { return this; }

		public ISharedPreferencesEditor PutString(string key, string value)
		{
			values[key] = value;
			return this;
		}

		public void Apply()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, JsonSerializer.Serialize(values));
		}
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		public string GetString(int id) { return Device.Current.Values("string", id).Single(); }
	}
}

namespace Android.Net
{
	public class Uri
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) { return new Uri(uriString); }
		public override string ToString() { return text; }
	}

	public class ConnectivityManager
	{
		public NetworkInfo ActiveNetworkInfo => Device.Current.NetworkOn ? new NetworkInfo() : null;
	}

	public class NetworkInfo
	{
		/// <summary>
		/// Always true here; the network being off shows only as a null ActiveNetworkInfo.
		/// </summary>
		public bool IsConnected => true;
	}
}

namespace Android.OS
{
	public class Bundle
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void PutString(string key, string value) { values[key] = value; }
		public void PutBoolean(string key, bool value) { values[key] = value; }
		public string GetString(string key) { return values.TryGetValue(key, out object value) ? (string)value : null; }
		public bool GetBoolean(string key) { return values.TryGetValue(key, out object value) && (bool)value; }
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0 }

	public static class ResourceIdManager
	{
		public static void UpdateIdValues() { }
	}
}

namespace Android.Graphics
{
	/// <summary>
	/// A colour by its name, as the device prints it.
	/// </summary>
	public struct Color
	{
		readonly string name;
		Color(string name) { this.name = name; }
		public static Color White => new Color("White");
		public static Color Red => new Color("Red");
		public static Color Green => new Color("Green");
		public static Color Orange => new Color("Orange");
		public static Color DarkOrange => new Color("DarkOrange");
		public override string ToString() { return name; }
	}
}

namespace Android
{
	public static class Resource
	{
		public static class Layout
		{
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
		}
	}
}

// The app imports these namespaces and uses none of their types.
namespace Java.Lang { class Imported { } }
namespace Java.Net { class Imported { } }
