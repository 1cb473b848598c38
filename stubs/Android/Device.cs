// Stand-in of an Android device for the app's host side: no device or OS is rebuilt. It does the
// host's part of a start: it creates the [Application] class through its handle constructor and
// launches the MainLauncher activity. It inflates the app's own resource files, found by name
// through the app's Resource class, keeps shared preferences in its data folder, runs the app on
// one thread, and takes lines from its input ("type RouteCMD EGLL LAM", "tap plogBtn",
// "pick spinner 2", "network off", "quit"), printing the screen after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android
{
	public class Device
	{
		internal static Device Current;
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		internal readonly string DataDir;
		internal readonly List<DialogFragment> Dialogs = new List<DialogFragment>();
		internal int ProgressDialogs;
		internal bool NetworkOn = true;

		readonly Assembly app;
		readonly Type resource;
		readonly string resourceDir;
		readonly Looper looper = new Looper();
		readonly List<string> opened = new List<string>();
		readonly Menu menu = new Menu();
		Activity activity;

		public Device(Assembly app, string dataDir)
		{
			this.app = app;
			DataDir = dataDir;
			resource = app.GetTypes().Single(t => t.Name == "Resource");
			resourceDir = Path.Combine(Path.GetDirectoryName(app.Location), "Resources");
		}

		/// <summary>
		/// Starts the app, then obeys each input line until "quit" or the end of the input.
		/// </summary>
		public void Run(TextReader input, TextWriter output)
		{
			Current = this;
			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(looper);
			try
			{
				Do(Start);
				output.Write(Screen());
				string line;
				while ((line = input.ReadLine()) != null && line.Trim() != "quit")
				{
					output.WriteLine("> " + line);
					Do(() => Obey(line.Trim().Split(' ', 3)));
					output.Write(Screen());
				}
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		void Start()
		{
			Type applicationType = app.GetTypes().Single(t => t.IsDefined(typeof(ApplicationAttribute)));
			var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
			Application.Context = application;
			application.OnCreate();
			activity = (Activity)Activator.CreateInstance(app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
			activity.Create();
			foreach (var callbacks in application.Callbacks)
			{
				callbacks.OnActivityCreated(activity, null);
				callbacks.OnActivityStarted(activity);
				callbacks.OnActivityResumed(activity);
			}
			activity.OnCreateOptionsMenu(menu);
		}

		/// <summary>
		/// Runs the action, then the work it posted, until no async void handler is unfinished and
		/// no progress dialog is open.
		/// </summary>
		void Do(Action action)
		{
			action();
			while (looper.Running > 0 || ProgressDialogs > 0)
			{
				looper.RunNext();
			}
		}

		void Obey(string[] words)
		{
			int id = words.Length < 2 ? 0 : Id(words[1]);
			View view = id == 0 ? null : Dialogs.Select(d => d.View).Append(activity.Content)
				.Select(v => v.FindViewById<View>(id)).FirstOrDefault(v => v != null);
			switch (words[0])
			{
			case "type" when view is TextView text:
				text.Text = words.Length > 2 ? words[2] : "";
				break;
			case "tap" when view != null:
				view.PerformClick();
				break;
			case "tap" when menu.Items.FirstOrDefault(i => i.ItemId == id) is MenuItem item:
				activity.OnOptionsItemSelected(item);
				break;
			case "pick" when view is Spinner spinner:
				spinner.SetSelection(int.Parse(words[2]));
				break;
			case "network":
				NetworkOn = words[1] == "on";
				break;
			default:
				opened.Add("cannot: " + string.Join(" ", words));
				break;
			}
		}

		string Screen()
		{
			var screen = new List<string> { "title: " + activity.ActionBar?.Title };
			foreach (var dialog in Dialogs)
			{
				screen.Add("dialog:");
				screen.AddRange(Visible(dialog.View).Select(v => "  " + v));
			}
			screen.AddRange(Visible(activity.Content));
			screen.AddRange(opened);
			opened.Clear();
			return string.Join(Environment.NewLine, screen) + Environment.NewLine;
		}

		IEnumerable<string> Visible(View view)
		{
			if (view.Visibility != ViewStates.Visible)
			{
				return Enumerable.Empty<string>();
			}
			string name = Name("Id", view.Id);
			string text = view is Spinner spinner ? spinner.Adapter?.Items[spinner.Selected] : (view as TextView)?.Text;
			string colour = (view as TextView)?.TextColor is Android.Graphics.Color color ? " [" + color + "]" : "";
			var lines = name == null ? new List<string>() : new List<string> { name + colour + (text == null ? "" : ": " + text) };
			return lines.Concat((view as ViewGroup)?.Children.SelectMany(Visible) ?? Enumerable.Empty<string>());
		}

		internal void Open(Intent intent)
		{
			if (intent.Action == Intent.ActionChooser)
			{
				Intent target = intent.Target;
				opened.Add("share sheet \"" + intent.Extras[Intent.ExtraTitle] + "\": " + target.Extras[Intent.ExtraSubject] + " | " + target.Extras[Intent.ExtraText]);
			}
			else
			{
				opened.Add("page opened: " + intent.Data);
			}
		}

		internal int Id(string name)
		{
			return (int)(resource.GetNestedType("Id").GetField(name)?.GetValue(null) ?? 0);
		}

		string Name(string kind, int id)
		{
			return resource.GetNestedType(kind).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name;
		}

		internal View Inflate(int layoutId)
		{
			return Build(XDocument.Load(Path.Combine(resourceDir, "layout", Name("Layout", layoutId) + ".axml")).Root);
		}

		/// <summary>
		/// Each element becomes the view of its name; @+id/x gets Resource.Id.x.
		/// </summary>
		View Build(XElement element)
		{
			Assembly android = typeof(View).Assembly;
			Type type = android.GetType("Android.Widget." + element.Name.LocalName) ?? android.GetType("Android.Views." + element.Name.LocalName);
			var view = (View)Activator.CreateInstance(type);
			view.Id = Id(((string)element.Attribute(Device.android + "id"))?.Split('/').Last() ?? "");
			if (view is TextView text)
			{
				text.Text = (string)element.Attribute(Device.android + "text") ?? "";
			}
			foreach (XElement child in element.Elements())
			{
				((ViewGroup)view).Children.Add(Build(child));
			}
			return view;
		}

		/// <summary>
		/// A string's text, a string-array's items, or a menu's item id names, from the app's files.
		/// </summary>
		internal IEnumerable<string> Values(string kind, int id)
		{
			if (kind == "menu")
			{
				return XDocument.Load(Path.Combine(resourceDir, "menu", Name("Menu", id) + ".xml")).Root.Elements("item")
					.Select(i => ((string)i.Attribute(android + "id")).Split('/').Last());
			}
			string name = Name(kind == "string" ? "String" : "Array", id);
			XElement value = XDocument.Load(Path.Combine(resourceDir, "values", "Strings.xml")).Root.Elements(kind).Single(e => (string)e.Attribute("name") == name);
			return kind == "string" ? new[] { value.Value } : value.Elements("item").Select(i => i.Value);
		}

		/// <summary>
		/// The device's one thread: posted work waits here, and async void handlers are counted.
		/// </summary>
		class Looper : SynchronizationContext
		{
			readonly BlockingCollection<(SendOrPostCallback, object)> posted = new BlockingCollection<(SendOrPostCallback, object)>();
			internal int Running;

			public override void Post(SendOrPostCallback d, object state) { posted.Add((d, state)); }
			public override void OperationStarted() { Interlocked.Increment(ref Running); }
			public override void OperationCompleted() { Interlocked.Decrement(ref Running); }

			internal void RunNext()
			{
				var (callback, state) = posted.Take();
				callback(state);
			}
		}
	}
}
