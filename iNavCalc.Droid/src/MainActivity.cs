/*
 * Main screen for building a flight plan log from a route string and an optional parameters
 * string. OnCreate restores the saved strings and credentials from shared preferences and sets the
 * signed-in state. It also wires the preset spinner and the two buttons, and either shows the
 * inputs or hides them behind a disclaimer. The PLOG button's label decides its mode: as ACCEPT it
 * records acceptance, and otherwise it runs the route check in Core. After a route check passes
 * and Core returns a new entry ID, DoTheActualPlogProcess shares the result link and asks Core to
 * prepare the results. The public login fields are written by FragmentLogin, and MainApplication
 * keeps Plugin.CurrentActivity pointed at the current activity.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Java.Lang;
using Android.Net;
using Android.Graphics;
using System.Net.NetworkInformation;
using Java.Net;
using System.Linq;

using System.Threading.Tasks;
using Plugin.CurrentActivity;
using iNavCalc;
using System.Security.Cryptography;
using System.Text;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace iNavCalc.Droid
{
	/// <summary>
	/// MainLauncher makes this activity the launcher entry point.
	/// </summary>
	[Activity(Label = "iNavCalc", MainLauncher = true, Icon = "@drawable/inavcalc_aeroplane_gold")]		
	public class MainActivity : Activity
	{
		/// <summary>
		/// Public so FragmentLogin can change the login state; it is persisted under USER_NAME and
		/// USER_EMAIL.
		/// </summary>
		public string userEmail;
		public string userName;
		public bool isLoggedIn;
		/// <summary>
		/// Set in DoTheActualPlogProcess from the entry ID and used both for sharing and for the
		/// link shown in the results view.
		/// </summary>
		private string URLforSharing;


		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// Set our view from the "main" layout resource
			SetContentView (Resource.Layout.Main);

			// Set toolbar
			var toolbar = FindViewById<Android.Widget.Toolbar>(Resource.Id.toolbar); 
			// Once the toolbar is the action bar, the title set below and later calls to
			// sayHelloUser write to it.
			SetActionBar(toolbar);
			ActionBar.Title = "iNavCalc";

			// Now load from local storage before sorting..
			LoadFromLocalStorage();

			// ... then sort whether user is logged in
			if (System.String.IsNullOrWhiteSpace(userEmail) || System.String.IsNullOrWhiteSpace(userName))
			{
				// No email or name found, thus NOT logged in
				userEmail="generic.user@site.example";
				// These values exist only in memory and are not saved here; they keep userName and
				// userEmail non-blank for later Core calls.
				userName="GENERIC_USER";
				isLoggedIn=false;
			}
			else
			{
				// Values found, assume user still logged in
				isLoggedIn=true;
				// Both values must be non-blank; for example, a saved name with no saved email is
				// treated as signed out.
				sayHelloUser();
			}

			// Spinner for predefined entries selector
			Spinner spinner = FindViewById<Spinner>(Resource.Id.spinner);
			// Position 0 is ignored by spinner_ItemSelected, so the spinner's initial selection
			// leaves ParsCMD unchanged.
			spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
			var adapter = ArrayAdapter.CreateFromResource (
				this,Resource.Array.pars_reset_array,Android.Resource.Layout.SimpleSpinnerItem);
			
			adapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);

			spinner.Adapter = adapter;

			// PLOG Button
			Button plogBtn = FindViewById<Button>(Resource.Id.plogBtn);
			plogBtn.Click += PLOG_Button_Click;

			// PARS Button
			Button btnPrevPars = FindViewById<Button>(Resource.Id.prevParsBtn);
			btnPrevPars.Click += PARS_Button_Click;

			try
			{
				// Every load and save method uses this same preference file name, so renaming it
				// means changing all of them.
				ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("FL_INAVCALC4_PREFS", FileCreationMode.Private);

				string s_DISCLAIMER_ACCEPTED = prefs.GetString("DISCLAIMER_ACCEPTED", null);

				bool disclaimerAccepted = false;

				if (!System.String.IsNullOrWhiteSpace(s_DISCLAIMER_ACCEPTED))
				{
					// Trimmed and upper-cased before comparing, so " true " also counts as
					// accepted.
					if (s_DISCLAIMER_ACCEPTED.Trim().ToUpper() == "TRUE")
					{
						disclaimerAccepted = true;
					}
				}

				if (disclaimerAccepted)
				{
					ShowHidePLOGControls(true);
				}
				else
				{
					ShowHidePLOGControls(false);
					// This label is the mode flag that PLOG_Button_Click tests, so the text must
					// match exactly.
					plogBtn.Text = "ACCEPT";
					// Need to alert user to 'Accept' mode in operation.

					string disclaimerMessage = "DISCLAIMER:";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "Please read the terms below (scrolling down to the end, after item 8), before either pressing ACCEPT (above) to continue, or uninstall this app to abort";					
					disclaimerMessage += "\n\n";
					disclaimerMessage += "1) By pressing the ACCEPT button, I hereby confirm my acknowledgement and acceptance of all of the terms stated below, and that my acceptance pertains to all versions of this app from the current onwards";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "2) Even though some data is retrieved from official sources, I understand that this app is NOT intended for use as a primary flight planning reference, and that any data presented must be checked against the original source";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "3) I understand that there are no warranties whatsoever as to the suitability of this app for any purpose";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "4) I understand that there are no warranties whatsoever as to the operability of this app, and that the app may or may not work at a given point in time, or on a given device";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "5) I understand that this app requires internet access to operate";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "6) I understand that any information presented via this app may be incorrect, inaccurate, or out of date";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "7) I agree to accept FULL responsibility for any consequences whatsoever arising from my use of this app under any circumstances";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "8) I agree that SelnoVan and its principals, associates, and third-party suppliers and / or publishers of software and / or data services bear absolutely NO responsibility whatosever for any consequences arising from my use of this app under any circumstances";
					disclaimerMessage += "\n\n";
					disclaimerMessage += "END";

					// The disclaimer occupies the results view until ACCEPT replaces it with the
					// usage text.
					FindViewById<TextView>(Resource.Id.results).Text = disclaimerMessage;
					FindViewById<TextView>(Resource.Id.results).SetTextColor(Android.Graphics.Color.DarkOrange);
				}
			}
			catch (System.Exception)
			{
				// Fail silently
			}
		}

		/// <summary>
		/// Reads isLoggedIn and userName, so callers must set both before calling; OnCreate and
		/// FragmentLogin do so.
		/// </summary>
		public void sayHelloUser()
		{
			// Display the logged-in user's name via the Actionbar title
			if (isLoggedIn)
			{
				ActionBar.Title = "iNavCalc  [" + userName +"]";
			}
			else
			{
				ActionBar.Title = "iNavCalc";
			}
		}

		/// <summary>
		/// Each key is read separately, and a missing or blank value leaves the current field or
		/// text unchanged; userEmail therefore stays null when nothing is stored.
		/// </summary>
		private void LoadFromLocalStorage()
		{
			ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("FL_INAVCALC4_PREFS", FileCreationMode.Private);

			string str = null;

			// N.B. Values are stored as strings, thus need to read as string and convert if required

			try { str = prefs.GetString("PAR_CMDSTR", null); } catch { };
			if (!System.String.IsNullOrWhiteSpace (str))
			{FindViewById<EditText>(Resource.Id.ParsCMD).Text = str;}

			// str is reset to null before each read, so a throwing GetString cannot carry the
			// previous key's value forward.
			try { str=null; str = prefs.GetString("ROUTE_CMDSTR", null); } catch { };
			if (!System.String.IsNullOrWhiteSpace (str))
			{FindViewById<EditText>(Resource.Id.RouteCMD).Text = str;}

			// User's credentials
			try { str=null; str = prefs.GetString("USER_EMAIL", null); } catch { };
			if (!System.String.IsNullOrWhiteSpace (str))
			{userEmail=str;}

			try { str=null; str = prefs.GetString("USER_NAME", null); } catch { };
			if (!System.String.IsNullOrWhiteSpace (str))
			{userName=str;}
		}

		private void LoadParsFromLocalStorage()
		{
			ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("FL_INAVCALC4_PREFS", FileCreationMode.Private);

			string str = null;

			try { str = prefs.GetString("PAR_CMDSTR", null); } catch {}
			if (!System.String.IsNullOrWhiteSpace (str))
			{FindViewById<EditText>(Resource.Id.ParsCMD).Text = str;}
		}

		/// <summary>
		/// Called only after a route has passed the checks, so the route is non-blank; the
		/// parameters string is stored as it is, even when empty.
		/// </summary>
		private void SaveParsToLocalStorage()
		{
			// Save Parameters and Route if not blank
			ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("FL_INAVCALC4_PREFS", FileCreationMode.Private);
			ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("PAR_CMDSTR", FindViewById<EditText>(Resource.Id.ParsCMD).Text);
			editor.PutString("ROUTE_CMDSTR", FindViewById<EditText>(Resource.Id.RouteCMD).Text);
			// Apply writes in the background and reports no result.
			editor.Apply();
		}

		public void SaveLoginParsToLocalStorage()
		{
			// Save User credentials
			ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("FL_INAVCALC4_PREFS", FileCreationMode.Private);
			ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutString("USER_NAME", userName);
			editor.PutString("USER_EMAIL", userEmail);			
			editor.Apply();
		}

		/// <summary>
		/// Restores only the parameters string and leaves the route field as it is.
		/// </summary>
		private async void PARS_Button_Click(object sender, EventArgs e)
		{
			LoadParsFromLocalStorage();
		}

		private async void PLOG_Button_Click(object sender, EventArgs e)
		{
			TextView txtMsg = this.FindViewById<TextView>(Resource.Id.results);

			// The mode comes from the button's label, which is set in OnCreate and in the ACCEPT
			// branch below.
			if (FindViewById<Button>(Resource.Id.plogBtn).Text=="ACCEPT")
			{
				// Record acceptance of the disclaimer
				ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("FL_INAVCALC4_PREFS", FileCreationMode.Private);
				ISharedPreferencesEditor editor = prefs.Edit();
				// Stored as the string "TRUE" so that the check in OnCreate accepts it on the next
				// launch.
				editor.PutString("DISCLAIMER_ACCEPTED", "TRUE");			
				editor.Apply();

				ShowHidePLOGControls(true);
				FindViewById<Button>(Resource.Id.plogBtn).Text = "GET PLOG";
				FindViewById<TextView>(Resource.Id.results).Text = "Enter Route and(optional) Other Parameters, then press GET PLOG.Press PREVIOUS... to load previous settings for Other Parameters. Select RESET...to set Other Parameters to selected 'factory defaults'. (Optionally) Sign-in to your SelnoVan account to access your own WayPoints(when specifying Route), plus other personalised settings.Press Help(?) for detailed instructions on specifying Route and Other Parameters.";
				FindViewById<TextView>(Resource.Id.results).SetTextColor(Android.Graphics.Color.White);
				FindViewById<ScrollView>(Resource.Id.scroll).ScrollTo(0,0);

			}
			else
			{
				FindViewById<TextView>(Resource.Id.results).SetTextColor(Android.Graphics.Color.White);
				FindViewById<ScrollView>(Resource.Id.scroll).ScrollTo(0,0);

				// The same connectivity test as in FragmentLogin: nothing is requested without an
				// active, connected network.
				ConnectivityManager cm = (ConnectivityManager)GetSystemService (Context.ConnectivityService);
				NetworkInfo net = cm.ActiveNetworkInfo;

				// Check for Internet access first
				if (net != null && net.IsConnected)
				{
					ProgressDialog progressDialog = ProgressDialog.Show (this, "Please wait...", "Processing...", true);

					txtMsg.Text = "Checking supplied route and parameters...";

					try
					{
						string routeCmdStr=FindViewById<TextView>(Resource.Id.RouteCMD).Text;

						// [1] This will parse the supplied route into the list
						if (System.String.IsNullOrWhiteSpace(routeCmdStr))
						{
							txtMsg.Text = "Route is blank. Specify a valid route.";
						}
						else
						{
							// Errors arrive inside the returned string, marked by "System_Error".
							// The certificate error is shown word for word, and any other error
							// gets the generic route message.
							string routeTriples = await Core.RequestRouteCmdTriplets(userName, routeCmdStr);					

							if (routeTriples.Contains("System_Error: possible SSL certificate expiry"))
							{
								txtMsg.Text = routeTriples;
							}
							else
							{
								if (routeTriples.Contains("System_Error"))
								{
									txtMsg.Text = "Route cannot be parsed. Check your specified route for errors (non-existent waypoints, syntax errors, etc.)";
								}
								else
								{
									// The test depends on the reply containing "},{" between
									// consecutive entries; a reply like "{a}" has none, so it
									// fails.
									if (!routeTriples.Contains ("},{"))
									{									
										txtMsg.Text = "Route contains only one waypoint. At least two are required.";
									}
									else
									{
										string EntryID = await Core.CreateNewWebViewEntry(userEmail);

										// Only a reply exactly 36 characters long is treated as an
										// entry ID; any other reply leaves the "Checking..."
										// message on screen.
										if (EntryID.Length==36)
										{
											// This, once completed will produce a Webview and Share option etc
											DoTheActualPlogProcess(EntryID,routeTriples);

											// Notify User that files following have been written
											txtMsg.Text = "Generating PLOG files...";

											// Save Parameters and Route if not blank
											SaveParsToLocalStorage();
										}
									}
								}
							}

						}
					}
					catch(System.Exception eggs)
					{
						txtMsg.Text = "System_Error: " + eggs.Message;
						txtMsg.SetTextColor(Android.Graphics.Color.Red);
					}

					// Reached after both the try and the catch, so the dialog closes on every path
					// through the route check.
					progressDialog.Dismiss ();
				}
				else
				{
					txtMsg.Text = "No internet access. Check device network connection.";
					txtMsg.SetTextColor(Android.Graphics.Color.Red);
				}
			}
		}

		/// <summary>
		/// Appends the parameters to the route data, builds the share link from the ID, opens the
		/// share chooser, and then asks Core to produce the results for that ID.
		/// </summary>
		private async Task<int> DoTheActualPlogProcess(string ID, string routeTriples)
		{
			// ***
			// ***	 P L O G	W E B	V I E W
			// ***

			int result=-1;

			TextView txtMsg = this.FindViewById<TextView>(Resource.Id.results);

			string pars = FindViewById<TextView>(Resource.Id.ParsCMD).Text;

			// For example, route data R with parameters "FUEL=40" becomes "R; FUEL=40"; blank
			// parameters add nothing.
			if (!System.String.IsNullOrWhiteSpace(pars))
			{
				// Paste original cmd string + parameters string with semi-colon seperator
				routeTriples += "; " + pars;
			}

			URLforSharing="https://portal.example/WebApps/VIEW/PlogWebView.aspx?ID=" + ID;

			// The chooser is awaited before the results request, so the link can be handed out
			// before RequestPlogForWebView has run.
			await CrossShare.Current.Share(new ShareMessage
			{
				Text = "PLOG results",
				Title = "iNavCalc",
				Url = URLforSharing
			},
			new ShareOptions { ChooserTitle = "Share via" });

			// Escaping lets semicolons, braces and spaces travel as a single data value; for
			// example, "; " becomes "%3B%20".
			string overridesStr=System.Uri.EscapeDataString(routeTriples);

			ProgressDialog progressDialog = ProgressDialog.Show (this, "Please wait...", "Finalising...", true);

			try
			{
				// N.B. This should produce results for use in PLOG WebView
				string Msg = await Core.RequestPlogForWebView(ID,userEmail,overridesStr);

				// Core returns every failure as "System_Error: ...", as in the route check above.
				if (!Msg.Contains("System_Error"))
				{
					txtMsg.Text = "Done. Click \"Download files...\" for results.";

					// txtMsg is the same results view, so this text replaces the line set just
					// above it.
					FindViewById<TextView>(Resource.Id.results).Text = "Click link below for results: \n\n" + URLforSharing;
					FindViewById<TextView>(Resource.Id.results).SetTextColor(Android.Graphics.Color.Green);
				}
				else
				{
					txtMsg.Text = "Problem when preparing PLOG for sharing";
					this.FindViewById<TextView>(Resource.Id.results).SetTextColor(Android.Graphics.Color.Orange);
				}
			}
			catch (System.Exception eggs)
			{
				txtMsg.Text = "System_Error: " + eggs.Message;
				txtMsg.SetTextColor(Android.Graphics.Color.Red);
			}
			finally
			{
				progressDialog.Dismiss ();
			}

			return result;
		}

		/// <summary>
		/// Positions 1 to 3 must stay in the same order as the entries of pars_reset_array; any
		/// other position leaves ParsCMD unchanged.
		/// </summary>
		private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			Android.Content.Res.Resources resource = Resources;

			switch (e.Position)
			{
			case 1:
				FindViewById<TextView>(Resource.Id.ParsCMD).Text = resource.GetString (Resource.String.pars_reset_ukgal);
				break;

			case 2:
				FindViewById<TextView>(Resource.Id.ParsCMD).Text = resource.GetString (Resource.String.pars_reset_usgal);
				break;

			case 3:
				FindViewById<TextView>(Resource.Id.ParsCMD).Text = resource.GetString (Resource.String.pars_reset_ukl);
				break;

			}
		}

		/// <summary>
		/// Invisible hides the controls but keeps their layout space, so the screen does not shift
		/// when they appear.
		/// </summary>
		private void ShowHidePLOGControls(bool doShow)
		{
			// Controls on main screen that are active only when Disclaimer accepted

			if (doShow)
			{
				FindViewById<EditText>(Resource.Id.RouteCMD).Visibility = ViewStates.Visible;
				FindViewById<EditText>(Resource.Id.ParsCMD).Visibility = ViewStates.Visible;
				FindViewById<Button>(Resource.Id.prevParsBtn).Visibility = ViewStates.Visible;
				FindViewById<Spinner>(Resource.Id.spinner).Visibility = ViewStates.Visible;
			}
			else
			{
				FindViewById<EditText>(Resource.Id.RouteCMD).Visibility = ViewStates.Invisible;
				FindViewById<EditText>(Resource.Id.ParsCMD).Visibility = ViewStates.Invisible;
				FindViewById<Button>(Resource.Id.prevParsBtn).Visibility = ViewStates.Invisible;
				FindViewById<Spinner>(Resource.Id.spinner).Visibility = ViewStates.Invisible;
			}
		}

		#region Menu subsystem	
		// This sets up the menu
		// N.B. This require a full rebuild of Clean before changes will be seen in emulator/device!	
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.top_menus, menu);
			return base.OnCreateOptionsMenu(menu);
		}
		// This handles menu events
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// This determines which submenu item was selected
			if (item.ItemId == Resource.Id.menu_my_account)
			{
				// This affects the modal dialog that opens in response of item selection
				var trans = FragmentManager.BeginTransaction();
				// Passes the current login state, which the fragment stores in its Arguments so it
				// survives re-creation.
				var dialog = new FragmentLogin(userName,userEmail,isLoggedIn);
				dialog.Show(trans, "dialog_fragment");
			}
			else if (item.ItemId == Resource.Id.menu_help)
			{
				// Go off to our webpage describing how to use the app
				Android.Net.Uri uri = Android.Net.Uri.Parse ("https://site.example/docs/fly/iNavCalcUsersGuide.html");
				Intent intent = new Intent (Intent.ActionView, uri);
				StartActivity (intent);
			}

			return base.OnOptionsItemSelected (item);
		}
		#endregion

	}
	#region Applicaton level
	// This declaration is essential, else the Plugin.CurrentActivity assignment: 'Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;' below
	// will fail with an 'Object reference..." error
	[Application]
	public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
	{
		/// <summary>
		/// An Application subclass needs this handle constructor so the runtime can create it from
		/// the Java side.
		/// </summary>
		public MainApplication(IntPtr handle, JniHandleOwnership transer)
			: base(handle, transer)
		{
		}

		public override void OnCreate()
		{
			base.OnCreate();
			// Registering here makes the callbacks below run for every activity in the app.
			RegisterActivityLifecycleCallbacks(this);
		}

		public override void OnTerminate()
		{
			base.OnTerminate();
			UnregisterActivityLifecycleCallbacks(this);
		}

		/// <summary>
		/// Created, started and resumed all update the plugin, so it points to whichever activity
		/// most recently reached one of those stages.
		/// </summary>
		public void OnActivityCreated(Activity activity, Bundle savedInstanceState) { Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity; }

		public void OnActivityDestroyed(Activity activity) { }

		public void OnActivityPaused(Activity activity) { }

		public void OnActivityResumed(Activity activity) { Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity; }

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }

		public void OnActivityStarted(Activity activity) { Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity; }

		public void OnActivityStopped(Activity activity) { }
	}
	#endregion
}
