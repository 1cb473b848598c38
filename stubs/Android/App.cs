// Stand-in of Android.App for the app's host side: a device and its OS are not rebuilt. Only the
// members that the app calls, each doing its part through the Device beside it.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ApplicationAttribute : Attribute { }

	public class Application : Context
	{
		public static Context Context { get; internal set; }
		internal readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

		public Application(IntPtr javaReference, JniHandleOwnership transfer) { }
		public virtual void OnCreate() { }
		public virtual void OnTerminate() { }
		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { Callbacks.Add(callback); }
		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { Callbacks.Remove(callback); }

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	public class Activity : Context
	{
		internal View Content;

		public ActionBar ActionBar { get; private set; }
		public FragmentManager FragmentManager => new FragmentManager { Activity = this };
		public MenuInflater MenuInflater => new MenuInflater();
		public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		internal void Create() { OnCreate(null); }
		public virtual bool OnCreateOptionsMenu(IMenu menu) { return true; }
		public virtual bool OnOptionsItemSelected(IMenuItem item) { return false; }
		public void SetContentView(int layoutResID) { Content = Device.Current.Inflate(layoutResID); }
		/// <summary>
		/// The toolbar is ignored and each call makes a new, untitled ActionBar; on Android the
		/// given toolbar itself becomes the action bar.
		/// </summary>
		public void SetActionBar(Toolbar toolbar) { ActionBar = new ActionBar(); }
		public T FindViewById<T>(int id) where T : View { return Content.FindViewById<T>(id); }
	}

	public class ActionBar
	{
		public string Title { get; set; }
	}

	public class FragmentManager
	{
		internal Activity Activity;
		public FragmentTransaction BeginTransaction() { return new FragmentTransaction { Activity = Activity }; }
	}

	public class FragmentTransaction
	{
		internal Activity Activity;
	}

	public class DialogFragment
	{
		internal View View;

		public Activity Activity { get; private set; }
		public Bundle Arguments { get; set; }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public void StartActivity(Intent intent) { Activity.StartActivity(intent); }

		/// <summary>
		/// The tag is ignored and OnCreate and OnCreateView run at once, whereas Android commits
		/// the transaction and runs the fragment's lifecycle later.
		/// </summary>
		public void Show(FragmentTransaction transaction, string tag)
		{
			Activity = transaction.Activity;
			OnCreate(null);
			View = OnCreateView(new LayoutInflater(), null, null);
			Device.Current.Dialogs.Add(this);
		}

		public void Dismiss() { Device.Current.Dialogs.Remove(this); }
	}

	/// <summary>
	/// While one is showing, the device keeps running the app's posted work before it takes the
	/// next input line.
	/// </summary>
	public class ProgressDialog
	{
		bool showing = true;

		/// <summary>
		/// Nothing is displayed and the title and message are ignored; on Android a dialog is
		/// shown.
		/// </summary>
		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate)
		{
			Device.Current.ProgressDialogs++;
			return new ProgressDialog();
		}

		public void Dismiss()
		{
			if (showing)
			{
				showing = false;
				Device.Current.ProgressDialogs--;
			}
		}
	}
}
