// Stand-ins of Plugin.CurrentActivity and Plugin.Share, written from their callers: the share goes
// to the current activity that the app's lifecycle callbacks set, as a send intent under a chooser.
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.Share.Abstractions;

namespace Plugin.CurrentActivity
{
	public class CrossCurrentActivity
	{
		public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

		public Activity Activity { get; set; }
	}
}

namespace Plugin.Share
{
	public class CrossShare
	{
		public static CrossShare Current { get; } = new CrossShare();

		public Task<bool> Share(ShareMessage message, ShareOptions options)
		{
			var send = new Intent(Intent.ActionSend).PutExtra(Intent.ExtraSubject, message.Title).PutExtra(Intent.ExtraText, message.Text + " " + message.Url);
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(Intent.CreateChooser(send, options.ChooserTitle));
			return Task.FromResult(true);
		}
	}
}

namespace Plugin.Share.Abstractions
{
	public class ShareMessage
	{
		public string Text { get; set; }
		public string Title { get; set; }
		public string Url { get; set; }
	}

	public class ShareOptions
	{
		public string ChooserTitle { get; set; }
	}
}
