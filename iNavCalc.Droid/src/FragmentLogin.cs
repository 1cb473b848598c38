/*
 * Shows a dialog for signing in with a user name and password or, when already signed in, for
 * signing out or opening the account web page. The constructor puts the name, email and signed-in
 * flag into Arguments, and OnCreate reads them back. OnCreateView inflates the layout, wires the
 * buttons and calls SetLoginControls to match labels and fields to that flag. btnLogin_Click
 * either validates credentials through Core.validateFlyUser or clears the login, and then writes
 * the outcome into the hosting MainActivity, which saves it and updates its title. The host must
 * be a MainActivity, since the handler casts Activity to that type.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.Net;
using Java.Lang;
using Android.Graphics;
using System.Net.NetworkInformation;

using iNavCalc;
using System.Security.Cryptography;

namespace iNavCalc.Droid
{ 
	#region Login dialog fragment
	public class FragmentLogin : DialogFragment
	{
		/// <summary>
		/// Kept in a field because SetLoginControls and btnLogin_Click find their controls through
		/// it after OnCreateView returns.
		/// </summary>
		private View view;
		private bool isLoggedIn;
		private string userName="";
		private string userEmail="";

		/// <summary>
		/// Android calls this one when it re-creates the dialog, e.g. after a rotation; the values
		/// then come back from Arguments in OnCreate.
		/// </summary>
		public FragmentLogin()
		{
		}

		public FragmentLogin(string userNameIn, string userEmailIn, bool isLoggedInIn)
		{
			// Pass on values
			userName = userNameIn;
			userEmail = userEmailIn;
			isLoggedIn = isLoggedInIn;
			// The bundle is kept when Android re-creates the fragment, but the fields set above
			// are not.
			Arguments = new Bundle();
			Arguments.PutString("userName", userName);
			Arguments.PutString("userEmail", userEmail);
			Arguments.PutBoolean("isLoggedIn", isLoggedIn);
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Runs for both constructors, so fields set directly are replaced by the bundle values
			// and both paths end in the same state.
			userName = Arguments.GetString("userName");
			userEmail = Arguments.GetString("userEmail");
			isLoggedIn = Arguments.GetBoolean("isLoggedIn");
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			view = inflater.Inflate(Resource.Layout.layout_login, container, false);

			Button btnSignUp = view.FindViewById<Button>(Resource.Id.login_fragment_signupBtn);

			// One handler serves both states, because only the button's label changes between SIGN
			// UP and MANAGE.
			btnSignUp.Click += delegate
			{
				// SIGN UP
				Android.Net.Uri uri = Android.Net.Uri.Parse ("https://portal.example/Account/Login.aspx");
				Intent intent = new Intent (Intent.ActionView, uri);
				StartActivity (intent);
			};

			Button btnLogin = view.FindViewById<Button>(Resource.Id.login_fragment_loginBtn);
			Button btnCancel = view.FindViewById<Button>(Resource.Id.login_fragment_cancelBtn);

			btnLogin.Click += btnLogin_Click;
			btnCancel.Click += delegate
			{
				// CANCEL
				this.Dismiss();
			};

			// Must run after view is assigned, because SetLoginControls reads every control
			// through view.
			SetLoginControls();

			return view;
		}

		public void SetLoginControls()
		{
			if (isLoggedIn)
			{
				// Currently logged-in so need control suitable for signing out
				view.FindViewById<Button>(Resource.Id.login_fragment_loginBtn).Text = "SIGN OUT";
				view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = userName+ ": SIGN OUT or MANAGE";
				view.FindViewById<Button>(Resource.Id.login_fragment_signupBtn).Text = "MANAGE";
				// Invisible keeps the user field's space in the layout, while Gone removes the
				// password field from the layout entirely.
				view.FindViewById<EditText>(Resource.Id.login_fragment_edtUser).Visibility = ViewStates.Invisible;
				view.FindViewById<EditText>(Resource.Id.login_fragment_edtPass).Visibility = ViewStates.Gone;
			}
			else
			{
				// Currently NOT logged-in so need control suitable for signing in
				view.FindViewById<Button>(Resource.Id.login_fragment_loginBtn).Text = "SIGN IN";
				view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = "SIGN IN or SIGN UP";
				view.FindViewById<EditText>(Resource.Id.login_fragment_edtUser).Visibility = ViewStates.Visible;
				view.FindViewById<EditText>(Resource.Id.login_fragment_edtPass).Visibility = ViewStates.Visible;
				view.FindViewById<Button>(Resource.Id.login_fragment_signupBtn).Text = "SIGN UP";
			}
		}

		/// <summary>
		/// The branch is chosen by isLoggedIn as it stands at the moment of the click.
		/// </summary>
		private async void btnLogin_Click(object sender, EventArgs e)
		{
			// SIGN IN or SIGN OUT
			if (!isLoggedIn)
			{
				// SIGN IN
				try
				{
					// First check that something was entered in the input fields (they cannot be empty)
					if (System.String.IsNullOrWhiteSpace(view.FindViewById<EditText>(Resource.Id.login_fragment_edtUser).Text.Trim()) ||
					    System.String.IsNullOrWhiteSpace(view.FindViewById<EditText>(Resource.Id.login_fragment_edtPass).Text.Trim()))
					{
						view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = "Invalid credentials (cannot be blank). Try again.";
					}
					else
					{					
						// The connectivity check comes first, so no request is made and no
						// progress dialog is shown when there is no active, connected network.
						ConnectivityManager cm = (ConnectivityManager)Activity.GetSystemService (Context.ConnectivityService);
						NetworkInfo net = cm.ActiveNetworkInfo;

						// Check for Internet access first
						if (net != null && net.IsConnected)
						{
							// The final true makes the progress indeterminate; the dialog stays up
							// while validateFlyUser is awaited.
							ProgressDialog progressDialog = ProgressDialog.Show (Activity, "Please wait...", "Checking credentials", true);

							try
							{
								var flyUserEntity = await Core.validateFlyUser(view.FindViewById<EditText>(Resource.Id.login_fragment_edtUser).Text.Trim(),view.FindViewById<EditText>(Resource.Id.login_fragment_edtPass).Text.Trim());

								// The field takes the server's answer, so a failed attempt leaves
								// the dialog in sign-in mode for the next click.
								isLoggedIn=flyUserEntity.isLoggedIn;

								if (isLoggedIn)
								{
									// The activity's fields are set before saving and greeting,
									// because SaveLoginParsToLocalStorage and sayHelloUser read
									// those fields.
									MainActivity ma = (MainActivity)Activity;
									ma.userName=flyUserEntity.userName;
									ma.userEmail=flyUserEntity.userEmail;
									ma.isLoggedIn=true;
									ma.SaveLoginParsToLocalStorage();
									ma.sayHelloUser();
									progressDialog.Dismiss ();
									this.Dismiss ();
								}
								else
								{
									// A failed call comes back as not signed in, with the reason in errMsg
									view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = System.String.IsNullOrWhiteSpace(flyUserEntity.errMsg) ? "Invalid credentials. Click SIGN UP if forgotten." : flyUserEntity.errMsg;	
									progressDialog.Dismiss ();
								}					
							}
							catch (System.Exception eggs)
							{
								view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = "System Error: failed to validate user " + eggs.Message;
							}
							finally
							{
								// Runs on every path, including a failed or throwing validation,
								// because the catch above does not rethrow.
								progressDialog.Dismiss ();
							}
						}
						else
						{
							// The red colour is not reset on later attempts, so any message shown
							// afterwards also appears in red.
							view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = "No internet access. Check device network connection.";
							view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).SetTextColor (Android.Graphics.Color.Red);
						}
					}
				}
				catch (System.Exception eggs)
				{
					// Catches failures raised before the progress dialog exists, such as reading
					// the input fields or getting the connectivity service.
					view.FindViewById<TextView>(Resource.Id.login_fragment_txtMsg).Text = "System Error: failed to validate user " + eggs.Message;
				}
			}
			else
			{
				// SIGN OUT
				MainActivity ma = (MainActivity)Activity;
				// Blank values are skipped by LoadFromLocalStorage, so on the next launch OnCreate
				// treats the user as signed out.
				ma.userName="";
				ma.userEmail="";
				ma.isLoggedIn=false;
				ma.SaveLoginParsToLocalStorage();
				ma.sayHelloUser();
				this.Dismiss ();
			}
		}
	}
	#endregion
}
