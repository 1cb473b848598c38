// Stand-in of Android.Views and Android.Widget for the app's host side: a device and its OS are
// not rebuilt. Views hold what the device prints: id, text, colour and visibility.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	public class View
	{
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public event EventHandler Click;

		internal void PerformClick() { Click?.Invoke(this, EventArgs.Empty); }
		internal virtual IEnumerable<View> Tree() { yield return this; }
		public T FindViewById<T>(int id) where T : View { return Tree().OfType<T>().FirstOrDefault(v => v.Id == id); }
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		internal override IEnumerable<View> Tree() { return base.Tree().Concat(Children.SelectMany(c => c.Tree())); }
	}

	public class LayoutInflater
	{
		/// <summary>
		/// Root and attachToRoot are ignored and the layout is never attached to a parent, unlike
		/// Android when attachToRoot is true.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot) { return Device.Current.Inflate(resource); }
	}

	public interface IMenu { }

	public interface IMenuItem
	{
		int ItemId { get; }
	}

	class Menu : IMenu
	{
		internal readonly List<MenuItem> Items = new List<MenuItem>();
	}

	class MenuItem : IMenuItem
	{
		public int ItemId { get; internal set; }
	}

	public class MenuInflater
	{
		public void Inflate(int menuRes, IMenu menu)
		{
			((Menu)menu).Items.AddRange(Device.Current.Values("menu", menuRes).Select(id => new MenuItem { ItemId = Device.Current.Id(id) }));
		}
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class TextView : View
	{
		internal Color? TextColor;

		public string Text { get; set; }
		public void SetTextColor(Color color) { TextColor = color; }
	}

	public class EditText : TextView { }

	public class Button : TextView { }

	public class Toolbar : ViewGroup { }

	public class ScrollView : ViewGroup
	{
		public void ScrollTo(int x, int y) { }
	}

	public class AdapterView : View
	{
		public class ItemSelectedEventArgs : EventArgs
		{
			public int Position { get; internal set; }
		}
	}

	public class Spinner : AdapterView
	{
		internal int Selected;

		public ArrayAdapter Adapter { get; set; }
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		/// <summary>
		/// The event fires at once on every call, even for the position already selected; Android
		/// reports a selection later and only when it changes.
		/// </summary>
		internal void SetSelection(int position)
		{
			Selected = position;
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs { Position = position });
		}
	}

	public class ArrayAdapter
	{
		internal string[] Items;

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
		{
			return new ArrayAdapter { Items = Device.Current.Values("string-array", textArrayResId).ToArray() };
		}

		public void SetDropDownViewResource(int resource) { }
	}
}
