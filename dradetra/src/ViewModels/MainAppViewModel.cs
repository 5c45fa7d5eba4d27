/*
 * A WPF view model drives the main VPN window: tray notifications, the left drawer, the server
 * list and the connect button, all through the shared pipe client in SingletonApp. The constructor
 * opens a session on the pipe and subscribes to its connection events; LaunchApp then loads server
 * data off the UI thread. Selecting a server writes a profile and may call VPN(), which reads the
 * pipe's state to connect, disconnect or ask before cancelling. HasAllowVPN, IsBlockVPN and
 * SwitchStoredMode are shared by commands, pipe events and background tasks. The view watches
 * ContentPage, ContentDialog and Notify, and static events report page, country and global
 * changes.
 */
using BindingCommand;
using BindingCommand.Generic;
using dradetra.Common;
using dradetra.Core.OpenVPN;
using dradetra.Core.OpenVPN.Enums;
using dradetra.Core.PipeService;
using dradetra.Services;
using dradetra.Services.DTOs.Shared;
using dradetra.Services.helper;
using dradetra.Util;
using dradetra.Util.ExtensionMethods;
using dradetra.Util.ExtensionMethods.Mapper;
using dradetra.Util.Security;
using dradetra.ViewModels.Base;
using dradetra.ViewModels.ControlModels;
using dradetra.Views;
using dradetra.Views.UserControls.Dialogs;
using dradetra.Views.UserControls.Pages;
using dradetra.Views.UserControls.shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace dradetra.ViewModels
{
	/// <summary>
	/// Implements IDisposable because Dispose tears down the shared pipe, the tray icon and a
	/// static event subscription. The logout and login paths call Dispose right after swapping the
	/// main window.
	/// </summary>
	public class MainAppViewModel : BaseViewModel, IDisposable
	{
		#region Commands
		public ICommand QuitAppCommand { get; }
		public ICommand CloseWindowCommand { get; }
		public ICommand ThemeCommand { get; }
		/// <summary>
		/// Built lazily on first read, so every binding gets the same Command instance unless a
		/// caller replaces it through the setter.
		/// </summary>
		public ICommand VPNCommand
		{
			get
			{
				if (_VPNCommand is null)
					_VPNCommand = new Command(async () => await VPN());
				return _VPNCommand;
			}
			set => _VPNCommand = value;
		}
		public ICommand SnackbarAction { get => _SnackbarAction; set => _SnackbarAction = value; }
		/// <summary>
		/// Takes the Key (label hash) of the clicked DrawerItem. Page items load into ContentPage.
		/// Dialog items load into ContentDialog, or open the support URL in the shell. Every path
		/// except an item with no ControlType ends with OnPageSelected.
		/// </summary>
		public ICommand SelectedLeftDrawerItem
		{
			get
			{
				if (_SelectedLeftDrawerItem is null)
					_SelectedLeftDrawerItem = new Command<int>(hash =>
					{
						// Single throws when no drawer item has this key, and also when two labels
						// share a hash code.
						var item = _LeftDrawerItems.Single(x => x.Key == hash);
						// A key of -1 swaps the type for PremiumPage. The item must still be found
						// above, and its ControlType must not be null.
						var type = hash != -1 ? item.ControlType : typeof(PremiumPage);

						if (item.ControlType is null)
							return;

						// Page
						if (item.IsPage)
						{
							// Logout
							if (typeof(LoginWindow) == type)
							{
								// Logout only asks for confirmation here. The main window is
								// replaced inside the Yes callback, and that callback also
								// disposes this view model.
								ContentDialog = new MessageDialog(LanguageApp.Current("Are you sure you want to logout quationMark"), true,
								   (o, s) =>
								   {
									   // The new LoginWindow takes the main window's position. It
									   // is shown before the old window closes, and then becomes
									   // Application.Current.MainWindow.
									   Application.Current.Dispatcher.Invoke(() =>
									   {
										   var login = new LoginWindow();
										   login.Left = Application.Current.MainWindow.Left;
										   login.Top = Application.Current.MainWindow.Top;
										   login.Show(); login.Focus(); login.Activate();
										   Application.Current.MainWindow.Close();
										   Application.Current.MainWindow = login;
										   Dispose();

									   });
								   });
								OnPageSelectedChanged();
								return;
							}


							// Activator.CreateInstance needs a public parameterless constructor on
							// every page type listed in InitLeftDrawer.
							ContentPage = (UserControl)Activator.CreateInstance(type);

							_IsPageOpen = true;
							OnPropertyChanged(nameof(IsPageOpen));
						}
						// Dialog
						else
						{
							if (type == typeof(BrowserDialog))
							{
								// Both the Terms of Service and Privacy Policy items use
								// BrowserDialog. They are told apart by comparing the label with
								// the current translation. Before LaunchApp fills settings, each
								// URL passed is null.
								if (item.Label == LanguageApp.Current("Terms of Service"))
									ContentDialog = new BrowserDialog(item.Label, settings?.terms_of_use_url);
								if (item.Label == LanguageApp.Current("Privacy Policy"))
									ContentDialog = new BrowserDialog(item.Label, settings?.privacy_policy_url);
							}
							// Support Web
							else if (type == typeof(WebBrowser))
							{
								// UseShellExecute hands the URL to the system's default handler
								// instead of starting it as an executable.
								var ps = new System.Diagnostics.ProcessStartInfo
								{
									FileName = settings?.support_url,
									UseShellExecute = true
								};

								// Nothing is started while settings is not loaded or the support
								// URL is empty.
								if (!string.IsNullOrEmpty(ps.FileName))
									System.Diagnostics.Process.Start(ps);
							}
							else
								ContentDialog = (UserControl)Activator.CreateInstance(type);
						}

						OnPageSelectedChanged();
					});

				return _SelectedLeftDrawerItem;
			}
			set => _SelectedLeftDrawerItem = value;
		}
		/// <summary>
		/// Opens PremiumPage directly, the same way a page drawer item does, for controls outside
		/// the drawer.
		/// </summary>
		public ICommand PremiumCommand
		{
			get
			{
				if (_PremiumCommand is null)
					_PremiumCommand = new Command(() =>
					{
						ContentPage = new PremiumPage();

						_IsPageOpen = true;
						OnPropertyChanged(nameof(IsPageOpen));


						OnPageSelectedChanged();
					});
				return _PremiumCommand;
			}
			set => _PremiumCommand = value;
		}
		/// <summary>
		/// Closes whatever overlay is open. A page just clears IsPageOpen. A dialog first raises
		/// OnGlobalAction and is then set to null.
		/// </summary>
		public ICommand BackToAppWindowCommand
		{
			get
			{
				if (_BackToAppWindowCommand is null)
					_BackToAppWindowCommand = new Command(() =>
					{
						if (ContentPage!=null)
						{
							_IsPageOpen = false;
							OnPropertyChanged(nameof(IsPageOpen));
							ContentPage = null;
						}

						if (ContentDialog!=null)
						{
							OnGlobalActionChanged();
							ContentDialog = null;
						}
					});
				return _BackToAppWindowCommand;
			}
			set => _BackToAppWindowCommand = value;
		}
		/// <summary>
		/// Each read of this property builds a new Command. Nothing is cached, unlike the other
		/// commands.
		/// </summary>
		public ICommand CopyUserIdCommand
        {
            get
            {
				return new Command( async() =>
				{
					try
					{
						// If SetText throws, SetDataObject is tried next. A second failure is
						// ignored, and the snackbar still reports the copy.
						Clipboard.SetText(UserId);
					}
					catch
					{
						try 
						{ 
							Clipboard.SetDataObject(UserId);
						}
						catch (Exception)
						{
						}
					}

					// The snackbar opens with the message, stays for one second
					// (Task.Delay(1000)), and is then cleared. All of this runs on the command's
					// thread after each await.
					_Notify.Clear();
					_Notify.IsOpen = true;
					_Notify.Message = LanguageApp.Current("Copied to clipboard");
					OnPropertyChanged(nameof(Notify));

					await Task.Delay(1000);

					_Notify.Clear();
					OnPropertyChanged(nameof(Notify));
				});
            }
        }
		#endregion

		#region Fields
		private readonly Ii2vpnAPI dradetraAPI;
		private readonly NotificationApp notification;
		/// <summary>
		/// HasAllowVPN and IsBlockVPN gate connecting together. Disconnect, end-of-cycle,
		/// corruption and service-closed events, and a connect that fails, reset them.
		/// </summary>
		private bool HasAllowVPN = true;
		/// <summary>
		/// Filled by LaunchApp, either from the server or from stored data. Until then it is null,
		/// and the CountrySelected setter skips writing a profile.
		/// </summary>
		private SettingsDto settings;
		/// <summary>
		/// SwitchStoredMode becomes true once the user accepts stored mode in LaunchApp. From then
		/// on, every OnConnected event re-fetches application data.
		/// </summary>
		private bool IsBlockVPN, SwitchStoredMode;
		private System.Timers.Timer SessionTimer;
		private readonly Action GlobalActionHandler;
		#endregion

		#region ctor
		/// <summary>
		/// Order matters here. InitVPNEvent subscribes before anything can raise pipe events.
		/// InitDefaultProps creates _Notify before StopedServiceNotify or LaunchApp write to it.
		/// </summary>
		public MainAppViewModel()
		{
			// Init Notifications
			notification = new NotificationApp(isDarkTheme: false);
			// A left mouse click on the tray icon restores and activates the main window. Other
			// buttons are ignored.
			notification.AddEventToTray(new EventHandler((s, e) =>
			{
				if (e.CastTo<System.Windows.Forms.MouseEventArgs>().Button == System.Windows.Forms.MouseButtons.Left)
					OuterEventBackgroundApp();
			}));
			notification.AddEventToQuit(new EventHandler((s, e) =>
			{
				QuitAppCommand.Execute(true);
			}));
			notification.AddEventToBalloon(new EventHandler((s, e) =>
			{
				OuterEventBackgroundApp();
			}));


			dradetraAPI = new dradetraAPI();
			// Opens a session on the pipe with the stored credentials, the reconnect cycle count
			// and the smartcard flag, all as strings. isError is handled after InitDefaultProps.
			SingletonApp.dradetraPipe.OpenVpn_Constructor(SecureSettingApp.GetEmail(), SecureSettingApp.GetPassword(),
				 Properties.Settings.Default.numCycleOfReconnecting.ToString(),
				 Properties.Settings.Default.enable_smartcard.ToString(),
				 out bool isError);

			InitVPNEvent();

			InitDefaultProps();

			if (isError)
				StopedServiceNotify();

			// LaunchApp runs off the UI thread, so every window or dialog it creates goes through
			// the dispatcher.
			_ = Task.Factory.StartNew(LaunchApp);


			// Theme
			ThemeCommand = new Command(() =>
			{
				// IsDarkTheme comes from the base view model. After flipping it, the drawer is
				// rebuilt so each icon key gets or loses the "dark_" prefix.
				IsDarkTheme = !IsDarkTheme;

				IconLeftDrawerTheme();
			});

			//QuitApp.
			QuitAppCommand = new Command<bool>(force =>
			{
				// With force true, as from the tray's quit item, the app disposes and shuts down
				// at once. With false, a confirmation dialog does this only when Yes is pressed.
				if (force)
				{
					Dispose();
					Application.Current.Shutdown();
					return;
				}

				ContentDialog = new MessageDialog(LanguageApp.Current("Are you sure you want to exit"), true, (o, s) =>
					{
						Dispose();
						Application.Current.Shutdown();
					});
				OnPageSelectedChanged();
			});
			//Close
			CloseWindowCommand = new Command(() =>
			{
				// With enable_minimized off, closing asks to quit. With it on, the window is
				// minimized, taken off the taskbar and left in the tray with a balloon.
				if (!Properties.Settings.Default.enable_minimized)
				    QuitAppCommand.Execute(false);
				else
				{
					Application.Current.MainWindow.WindowState = WindowState.Minimized;
					Application.Current.MainWindow.ShowInTaskbar = false;

					notification.WhenCloseAppBalloon();
				}
			});

			// This is a static event: the handler keeps this instance reachable until Dispose removes it.
			SettingsPageViewModel.OnGlobalAction += GlobalActionHandler = () =>
			{
				// Change left drawer Icons for Theme
				IconLeftDrawerTheme();

				// Change language for StatusField
				if (_StatusField.Color == ResourcesApp.RedSignal)
					_StatusField = ConstantApp.UnconnectField_StatusText;
				else if (_StatusField.Color == Brushes.White)
					_StatusField = ConstantApp.ConnectingField_StatusText;
				else if (_StatusField.Color == ResourcesApp.NewGreen)
					_StatusField = ConstantApp.ConnectionField_StatusText._IP(_StatusField.IP);

				// Before these notifications, the status text was rebuilt in the current language.
				// Its brush picks the state: RedSignal means unconnected, White means connecting,
				// NewGreen means connected (keeping the IP).
				OnPropertyChanged(nameof(StatusField));
				OnPropertyChanged(nameof(Direction));
			};
		}
		#endregion

		#region Methode
		/// <summary>
		/// Runs on a worker thread. It fetches application data and then follows the first matching
		/// outcome: exception, 403/401, out-of-date version, non-premium, or success. UI objects
		/// are created through the dispatcher. Failures end in a snackbar with a Retry action that
		/// runs LaunchApp again.
		/// </summary>
		private async Task LaunchApp()
		{
			var result = await dradetraAPI.ApplicationDataAsync();

			if (result.HasException)
			{
				if (result.IsHttpException)
				{
					// With no network available, only the retry snackbar is shown and stored data
					// is not offered.
					if (!result.IsNetworkAvailable)
					{
                        NotifyAction("Cannot access check your internet");
                        return;
					}

					// Stored mode is offered only when earlier successful launches have saved
					// application data.
					if (!string.IsNullOrEmpty(Properties.Settings.Default.application_data))
					{
						Application.Current.Dispatcher.Invoke(() =>
						{
							ContentDialog = new MessageDialog(LanguageApp.Current("The server appears to be blocked in your region, do you want to switch to stored mode?"), true,
						   (o, s) =>
						   {
							   SwitchStoredMode = true;
							   _Notify.Clear();
							   OnPropertyChanged(nameof(Notify));

							   // Accepting stored mode loads the saved JSON the same way a live
							   // response is loaded. The server list and the best server come from
							   // it, and no network call is made.
							   var content = JsonConvert.DeserializeObject<ApplicationDataDto>(SecureSettingApp.GetApplicationData());

							   settings = content.settings;
							   settings._SetProtocol(content.protocol);

							   Cover_CountryServerItems = content.ToCountryServerItems().ToList();
							   _CountryServerItems = Cover_CountryServerItems.ToObservableCollection();
							   OnPropertyChanged(nameof(CountryServerItems));

							   CountrySelected = _CountryServerItems.GetBestServerOrDefault();

							   // expires_date_ms counts milliseconds from the Unix epoch. It is
							   // formatted day first as "dd-MM-yyyy HH:mm".
							   Properties.Settings.Default.expires_date_permium = new DateTime(1970, 1, 1).AddMilliseconds(content.expires_date_ms).ToString("dd-MM-yyyy HH:mm");
							   Properties.Settings.Default.Save();

							   OnGlobalActionChanged();
							   ContentDialog = null;
						   });
							OnPageSelectedChanged();
						});
						// Called with no text, so the snackbar offers Retry with a null message
						// while the stored-mode dialog is open.
						NotifyAction();
						return;
					}

                    NotifyAction("The server appears to be blocked in your region, switch to stored mode is unavailable");
                    return;
				}

                NotifyAction("oops something went wrong with response please try again later");
                return;
			}

			// On HTTP 403 or 401, the view returns to the login window and this instance is
			// disposed.
			if (result.Is403_401)
			{
				Gotologin();
				return;
			}

			if (result.IsFine)
			{
				// The version check comes before the premium check. An out-of-date client sees
				// OutOfDateDialog with the download URL and loads no servers.
				if (!result.Content.CheckVersion())
				{
					Application.Current.Dispatcher.Invoke(()=>
					{
						ContentDialog = new OutOfDateDialog();
						try
						{
							// Setting DownloadPath depends on the dialog's DataContext type, and
							// any exception here is swallowed so the dialog still opens.
							if (ContentDialog.DataContext is OutOfDateDialogViewModel viewmodel)
								viewmodel.DownloadPath = result.Content.settings.download_url;
						}
						catch { }

						OnPageSelectedChanged();
					});
					return;
				}


				// The premium flag is saved and then read back. A value that does not parse to
				// true sends the user to login.
				SecureSettingApp.SaveIsPremium(result.Content.is_premium.ParseToBoolean());
				if (false == SecureSettingApp.GetIsPremium().ParseToBoolean())
				{
					Gotologin();
					return;
				}
				else
				{
                    settings = result.Content.settings;
                    settings._SetProtocol(result.Content.protocol);

                    Cover_CountryServerItems = result.Content.ToCountryServerItems().ToList();
                    _CountryServerItems = Cover_CountryServerItems.ToObservableCollection();
                    OnPropertyChanged(nameof(CountryServerItems));

                    CountrySelected = _CountryServerItems.GetBestServerOrDefault();

                    Properties.Settings.Default.expires_date_permium = new DateTime(1970, 1, 1).AddMilliseconds(result.Content.expires_date_ms).ToString("dd-MM-yyyy HH:mm");
                    Properties.Settings.Default.Save();
                    // Only a fully loaded premium response is saved for stored mode later.
                    SecureSettingApp.SaveApplicationData(JsonConvert.SerializeObject(result.Content));
                }
			}
			else
                NotifyAction("oops something went wrong with server please try again later");

		}
		/// <summary>
		/// Shows a snackbar whose Retry action closes it and runs LaunchApp again on a worker
		/// thread.
		/// </summary>
		private void NotifyAction(string text = null)
		{
			_Notify.Clear();
			_Notify.IsOpen = true;

			// A null or empty text passes through unchanged. Any other text is translated first.
			_Notify.Message = string.IsNullOrEmpty(text) ? text : LanguageApp.Current(text);
			_Notify.IsAction = true;
			_Notify.ActionText = LanguageApp.Current("Retry");
			_SnackbarAction = new Command(async () =>
			{
				_Notify.IsOpen = false;
				OnPropertyChanged(nameof(Notify));
				await Task.Factory.StartNew(LaunchApp);
			});

			OnPropertyChanged(nameof(SnackbarAction));
			OnPropertyChanged(nameof(Notify));
        }
		/// <summary>
		/// Acts on the pipe's connection state. Disconnected or Exiting starts a connection.
		/// Connected disconnects. Waiting, while this app started the connection, asks before
		/// cancelling. Any other state does nothing. Pipe errors show the service snackbar.
		/// </summary>
		private async Task VPN()
		{
			if (_CountrySelected is null)
				return;

			_Notify.Clear();
			OnPropertyChanged(nameof(Notify));


			var eState = SingletonApp.dradetraPipe.OpenVpn_GetConnectionState(out bool isError);
			if (isError)
			{
				StopedServiceNotify();
				return;
			}

			if (eState == ConnectionStates.Disconnected ||
				eState == ConnectionStates.Exiting)
			{
				// Both flags are set before the first await. A second press during configure,
				// start or connect then finds IsBlockVPN set and does nothing.
				if (!IsBlockVPN && HasAllowVPN)
				{
					HasAllowVPN = false;
					IsBlockVPN = true;

					Connecting_UIStatus();

					// The profile at SettingApp.Temp_ovpn() was written by the CountrySelected
					// setter. Each of the three steps that follow restores both flags and the
					// unconnected UI when it fails.
					SingletonApp.dradetraPipe.OpenVpn_Configuration(SettingApp.OpenVpn_Path, SettingApp.Temp_ovpn(), out bool isErrorConfig);
					if (isErrorConfig)
					{
						IsBlockVPN = false;
						HasAllowVPN = true;
						Unconnected_UIStatus();
						StopedServiceNotify();
						return;
					}

					bool isStarted = await SingletonApp.dradetraPipe.OpenVpn_Start();
					if (!isStarted)
					{
						IsBlockVPN = false;
						HasAllowVPN = true;
						Unconnected_UIStatus();
						StopedServiceNotify();
						return;
					}

					bool isConnected = await SingletonApp.dradetraPipe.OpenVpn_Connect();
					if (!isConnected)
					{
						IsBlockVPN = false;
						HasAllowVPN = true;
						Unconnected_UIStatus();
						StopedServiceNotify();
						return;
					}
				}
			}
			else if (eState == ConnectionStates.Connected)
			{
				// IsBlockVPN is cleared before the disconnect call. HasAllowVPN becomes true only
				// after the disconnect succeeds, so a failed disconnect still blocks reconnecting.
				IsBlockVPN = false;

				bool isDisconnected = await SingletonApp.dradetraPipe.OpenVpn_Disconnect();
				if (!isDisconnected)
				{
					StopedServiceNotify();
					return;
				}

				HasAllowVPN = true;
			}
			else if (eState == ConnectionStates.Waiting)
			{
				// Waiting while blocked means a connect from this app is in progress. The dialog's
				// button cancels it.
				if (IsBlockVPN)
				{
					var disconnectDialog = new DisconnectDialog();
					disconnectDialog.DisconnectButton.Click += async (s, e) =>
					{
						// IsWaiting ignores further clicks once a disconnect has started.
						if (disconnectDialog.IsWaiting)
							return;
						disconnectDialog.IsWaiting = true;

						IsBlockVPN = false;

						bool isDisconnected = await SingletonApp.dradetraPipe.OpenVpn_Disconnect();
						if (!isDisconnected)
						{
							StopedServiceNotify();
							return;
						}
						HasAllowVPN = true;

						if (ContentDialog!=null)
						{
							OnGlobalActionChanged();
							ContentDialog = null;
						}

						// The rate prompt shows when it was never shown, or when the last showing
						// is more than seven days back. The kill switch must also be off. Example:
						// shown eight days ago gives Date+7 before today, so it prompts; exactly
						// seven days ago gives equal dates, so it does not.
						if ((Properties.Settings.Default.give_rate == DateTime.MinValue || 
							Properties.Settings.Default.give_rate.Date.AddDays(7) < DateTime.Today) && 
							Properties.Settings.Default.enable_killswitch==false)
						{
							Properties.Settings.Default.give_rate = DateTime.Today;
							Properties.Settings.Default.Save();

							var rd = new RateDialog();
							// Feedback closes the rating dialog through BackToAppWindowCommand and
							// opens FeedbackDialog in its place.
							rd.FeedbackButton.Click += (ss, ee) =>
							{
								_BackToAppWindowCommand.Execute(null);
								ContentDialog = new FeedbackDialog();
								OnPageSelectedChanged();
							};
							ContentDialog = rd;
							OnPageSelectedChanged();
						}

					};
					ContentDialog = disconnectDialog;
					OnPageSelectedChanged();
				}

			}

		}

		#region Fields views Methodes
		/// <summary>
		/// Sets the starting unconnected state. The backing fields are written without change
		/// notifications, since the view has not bound yet.
		/// </summary>
		private void InitDefaultProps()
		{

			InitLeftDrawer();

			_VPNButtonBackground = ResourcesApp.VPNUnConnectButtonBackground;
			_StatusField = ConstantApp.UnconnectField_StatusText;

			_IsCountryVisible = true;
			_Notify = new SnackNotify();

			_ShowLocation = Visibility.Hidden;
		}

		/// <summary>
		/// Labels are translated when the drawer is built. Each DrawerItem Key is a hash of its
		/// label, so rebuilding after a language change gives new keys.
		/// </summary>
		private void InitLeftDrawer()
		{
			string darkPrefix = IsDarkTheme ? "dark_" : "";

			_LeftDrawerItems = new Collection<DrawerItem>
			{
				  new DrawerItem { Label= LanguageApp.Current("Profile"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"profile_DrawingImage"), IsPage = true, ControlType=typeof(ChangePasswordPage) },
				  new DrawerItem { Label= LanguageApp.Current("Terms of Service"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"term_of_service_DrawingImage"), ControlType=typeof(BrowserDialog) },
				  new DrawerItem { Label= LanguageApp.Current("Privacy Policy"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"privacy_policy_DrawingImage"), ControlType=typeof(BrowserDialog) },
				  new DrawerItem { Label= LanguageApp.Current("Folllow Us"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"follow_us_DrawingImage"), IsPage = true, ControlType=typeof(FollowUsPage) },
				  new DrawerItem { Label= LanguageApp.Current("Feedback"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"feedback_DrawingImage"), ControlType=typeof(FeedbackDialog) },
				  new DrawerItem { Label= LanguageApp.Current("Premium"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"premium_DrawingImage"), IsPage = true, ControlType=typeof(PremiumPage) },
				  new DrawerItem { Label= LanguageApp.Current("Settings"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"settings_DrawingImage"), IsPage = true, ControlType=typeof(SettingsPage) },
				  new DrawerItem { Label= LanguageApp.Current("Support"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"headphones_DrawingImage"), ControlType=typeof(WebBrowser) },
				  new DrawerItem { Label= LanguageApp.Current("Logout"), Icon = ResourcesApp.xKey<DrawingImage>(darkPrefix+"logout_DrawingImage"), IsPage = true, ControlType=typeof(LoginWindow)}
			};
		}
		/// <summary>
		/// Rebuilds the drawer items so icons follow the current theme and labels follow the
		/// current language, then notifies the view.
		/// </summary>
		private void IconLeftDrawerTheme()
		{
			InitLeftDrawer();
			LeftDrawerItems = _LeftDrawerItems;
			OnPropertyChanged(nameof(LeftDrawerItems));
		}

		/// <summary>
		/// Subscribes to the pipe's events. The handlers update status, country visibility,
		/// balloons and the two VPN flags; they can run on whatever thread the pipe raises them
		/// from.
		/// </summary>
		private void InitVPNEvent()
		{
			SingletonApp.dradetraPipe.OnConnecting += info =>
			{
				_IsCountryVisible = false;
				OnPropertyChanged(nameof(IsCountryVisible));

				Connecting_UIStatus();
				// OnConnecting hides the country list and raises OnCountryMenuShrink so the menu
				// collapses.
				OnCountryMenuHideChanged();
				SessionTimer?.Stop();
			};
			SingletonApp.dradetraPipe.OnConnected += info =>
			{
				_IsCountryVisible = true;
				OnPropertyChanged(nameof(IsCountryVisible));

				Connected_UIStatus(info);
				notification.ConnectedBalloon(_CountrySelected?.Name + "  " + info);

				// In stored mode, each successful connect re-fetches application data, now through
				// the tunnel. A non-premium account is disconnected and sent to login. An outdated
				// version opens OutOfDateDialog. A fresh response is saved for stored mode.
				// Exceptions are ignored.
				if (SwitchStoredMode)
				{
					_ = Task.Factory.StartNew(async () =>
					{
						try
						{
							var result = await dradetraAPI.ApplicationDataAsync();
							if (result.IsFine)
							{
								SecureSettingApp.SaveIsPremium(result.Content.is_premium.ParseToBoolean());
								if (false == SecureSettingApp.GetIsPremium().ParseToBoolean())
								{
									IsBlockVPN = false;
									bool isDisconnected = await SingletonApp.dradetraPipe.OpenVpn_Disconnect();
									if (!isDisconnected)
										StopedServiceNotify();
									else
										HasAllowVPN = true;

									Application.Current.Dispatcher.Invoke(() =>
									{
										var login = new LoginWindow();
										login.Left = Application.Current.MainWindow.Left;
										login.Top = Application.Current.MainWindow.Top;
										login.Show(); login.Focus(); login.Activate();
										Application.Current.MainWindow.Close();
										Application.Current.MainWindow = login;
										Dispose();
									});
									return;
								}

								if (!result.Content.CheckVersion())
								{
									Application.Current.Dispatcher.Invoke(() =>
									{
										ContentDialog = new OutOfDateDialog();
										try
										{
											if (ContentDialog.DataContext is OutOfDateDialogViewModel viewmodel)
												viewmodel.DownloadPath = result.Content.settings.download_url;
										}
										catch { }

										OnPageSelectedChanged();
									});
									return;
								}
								SecureSettingApp.SaveApplicationData(JsonConvert.SerializeObject(result.Content));
							}
						}
						catch(Exception) {}

					});
				}

			};

			SingletonApp.dradetraPipe.OnReconnecting += info =>
			{
				Connecting_UIStatus();
				OnCountryMenuHideChanged();
				SessionTimer?.Stop();
			};
			SingletonApp.dradetraPipe.OnDisconnected += info =>
			{
				_IsCountryVisible = true;
				OnPropertyChanged(nameof(IsCountryVisible));

				Unconnected_UIStatus();
				notification.DisconnectedBalloon(_CountrySelected?.Name + "  " + info);

				SessionTimer?.Stop();
				// KillSwitch runs after the disconnected UI is shown, and only when the kill
				// switch is enabled.
				KillSwitch();
			};

			// When the pipe ends its reconnect cycles, both flags are reset so the button can
			// connect again, and a hint to check the internet is shown.
			SingletonApp.dradetraPipe.OnEndCycle += info =>
			{
				IsBlockVPN = false;
				HasAllowVPN = true;

				_IsCountryVisible = true;
				OnPropertyChanged(nameof(IsCountryVisible));

				_Notify.Clear();
				_Notify.IsOpen = true;
				_Notify.Message = LanguageApp.Current("Check your internet or try again later");
				OnPropertyChanged(nameof(Notify));


				SessionTimer?.Stop();
			};
			// On corruption the selection is cleared. The snackbar's Hide action picks the best
			// server again and tells the pipe OpenVpn_RemoveRefuseRun.
			SingletonApp.dradetraPipe.OnCorrupted += info =>
			{
				CountrySelected = null;
				OnPropertyChanged(nameof(CountrySelected));

				IsBlockVPN = false;
				HasAllowVPN = true;

				_IsCountryVisible = true;
				OnPropertyChanged(nameof(IsCountryVisible));

				_Notify.Clear();
				_Notify.IsOpen = true;
				_Notify.Message = LanguageApp.Current("dradetra automatically disconnected");
				_Notify.IsAction = true;
				_Notify.ActionText = LanguageApp.Current("Hide");
				_SnackbarAction = new Command(() =>
				{

					CountrySelected = Cover_CountryServerItems.GetBestServerOrDefault();

					SingletonApp.dradetraPipe.OpenVpn_RemoveRefuseRun(out bool isError);
					if (isError)
						StopedServiceNotify();

					_Notify.Clear();
					OnPropertyChanged(nameof(Notify));
				});
				OnPropertyChanged(nameof(SnackbarAction));
				OnPropertyChanged(nameof(Notify));

				SessionTimer?.Stop();
			};

			// If the service closes, both flags are reset and the UI returns to unconnected, the
			// same as a normal disconnect but without the kill switch.
			SingletonApp.dradetraPipe.OnServiceClosed += info =>
			{
				IsBlockVPN = false;
				HasAllowVPN = true;

				_IsCountryVisible = true;
				OnPropertyChanged(nameof(IsCountryVisible));

				Unconnected_UIStatus();
				notification.DisconnectedBalloon(_CountrySelected?.Name + "  " + info);

				SessionTimer?.Stop();
			};
		}

		/// <summary>
		/// With the kill switch enabled, it is turned on through the pipe and a dialog offers to
		/// unlock it.
		/// </summary>
		private void KillSwitch()
		{
			if (Properties.Settings.Default.enable_killswitch)
			{
				// need_reset_killswitch is saved before the pipe call, so Dispose still turns the
				// kill switch off if the app closes while it is active.
				Properties.Settings.Default.need_reset_killswitch = true;
				Properties.Settings.Default.Save();
				SingletonApp.dradetraPipe.OpenVPN_EnableKillSwitch_Send(true.ToString(), out bool isError);


				// The dialog appears 1200 ms later on the dispatcher. Unlock sends false to the
				// pipe, clears the saved flag and shows an OK-only confirmation.
				Application.Current.Dispatcher.Invoke(async () =>
				{
					await Task.Delay(1200);
					var killSwitchDialog = new MessageDialog(LanguageApp.Current("Kill Switch is now active, if you to unlock your internet please click unlock"), true,
				  (o, s) =>
				  {
					  SingletonApp.dradetraPipe.OpenVPN_EnableKillSwitch_Send(false.ToString(), out bool isErrorUnlock);
					  Properties.Settings.Default.need_reset_killswitch = false;
					  Properties.Settings.Default.Save();

					  MessageDialog md = new MessageDialog(LanguageApp.Current("Kill Switch is now disabled"), true);
					  md.YesButton.Visibility = Visibility.Collapsed;
					  md.NoText.Text = LanguageApp.Current("Ok");
					  ContentDialog = md;

					  OnPageSelectedChanged();
				  });

					killSwitchDialog.YesText.Text = LanguageApp.Current("unlock");
					killSwitchDialog.NoText.Text = LanguageApp.Current("Ok");
					ContentDialog = killSwitchDialog;
					OnPageSelectedChanged();
				});
			}
		}

		/// <summary>
		/// Shows the connected state with the tunnel IP. It then searches for a named server that
		/// owns that IP, so the actual location can be shown.
		/// </summary>
		private void Connected_UIStatus(string ip = null)
		{
			_VPNButtonBackground = ResourcesApp.VPNConnectButtonBackground;
			_StatusField = ConstantApp.ConnectionField_StatusText._IP(ip);
			OnPropertyChanged(nameof(VPNButtonBackground));
			OnPropertyChanged(nameof(StatusField));


			_ShowLocation = Visibility.Hidden;
			OnPropertyChanged(nameof(ShowLocation));

			// Items whose name contains "Servers" are skipped. The first remaining item whose IPs
			// include the connected IP becomes LocationCountry.
			_LocationCountry = Cover_CountryServerItems.FirstOrDefault(c => !c.Name.Contains("Servers") && c.IPs.Contains(ip));
			OnPropertyChanged(nameof(LocationCountry));


			// The location shows only when the user picked an item whose name contains "Servers"
			// and a specific item matched the IP.
			if (_LocationCountry!=null && _CountrySelected!=null && _CountrySelected.Name.Contains("Servers"))
            {
				_ShowLocation = Visibility.Visible;
				OnPropertyChanged(nameof(ShowLocation));
			}
		}

		private void Unconnected_UIStatus()
		{
			_VPNButtonBackground = ResourcesApp.VPNUnConnectButtonBackground;
			_StatusField = ConstantApp.UnconnectField_StatusText;
			OnPropertyChanged(nameof(VPNButtonBackground));
			OnPropertyChanged(nameof(StatusField));

			_ShowLocation = Visibility.Hidden;
			OnPropertyChanged(nameof(ShowLocation));
		}

		private void Connecting_UIStatus()
		{
			_VPNButtonBackground = ResourcesApp.VPNConnectingButtonBackground;
			_StatusField = ConstantApp.ConnectingField_StatusText;

			OnPropertyChanged(nameof(VPNButtonBackground));
			OnPropertyChanged(nameof(StatusField));

			_ShowLocation = Visibility.Hidden;
			OnPropertyChanged(nameof(ShowLocation));
		}

		/// <summary>
		/// Brings the main window back from the tray. It does nothing when there is no application
		/// or main window.
		/// </summary>
		private void OuterEventBackgroundApp()
		{
			if (Application.Current?.MainWindow != null)
			{
				Application.Current.MainWindow.WindowState = WindowState.Normal;
				Application.Current.MainWindow.ShowInTaskbar = true;
				Application.Current.MainWindow.Focus();
				Application.Current.MainWindow.Activate();
			}
		}
		/// <summary>
		/// Shows a snackbar with a Try action. Try resets the pipe's client service and, if that
		/// works, opens a session again with the stored credentials. If not, this snackbar shows
		/// again.
		/// </summary>
		private void StopedServiceNotify()
		{

			_Notify.Clear();
			_Notify.IsOpen = true;
			_Notify.Message = LanguageApp.Current("Please check your services and start dordaVel.");
			_Notify.IsAction = true;
			_Notify.ActionText = LanguageApp.Current("Try");
			_SnackbarAction = new Command(() =>
			{

				bool isdone= SingletonApp.dradetraPipe.ResetInitClientService();

				_Notify.Clear();
				OnPropertyChanged(nameof(Notify));

				if (isdone)
					SingletonApp.dradetraPipe.OpenVpn_Constructor(SecureSettingApp.GetEmail(), SecureSettingApp.GetPassword(),
						Properties.Settings.Default.numCycleOfReconnecting.ToString(),
						Properties.Settings.Default.enable_smartcard.ToString(),
						out bool isError);
				else
					StopedServiceNotify();
			});

			OnPropertyChanged(nameof(SnackbarAction));
			OnPropertyChanged(nameof(Notify));
		}
		/// <summary>
		/// Replaces the main window with a LoginWindow at the same position and disposes this
		/// instance. It runs through the dispatcher, so worker threads may call it.
		/// </summary>
		private void Gotologin() => Application.Current.Dispatcher.Invoke(() =>
		{
			var login = new LoginWindow();
			login.Left = Application.Current.MainWindow.Left;
			login.Top = Application.Current.MainWindow.Top;
			login.Show(); login.Focus(); login.Activate();
			Application.Current.MainWindow.Close();
			Application.Current.MainWindow = login;
			Dispose();
		});
		#endregion


		#endregion

		#region Fields
		private ICommand _VPNCommand;
		private ICommand _SnackbarAction;
		private ICommand _SelectedLeftDrawerItem;
		private ICommand _PremiumCommand;
		private ICommand _BackToAppWindowCommand;
		/// <summary>
		/// Public field shared with LeftDrawerItems. Rebuilding the drawer replaces it with a new
		/// collection.
		/// </summary>
		public Collection<DrawerItem> _LeftDrawerItems;
		/// <summary>
		/// Holds the full server list. The search text filters it into _CountryServerItems, and
		/// server lookups go through it so hidden items are still found.
		/// </summary>
		private List<CountryServerItem> Cover_CountryServerItems;
		private ObservableCollection<CountryServerItem> _CountryServerItems;
		private ICommand _CountrySelectedCommand;
		private CountryServerItem _CountrySelected;
		private CountryServerItem _LocationCountry;
		private LinearGradientBrush _VPNButtonBackground;
		private StatusText _StatusField;
		private SnackNotify _Notify;
		private UserControl _ContentPage;
		private UserControl _ContentDialog;
		private bool _IsCountryVisible;
		private bool _IsPageOpen;
		public Visibility _ShowLocation;
		#endregion

		#region Properities
		public Collection<DrawerItem> LeftDrawerItems { get => _LeftDrawerItems; set => _LeftDrawerItems = value; }
		public ObservableCollection<CountryServerItem> CountryServerItems { get => _CountryServerItems; set => _CountryServerItems = value; }
		/// <summary>
		/// Passes the clicked item to the CountrySelected setter, which does all validation and VPN
		/// work.
		/// </summary>
		public ICommand CountrySelectedCommand
		{
			get
			{
				if (_CountrySelectedCommand is null)
					_CountrySelectedCommand = new Command<CountryServerItem>(o =>
					{
						CountrySelected = o;
					});
				return _CountrySelectedCommand;
			}
			set => _CountrySelectedCommand = value;
		}
		/// <summary>
		/// The setter validates the server, marks it selected and writes its profile. If a server
		/// was already selected it then calls VPN(), or reconnects while a blocked connect is
		/// waiting. Dialogs go through the dispatcher because workers and pipe handlers set this
		/// too.
		/// </summary>
		public CountryServerItem CountrySelected
		{
			get => _CountrySelected;
			set
			{
				// ConnectionLevel -1 and -10 each open an UnavailableDialog (-1 with a premium
				// message) and return, leaving the selection unchanged.
				if(value?.ConnectionLevel ==-1)
                {
					Application.Current.Dispatcher.Invoke(() =>
					{
						ContentDialog = new UnavailableDialog(LanguageApp.Current("Premium features will be available soon"));
						OnPageSelectedChanged();
					});
					return;
                }

				if (value?.ConnectionLevel == -10)
				{
					Application.Current.Dispatcher.Invoke(() =>
					{
						ContentDialog = new UnavailableDialog();
						OnPageSelectedChanged();
					});
					return;
				}


				//Server disabled;
				if (value?.IPs == null || value?.IPs.Length == 0)
				{
					// A server with no IPs opens UnavailableDialog and is not selected. Null or
					// IP-less values are kept only when no item in the list has any IPs.
					if (value != null)
					{
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ContentDialog= new UnavailableDialog();
                            OnPageSelectedChanged();
                        });
					}
						

					if (Cover_CountryServerItems.All(x => x.IPs.Length == 0))
					{
						_CountrySelected = value;
						OnPropertyChanged(nameof(CountrySelected));
					}
					return;//At least one Item should be selected.
				}
				else
				{
					// EqualLast records whether the same server was picked again. Only the
					// waiting-reconnect branch below uses it.
					bool EqualLast = _CountrySelected == value;
					_CountrySelected = value;

					if (_CountrySelected == null)
						return;

					// Only one item holds IsSelected. The previous one is found in the full list
					// and cleared first.
					CountryServerItem selected = Cover_CountryServerItems.FirstOrDefault(x => x.IsSelected);
					if (selected != null)
						selected.IsSelected = false;

					_CountrySelected.IsSelected = true;


					// With settings loaded, a profile for the chosen server's IPs is written.
					// VPN() and the reconnect below use it.
					if (settings != null)
						dradetraOpenVPN.Write_ovpn(settings, _CountrySelected.IPs);


					var eState = SingletonApp.dradetraPipe.OpenVpn_GetConnectionState(out bool isError);
					if (isError)
						StopedServiceNotify();

					// The first selection only picks a server. Later selections start VPN() on the
					// thread pool unless the pipe is Waiting with IsBlockVPN set. In that case, a
					// different server reloads the profile and reconnects.
					if (selected != null)
						if (eState != ConnectionStates.Waiting || IsBlockVPN == false)
							_ = Task.Run(async () =>
							{
								await VPN();
							});
						else if (!EqualLast)
						{
							SingletonApp.dradetraPipe.OpenVpn_Configuration(SettingApp.OpenVpn_Path, SettingApp.Temp_ovpn(), out bool isErrorConfig);
							if (isErrorConfig)
								StopedServiceNotify();
							else
								_ = Task.Run(async () =>
								{
									bool isReconnected = await SingletonApp.dradetraPipe.OpenVpn_Reconnect();
									if(!isReconnected)
										Application.Current.Dispatcher.Invoke(() =>
										{
											StopedServiceNotify();
										});
								});
							
						}
				}
				// Reached only after a server with IPs is selected. Early returns skip the change
				// notice and OnCountrySelected.
				OnPropertyChanged(nameof(CountrySelected));
				OnCountrySelectedChanged();
			}
		}
		public CountryServerItem LocationCountry { get => _LocationCountry; set => _LocationCountry = value; }
		public LinearGradientBrush VPNButtonBackground { get => _VPNButtonBackground; set => _VPNButtonBackground = value; }
		public StatusText StatusField { get => _StatusField; set => _StatusField = value; }
		public SnackNotify Notify { get => _Notify; set => _Notify = value; }
		public UserControl ContentPage
		{
			get => _ContentPage;
			set
			{
				_ContentPage = value;
				OnPropertyChanged(nameof(ContentPage));
			}
		}
		public UserControl ContentDialog
		{
			get => _ContentDialog;
			set
			{
				_ContentDialog = value;
				OnPropertyChanged(nameof(ContentDialog));
			}
		}
		public string UserId => Properties.Settings.Default.user_id;
		public string Version => Properties.Settings.Default.Version;
		/// <summary>
		/// Write-only filter, case-insensitive through ToUpper. For example, "ger" matches
		/// "Germany". Blank or whitespace shows every item. The visible collection is rebuilt from
		/// the full list each time.
		/// </summary>
		public string SearchTextCountries
		{
			set
			{
				if ((Cover_CountryServerItems?.Count ?? 0) > 0)
				{
					foreach (var item in Cover_CountryServerItems)
						if (string.IsNullOrWhiteSpace(value) || item.Name.ToUpper().Contains(value.ToUpper()))
							item.Show = true;
						else
							item.Show = false;

					_CountryServerItems = Cover_CountryServerItems.Where(x => x.Show).ToObservableCollection();
					OnPropertyChanged(nameof(CountryServerItems));
				}
			}
		}
		public bool IsCountryVisible { get => _IsCountryVisible; set => _IsCountryVisible = value; }
		public bool IsPageOpen { get => _IsPageOpen; set => _IsPageOpen = value; }
		public Visibility ShowLocation { get => _ShowLocation; set => _ShowLocation = value; }

		#endregion

		#region Action Events
        /// <summary>
        /// These events are static, so subscribers are shared by every instance and stay attached
        /// after this view model is disposed.
        /// </summary>
        public static event Action OnCountrySelected;
		private void OnCountrySelectedChanged() => OnCountrySelected?.Invoke();

		public static event Action OnPageSelected;
		private void OnPageSelectedChanged() => OnPageSelected?.Invoke();

		public static event Action OnCountryMenuShrink;
		private void OnCountryMenuHideChanged() => OnCountryMenuShrink?.Invoke();

		public static event Action OnGlobalAction;
		private void OnGlobalActionChanged() => OnGlobalAction?.Invoke();
		#endregion

		#region Dispose
        private bool disposed;
		/// <summary>
		/// The finalizer runs Dispose(false), which skips managed cleanup but still resets the kill
		/// switch and disposes the shared pipe.
		/// </summary>
		~MainAppViewModel() => Dispose(false);
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The disposed flag makes later calls do nothing. When disposing, managed objects are
		/// released and the static handler is removed. After that, the kill switch is reset if
		/// flagged, the pipe is closed and the temporary profile is removed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					notification?.Dispose();
					dradetraAPI?.Dispose();
					SessionTimer?.Dispose();
					SettingsPageViewModel.OnGlobalAction -= GlobalActionHandler;
				}

				if (Properties.Settings.Default.need_reset_killswitch)
				{
					SingletonApp.dradetraPipe.OpenVPN_EnableKillSwitch_Send(false.ToString(), out bool isError);
					Properties.Settings.Default.need_reset_killswitch = false;
					Properties.Settings.Default.Save();
				}

				SingletonApp.dradetraPipe.OpenVpn_Dispose(out bool isErrorDispose);
				if (isErrorDispose)
					StopedServiceNotify();

				// SingletonApp.dradetraPipe is shared and set to null here. Nothing in this
				// instance may use it after Dispose.
				SingletonApp.dradetraPipe.Dispose();
				SingletonApp.dradetraPipe = null;
				SettingApp.Remove_Temp_ovpn();

				disposed = true;
			}
		}
		#endregion

		public class DrawerItem
		{
			/// <summary>
			/// The Key is the hash of the translated label. SelectedLeftDrawerItem uses it to find
			/// the item, so labels in one drawer must differ.
			/// </summary>
			public int Key => Label.GetHashCode();
			public string Label { get; set; }
			public bool IsPage { get; set; }
			public Type ControlType { get; set; }
			public DrawingImage Icon { get; set; }
		}

	}
}
