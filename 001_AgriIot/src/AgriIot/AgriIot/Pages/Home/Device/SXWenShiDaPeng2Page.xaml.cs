/*
 * Xamarin.Forms page that lets the user switch a controller between three stored configurations;
 * each configuration is parsed from a JSON string on the Controller and used to rewrite a weekly
 * automation schedule. Construction parses the configurations, runs an immediate inspection over
 * the shared SignalR client, shows a web view for three power-control states, and schedules a
 * one-shot SignalR inspection loop. Tapping a templated grid item runs cho_1_open, cho_2_open or
 * cho_3_open, which read the device state and either ask to turn it off or start the matching
 * turn_on method. Those methods send commands through call_api_change, toggle an automation
 * through call_api_change_timeAutune and post the built schedule JSON. The param template, the num
 * counter, IsBusy and cho_statu are state shared across these calls, and behaviour branches on
 * three hard-coded controller UIDs.
 */
using System;
using System.Json;
using System.Threading;
using AgriIot.Controls;
using AgriIot.Models;
using AgriIot.Services;
using AgriIot.Views;
using Newtonsoft.Json;
using Plugin.Segmented.Event;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AgriIot.Const.API;
using static AgriIot.Const.DataModel;
using static AgriIot.Services.LanguageService;
using static AgriIot.Services.SoundService;

namespace AgriIot.Pages.Home.Device
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SXWenShiDaPeng2Page : ContentPage
	{
		/// <summary>
		/// Used only to show the switching toast in call_api_change.
		/// </summary>
		APPExtension appExtension = new APPExtension();
		/// <summary>
		/// Composite-format template built in the constructor with a {0} placeholder.
		/// call_api_change replaces that placeholder with uid the first time it runs, and the
		/// cho_*_open methods read the field as it stands.
		/// </summary>
		string param;
		LandEnvironmentalMonitoringService landEnvironmentalMonitoringService;
		FanControlService fanControlService;
		FootLightControlService footLightControlService;
		PowerControlService powerControlService;
		//組態1
		string zz_on_1 = "";
		/// <summary>
		/// With zz_on_1 above, these eight fields hold configuration 1 and are filled from
		/// CustomValue_1 by initConfiguration. A key missing from the JSON leaves its field as the
		/// empty string, and that empty text is then spliced as-is into the schedule JSON built by
		/// turn_on_1 and turn_on_backward_1.
		/// </summary>
		string zz_off_1 = "";
		string zz_on_command_1 = "";
		string zz_off_command_1 = "";
		string fz_on_1 = "";
		string fz_off_1 = "";
		string fz_on_command_1 = "";
		string fz_off_command_1 = "";
		//組態1 結束
		//組態2
		string zz_on_2 = "";
		/// <summary>
		/// Configuration 2, filled from CustomValue_2 under the same rules as configuration 1 and
		/// used by turn_on_2 and turn_on_backward_2.
		/// </summary>
		string zz_off_2 = "";
		string zz_on_command_2 = "";
		string zz_off_command_2 = "";
		string fz_on_2 = "";
		string fz_off_2 = "";
		string fz_on_command_2 = "";
		string fz_off_command_2 = "";
		//組態2 結束
		//組態3
		string zz_on_3 = "";
		/// <summary>
		/// Configuration 3, filled from CustomValue_3 and used by turn_on_3 and turn_on_backward_3.
		/// </summary>
		string zz_off_3 = "";
		string zz_on_command_3 = "";
		string zz_off_command_3 = "";
		string fz_on_3 = "";
		string fz_off_3 = "";
		string fz_on_command_3 = "";
		string fz_off_command_3 = "";
		//組態3 結束
		string typeName = "";
		/// <summary>
		/// Set from controller.UID in the constructor; turn_off, the cho_*_open methods and
		/// turn_on_1/2/3 compare it against hard-coded UIDs, and a UID matching none of them makes
		/// those methods do nothing.
		/// </summary>
		string uid = "";
		/// <summary>
		/// Written only by valueHandel.
		/// </summary>
		string fullValue = "";
		/// <summary>
		/// Counts InspectClient calls made by call_signalR; call_api_change resets it to 0, and the
		/// recursion in call_signalR stops when it reaches 5.
		/// </summary>
		int num;
		bool tg_ld;
		/// <summary>
		/// Builds the page for one controller; uid must be set before initConfiguration runs,
		/// because initConfiguration passes it to call_api_changeState.
		/// </summary>
		public SXWenShiDaPeng2Page(Controller controller)
		{
			InitializeComponent();
			///初始化組態
			uid = controller.UID;
			// initConfiguration ends by starting call_api_changeState without awaiting it, so the
			// inspection request runs while the constructor continues; a JSON parse failure inside
			// initConfiguration propagates out of this constructor.
			initConfiguration(controller);

			lblTitle.Text = controller.Name;
			// For example, a UID of 42 gives "ValueOnDeck[42{0}].Value", and the {0} is filled
			// later by string.Format in call_api_change.
			param = "ValueOnDeck[" + controller.UID + "{0}].Value";
			// The web view starts hidden so that only the three power-control states in the switch
			// below reveal it; any other state leaves stack_control showing.
			cus_wkview.IsVisible = false;
			// The three cases all load the same page source and call showWebView; they differ only
			// in which state matched.
			switch (controller.State)
			{
				//持續光照
				case PowerControlModel.moneyOn:
					cus_wkview.Source = ControlModelHtml.AllPowerControl;
					showWebView();
					break;
				//持續光照

				//時控光照
				case PowerControlModel.timeOn:
					cus_wkview.Source = ControlModelHtml.AllPowerControl;
					showWebView();
					break;
				//時控光照

				//循環光照
				case PowerControlModel.loopOn:
					cus_wkview.Source = ControlModelHtml.AllPowerControl;
					showWebView();
					break;
					//循環光照
			}

			// One-shot timer: after 5 seconds it starts the SignalR inspection loop if num is
			// below 5, otherwise it resets num on the main thread and hides the loading indicator.
			Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(5), () =>
			{
				if (num < 5)
				{
					call_signalR();
				}
				else
				{
					Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
					{
						num = 0;
						LoadingHelper.HideLoading();
					});
				}
				// Returning false stops Device.StartTimer from repeating, so this body runs once
				// per page construction.
				return false;
			});
		}

		///初始化組態
		public void initConfiguration(Controller controller)
		{
			//解析資料 組態1
			JsonObject customValue_1 = (JsonObject)JsonValue.Parse(controller.CustomValue_1);

			// Each key is copied only when present. The JsonObject cast on the parse above throws
			// if CustomValue_1 is not a JSON object, and that exception leaves the constructor.
			if (customValue_1.ContainsKey("zz_on_1"))
			{
				zz_on_1 = customValue_1["zz_on_1"];
			}
			if (customValue_1.ContainsKey("zz_off_1"))
			{
				zz_off_1 = customValue_1["zz_off_1"];
			}
			if (customValue_1.ContainsKey("zz_on_command_1"))
			{
				zz_on_command_1 = customValue_1["zz_on_command_1"];
			}
			if (customValue_1.ContainsKey("zz_off_command_1"))
			{
				zz_off_command_1 = customValue_1["zz_off_command_1"];
			}
			if (customValue_1.ContainsKey("fz_on_1"))
			{
				fz_on_1 = customValue_1["fz_on_1"];
			}
			if (customValue_1.ContainsKey("fz_off_1"))
			{
				fz_off_1 = customValue_1["fz_off_1"];
			}
			if (customValue_1.ContainsKey("fz_on_command_1"))
			{
				fz_on_command_1 = customValue_1["fz_on_command_1"];
			}
			if (customValue_1.ContainsKey("fz_off_command_1"))
			{
				fz_off_command_1 = customValue_1["fz_off_command_1"];
			}
			//解析資料 組態1 結束
			//解析資料 組態2
			JsonObject customValue_2 = (JsonObject)JsonValue.Parse(controller.CustomValue_2);

			// Same key-by-key copy for configuration 2; keys carry the _2 suffix, so a
			// configuration-1 key in CustomValue_2 is ignored.
			if (customValue_2.ContainsKey("zz_on_2"))
			{
				zz_on_2 = customValue_2["zz_on_2"];
			}
			if (customValue_2.ContainsKey("zz_off_2"))
			{
				zz_off_2 = customValue_2["zz_off_2"];
			}
			if (customValue_2.ContainsKey("zz_on_command_2"))
			{
				zz_on_command_2 = customValue_2["zz_on_command_2"];
			}
			if (customValue_2.ContainsKey("zz_off_command_2"))
			{
				zz_off_command_2 = customValue_2["zz_off_command_2"];
			}
			if (customValue_2.ContainsKey("fz_on_2"))
			{
				fz_on_2 = customValue_2["fz_on_2"];
			}
			if (customValue_2.ContainsKey("fz_off_2"))
			{
				fz_off_2 = customValue_2["fz_off_2"];
			}
			if (customValue_2.ContainsKey("fz_on_command_2"))
			{
				fz_on_command_2 = customValue_2["fz_on_command_2"];
			}
			if (customValue_2.ContainsKey("fz_off_command_2"))
			{
				fz_off_command_2 = customValue_2["fz_off_command_2"];
			}
			//解析資料 組態2 結束
			//解析資料 組態3
			JsonObject customValue_3 = (JsonObject)JsonValue.Parse(controller.CustomValue_3);

			// Same key-by-key copy for configuration 3 with the _3 suffix.
			if (customValue_3.ContainsKey("zz_on_3"))
			{
				zz_on_3 = customValue_3["zz_on_3"];
			}
			if (customValue_3.ContainsKey("zz_off_3"))
			{
				zz_off_3 = customValue_3["zz_off_3"];
			}
			if (customValue_3.ContainsKey("zz_on_command_3"))
			{
				zz_on_command_3 = customValue_3["zz_on_command_3"];
			}
			if (customValue_3.ContainsKey("zz_off_command_3"))
			{
				zz_off_command_3 = customValue_3["zz_off_command_3"];
			}
			if (customValue_3.ContainsKey("fz_on_3"))
			{
				fz_on_3 = customValue_3["fz_on_3"];
			}
			if (customValue_3.ContainsKey("fz_off_3"))
			{
				fz_off_3 = customValue_3["fz_off_3"];
			}
			if (customValue_3.ContainsKey("fz_on_command_3"))
			{
				fz_on_command_3 = customValue_3["fz_on_command_3"];
			}
			if (customValue_3.ContainsKey("fz_off_command_3"))
			{
				fz_off_command_3 = customValue_3["fz_off_command_3"];
			}
			//解析資料 組態3 結束

			//檢查組態狀態
			call_api_changeState(uid);
		}

		/// <summary>
		/// Builds the cell layout for one control item; the bound object must expose Name, Image,
		/// FullValue and UpdateTime, and text_Click casts it to Controller.Control.
		/// </summary>
		private DataTemplate CreateControlItemTemplate()
		{
			return new DataTemplate(() =>
			{
				// Five rows: name, a 20-unit image row, value, update time, and a 1-unit bottom
				// divider; the second column is a 1-unit vertical divider.
				var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, HeightRequest = 100 };
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// Each generated cell gets its own tap recognizer, and the whole grid is the
				// sender that text_Click receives.
				tap.Tapped += text_Click;
				grid.GestureRecognizers.Add(tap);

				var nameLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black };
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel, 0, 0);

				var image = new Image();
				image.SetBinding(Image.SourceProperty, "Image");
				grid.Children.Add(image, 0, 1);

				var valueLabel = new Label
				{
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.FromRgb(50, 172, 56),
					FontAttributes = FontAttributes.Bold,
					FontSize = 15
				};
				valueLabel.SetBinding(Label.TextProperty, "FullValue");
				grid.Children.Add(valueLabel, 0, 2);

				var timeLabel = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				grid.Children.Add(timeLabel, 0, 3);

				var verticalLine = new StackLayout { Margin = new Thickness(0, 10, 0, 10), BackgroundColor = Color.FromRgb(234, 235, 235) };
				// Grid.Children.Add(view, left, right, top, bottom): column 1 across rows 0 to 3,
				// so the vertical line stops above the bottom divider row.
				grid.Children.Add(verticalLine, 1, 2, 0, 4);

				var horizontalLine = new StackLayout { BackgroundColor = Color.FromRgb(234, 235, 235) };
				// Columns 0 to 1 in row 4, so the horizontal divider spans both the content and
				// the vertical-line column.
				grid.Children.Add(horizontalLine, 0, 2, 4, 5);

				return grid;
			});
		}

		/// <summary>
		/// Handles a tap on a template cell: it first closes any panel that cho_statu marks, then
		/// dispatches on the item's display name to the matching configuration opener.
		/// </summary>
		public async void text_Click(object sender, EventArgs e)
		{
			var grid = (Grid)sender;
			var cell = (global::AgriIot.Models.Controller.Control)grid.BindingContext;
			// Both close states hide the same grid_xunzheng panel.
			if (cho_statu == "close_cho_1")
			{
				close_cho_1();
			}
			else if (cho_statu == "close_cho_2")
			{
				close_cho_2();
			}

			// Matching uses the exact display names, so an item with any other name only gets the
			// panel-closing step above.
			switch (cell.Name)
			{
				case "組態(1)":
					await cho_1_open();
					break;
				case "組態(2)":
					await cho_2_open();
					break;
				case "組態(3)":
					await cho_3_open();
					break;
			}
		}

		/// <summary>
		/// Holds the last configuration action: "open_cho_N" after starting configuration N,
		/// "close_cho" after a confirmed turn-off.
		/// </summary>
		public string cho_statu = "close_cho";
		/// <summary>
		/// Opens configuration 1. Devices with one state value either prompt to turn off (state 1)
		/// or start turn_on_1 (state 0); the third device combines two state values and starts
		/// turn_on_backward_1 only when both are 0.
		/// </summary>
		public async System.Threading.Tasks.Task cho_1_open()
		{
			///state == 0 關  state == 1 開
			if (uid == "17469880205954" || uid == "4760170426594")
			{
				// A state other than 0 or 1 matches no branch, so the tap does nothing;
				// Convert.ToInt32 throws if the returned value is not numeric.
				int state = Convert.ToInt32(valueOnDeckChange(param));
				if (state == 0 || state == 1)
				{
					if (state == 1)
					{
						
						// Confirming sends turn_off but does not start configuration 1, so the
						// user must tap again once the device reports 0; cancelling leaves
						// everything unchanged.
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpen"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else
					{
						cho_statu = "open_cho_1";
						turn_on_1();
					}

				}
			}
			else if (uid == "180698295040")
			{
				// This device reads two separate state values, one via param and one via param1.
				int state = Convert.ToInt32(valueOnDeckChange(param));
				int state2 = Convert.ToInt32(valueOnDeckChange(param1));
				if (state == 0 || state == 1)
				{
					// Only the both-off combination starts the configuration; each of the other
					// three combinations shows its own message key and, on confirmation, sends
					// turn_off.
					if (state == 0 && state2 == 0)
					{
						cho_statu = "open_cho_1";
						turn_on_backward_1();
					}
					else if (state == 1 && state2 == 0)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenWaZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else if (state == 0 && state2 == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenFanZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else if (state == 1 && state2 == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenWaFanZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
				}
			}
		}
		/// <summary>
		/// Same decision tree as cho_1_open, but it sets "open_cho_2" and starts turn_on_2 or
		/// turn_on_backward_2.
		/// </summary>
		public async System.Threading.Tasks.Task cho_2_open()
		{
			///state == 0 關  state == 1 開
			if (uid == "17469880205954" || uid == "4760170426594")
			{
				int state = Convert.ToInt32(valueOnDeckChange(param));
				if (state == 0 || state == 1)
				{
					if (state == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpen"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else
					{
						cho_statu = "open_cho_2";
						turn_on_2();
					}
				}
			}
			else if (uid == "180698295040")
			{
				int state = Convert.ToInt32(valueOnDeckChange(param));
				int state2 = Convert.ToInt32(valueOnDeckChange(param1));
				if (state == 0 || state == 1)
				{
					if (state == 0 && state2 == 0)
					{
						cho_statu = "open_cho_2";
						turn_on_backward_2();
					}
					else if (state == 1 && state2 == 0)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenWaZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else if (state == 0 && state2 == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenFanZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else if (state == 1 && state2 == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenWaFanZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
				}
			}

		}
		/// <summary>
		/// Same decision tree as cho_1_open, but it sets "open_cho_3" and starts turn_on_3 or
		/// turn_on_backward_3.
		/// </summary>
		public async System.Threading.Tasks.Task cho_3_open()
		{
			///state == 0 關  state == 1 開
			if (uid == "17469880205954" || uid == "4760170426594")
			{
				int state = Convert.ToInt32(valueOnDeckChange(param));
				if (state == 0 || state == 1)
				{
					if (state == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpen"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else
					{
						cho_statu = "open_cho_3";
						turn_on_3();
					}
				}
			}
			else if (uid == "180698295040")
			{
				int state = Convert.ToInt32(valueOnDeckChange(param));
				int state2 = Convert.ToInt32(valueOnDeckChange(param1));
				if (state == 0 || state == 1)
				{
					if (state == 0 && state2 == 0)
					{
						cho_statu = "open_cho_3";
						turn_on_backward_3();
					}
					else if (state == 1 && state2 == 0)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenWaZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else if (state == 0 && state2 == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenFanZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
					else if (state == 1 && state2 == 1)
					{
						if (await DisplayAlert(LanguageLib[curLang]["Tip"], LanguageLib[curLang]["AlreadyOpenWaFanZhuan"] + ",是否切換組態 ?", LanguageLib[curLang]["OK"], LanguageLib[curLang]["Cancel"]))
						{
							turn_off();
							cho_statu = "close_cho";
						}
						else
						{
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sends the device-specific stop value; the call is not awaited, so turn_off returns
		/// before the request finishes.
		/// </summary>
		public void turn_off()
		{
			if (uid == "17469880205954" || uid == "4760170426594")
			{
				call_api_change(uid, TurnControlValue.turnOff);
			}
			else if (uid == "180698295040")
			{
				call_api_change(uid, TurnControlValue.turnBackwardReadyStop);
			}
		}

		///光照切換自動化
		public async void turn_on_1()
		{

			// Builds the weekly schedule JSON by string concatenation: an "on" entry from zz_on_1
			// and zz_on_command_1 and an "off" entry from zz_off_1 and zz_off_command_1. The
			// command values are inserted unquoted as the seventh DayStates element, so with
			// zz_on_command_1 = "false" the first array becomes
			// [true,true,true,true,true,true,false].
			string autotime = "{\"AutoRepeatType\":\"Week\",\"AutoTimes\":[{\"DayDelay\":\"" + zz_on_1;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_on_command_1;
			autotime += "],\"OnOrOff\":true},{\"DayDelay\":\"" + zz_off_1;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_off_command_1;
			autotime += "],\"OnOrOff\":false}]}";
			// Only this UID and only in configuration 1 waits 5 seconds before turning on; the
			// other branches and turn_on_2/3 start immediately.
			if (uid == "17469880205954")
			{
				//call_api_change
				await System.Threading.Tasks.Task.Delay(5000);
				await call_api_change(uid, TurnControlValue.turnOn);
				await System.Threading.Tasks.Task.Delay(1000);
				// The device is turned on first, then after 1 second the automation is switched
				// off before its schedule is replaced.
				await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
				UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			}
			if (uid == "4760170426594")
			{
				//call_api_change
				await call_api_change(uid, TurnControlValue.turnOn);
				await System.Threading.Tasks.Task.Delay(1000);
				await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
				UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			}

		}
		/// <summary>
		/// Runs the two-step sequence for the third device: it sends the work-all command, disables
		/// the automation and posts the schedule, waits 5 seconds, then sends rest-all, re-enables
		/// the automation and posts the same schedule again.
		/// </summary>
		public async void turn_on_backward_1()
		{
			string autotime = "{\"AutoRepeatType\":\"Week\",\"AutoTimes\":[{\"DayDelay\":\"" + zz_on_1;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_on_command_1;
			autotime += "],\"OnOrOff\":true},{\"DayDelay\":\"" + zz_off_1;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_off_command_1;
			autotime += "],\"OnOrOff\":false}]}";
			// Each call_api_change is awaited, so IsBusy is cleared before the next call; an
			// unawaited call still in flight would make the next one return without sending.
			await call_api_change(uid, TurnControlValue.turnBackwardWorkAll);
			await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
			UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			await System.Threading.Tasks.Task.Delay(5000);
			await call_api_change(uid, TurnControlValue.turnBackwardRestAll);
			await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOn);
			UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
		}
		/// <summary>
		/// Same as turn_on_1 using configuration 2, without the initial 5-second delay.
		/// </summary>
		public async void turn_on_2()
		{
			string autotime = "{\"AutoRepeatType\":\"Week\",\"AutoTimes\":[{\"DayDelay\":\"" + zz_on_2;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_on_command_2;
			autotime += "],\"OnOrOff\":true},{\"DayDelay\":\"" + zz_off_2;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_off_command_2;
			autotime += "],\"OnOrOff\":false}]}";
			if (uid == "17469880205954")
			{
				//call_api_change
				await call_api_change(uid, TurnControlValue.turnOn);
				await System.Threading.Tasks.Task.Delay(1000);
				await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
				UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			}
			if (uid == "4760170426594")
			{
				//call_api_change
				await call_api_change(uid, TurnControlValue.turnOn);
				await System.Threading.Tasks.Task.Delay(1000);
				await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
				UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			}
		}
		/// <summary>
		/// Same sequence as turn_on_backward_1 using configuration 2 values.
		/// </summary>
		public async void turn_on_backward_2()
		{
			string autotime = "{\"AutoRepeatType\":\"Week\",\"AutoTimes\":[{\"DayDelay\":\"" + zz_on_2;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_on_command_2;
			autotime += "],\"OnOrOff\":true},{\"DayDelay\":\"" + zz_off_2;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_off_command_2;
			autotime += "],\"OnOrOff\":false}]}";
			await call_api_change(uid, TurnControlValue.turnBackwardWorkAll);
			await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
			UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);

			await System.Threading.Tasks.Task.Delay(5000);
			await call_api_change(uid, TurnControlValue.turnBackwardRestAll);
			await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOn);
			UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
		}
		/// <summary>
		/// Same as turn_on_1 using configuration 3, without the initial 5-second delay.
		/// </summary>
		public async void turn_on_3()
		{
			string autotime = "{\"AutoRepeatType\":\"Week\",\"AutoTimes\":[{\"DayDelay\":\"" + zz_on_3;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_on_command_3;
			autotime += "],\"OnOrOff\":true},{\"DayDelay\":\"" + zz_off_3;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_off_command_3;
			autotime += "],\"OnOrOff\":false}]}";
			if (uid == "17469880205954")
			{
				//call_api_change
				await call_api_change(uid, TurnControlValue.turnOn);
				await System.Threading.Tasks.Task.Delay(1000);
				await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
				UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			}
			if (uid == "4760170426594")
			{
				//call_api_change
				await call_api_change(uid, TurnControlValue.turnOn);
				await System.Threading.Tasks.Task.Delay(1000);
				await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
				UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
			}
		}
		/// <summary>
		/// Same sequence as turn_on_backward_1 using configuration 3 values.
		/// </summary>
		public async void turn_on_backward_3()
		{
			string autotime = "{\"AutoRepeatType\":\"Week\",\"AutoTimes\":[{\"DayDelay\":\"" + zz_on_3;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_on_command_3;
			autotime += "],\"OnOrOff\":true},{\"DayDelay\":\"" + zz_off_3;
			autotime += "\",\"StartTime\":\"1899-12-30T08:00:00+08:00\",\"EndTime\":\"1899-12-30T17:00:00+08:00\",\"DayStates\":[true,true,true,true,true,true," + zz_off_command_3;
			autotime += "],\"OnOrOff\":false}]}";
			await call_api_change(uid, TurnControlValue.turnBackwardWorkAll);
			await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOff);
			UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);

			await System.Threading.Tasks.Task.Delay(5000);
			await call_api_change(uid, TurnControlValue.turnBackwardRestAll);
			await call_api_change_timeAutune(timeAutuneId, TurnControlValue.turnOn);
			UtilityService.ChangeAutomationDay(timeAutuneId, autotime, LoginInfo.Instance.UserInfo.token);
		}

		/// <summary>
		/// Both close methods hide the same panel, whichever configuration state is being closed.
		/// </summary>
		public void close_cho_1()
		{
			grid_xunzheng.IsVisible = false;
		}
		public void close_cho_2()
		{
			grid_xunzheng.IsVisible = false;
		}

		private void notify_Click(object sender, EventArgs e)
		{
		}
		/// <summary>
		/// Reveals the grid_buguang panel.
		/// </summary>
		private void back_Click(object sender, EventArgs e)
		{
			grid_buguang.IsVisible = true;

		}
		private void default_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Swaps the native control stack for the web view; the constructor calls it only for the
		/// three power-control states.
		/// </summary>
		private void showWebView()
		{
			stack_control.IsVisible = false;
			cus_wkview.IsVisible = true;
		}

		/// <summary>
		/// Runs on the main thread. If the shared connection is disconnected, it starts it and,
		/// when an inspection UID is set, calls InspectedClient and re-enters. When the connection
		/// is not disconnected, it calls InspectClient with that UID.
		/// </summary>
		public void call_signalR()
		{
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
			{
				if (LoginInfo.Instance.SignalRclient.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Disconnected)
				{
					await LoginInfo.Instance.SignalRclient.StartAsync();
					if (!string.IsNullOrEmpty(HomeDevicePage.InspectInfoUid))
					{
						await LoginInfo.Instance.SignalRclient.InvokeAsync("InspectedClient");
						// Re-entry queues a new main-thread callback rather than growing the
						// stack; the next pass sees the now-started connection and takes the
						// InspectClient branch.
						call_signalR();
					}
				}
				else
				{
					await LoginInfo.Instance.SignalRclient.InvokeAsync("InspectClient", HomeDevicePage.InspectInfoUid);
					// Starting from num = 0 this sends InspectClient five times: num goes 1, 2, 3,
					// 4 with a re-entry each time, and stops when it reaches 5.
					if (++num < 5) call_signalR();
				}
			});
		}

		/// <summary>
		/// 呼叫STScoket下控
		/// </summary>
		/// <param name="uid">設備UID</param>
		/// <param name="value">1.開啟=》91/關閉=》92</param>
		public async System.Threading.Tasks.Task call_api_change(string uid, string value)
		{
			// The whole request runs inside a main-thread callback, and awaiting
			// InvokeOnMainThreadAsync makes callers wait until it finishes, including the error
			// path.
			await Xamarin.Forms.Device.InvokeOnMainThreadAsync(async () =>
		   {
			   LoadingHelper.HideLoading();
			   // A call made while another is in progress is silently dropped after hiding the
			   // loading indicator.
			   if (IsBusy)
				   return;

			   try
			   {
				   ///狀態切換中
				   appExtension.displayToast(LanguageLib[curLang]["SwitchingStatus"]);
				   // Resetting num lets a later call_signalR run its full five-call inspection
				   // loop again.
				   num = 0;
				   LoadingHelper.ShowLoading(LanguageLib[curLang]["PleaseWait"]);
				   // Ends the current inspection and clears the inspection UID before sending the
				   // control request.
				   await LoginInfo.Instance.SignalRclient.InvokeAsync("InspectedClient");
				   HomeDevicePage.InspectInfoUid = null;

				   IsBusy = true;
				   string logStr = string.Empty;
				   // Fills the {0} placeholder once; afterwards param has no placeholder and later
				   // formats return it unchanged.
				   param = string.Format(param, "" + uid + "");
				   SetControlChange scc = new SetControlChange(LoginInfo.Instance.UserInfo.token);
				   var res = await scc.SetControlChangeRequest(uid, value, param);
				   BaseRes msg = JsonConvert.DeserializeObject<BaseRes>(res.ToString());

				   // The response status code is looked up in a series of code groups; the first
				   // group shows nothing, each other group shows its own localized message, and an
				   // unmatched code shows the generic failure text.
				   if (WEBAPI_01_相應程式_00_開啟_00_停用.Contains(msg.status_code))
				   {

				   }
				   else if (WEBAPI_02_無相應程式.Contains(msg.status_code))
				   {
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["WEBAPI_109"]);
				   }
				   else if (WEBAPI_03_權限不足.Contains(msg.status_code))
				   {
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["WEBAPI_110"]);
				   }
				   else if (WEBAPI_04_裝置不在線.Contains(msg.status_code))
				   {
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["WEBAPI_111"]);
				   }
				   else if (WEBAPI_05_用戶推送至設備裝置的請求失敗_設備返回脈衝沒有回應.Contains(msg.status_code))
				   {
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["WEBAPI_112"]);
				   }
				   else if (WEBAPI_06_用戶請求超過使用期限_用戶等級逾期失效_用戶尚未購買.Contains(msg.status_code))
				   {
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["WEBAPI_113"]);
				   }
				   else if (WEBAPI_07_用戶點數不足_月費過期.Contains(msg.status_code))
				   {
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["WEBAPI_114"]);
				   }
				   else
				   {
					   ///操作失敗
					   ErrorHandelService.Msg2Lang(LanguageLib[curLang]["OperateFail"]);
				   }
				   IsBusy = false;
			   }
			   catch (System.Exception err)
			   {
				   // Any exception, including a failed deserialization, clears IsBusy and the
				   // loading indicator so the page can accept another command.
				   IsBusy = false;
				   LoadingHelper.HideLoading();
				   ErrorHandelService.CheckErrorType(err);
			   }
		   });
		}

		/// <summary>
		/// Asks the server for an immediate inspection of the device, first starting the shared
		/// SignalR connection if it is disconnected. It is called from initConfiguration without
		/// being awaited.
		/// </summary>
		public async System.Threading.Tasks.Task call_api_changeState(string uid)
		{
			try
			{
				if (LoginInfo.Instance.SignalRclient.State == Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Disconnected)
				{
					await LoginInfo.Instance.SignalRclient.StartAsync();
					var client = await LoginInfo.Instance.SignalRclient.InvokeAsync<bool>("InspectedClient");
				}
				var ImmediateInspection = new ImmediateInspectionService(LoginInfo.Instance.UserInfo.token);
				// The inspection request is synchronous and its result is handed to getApiValue
				// before the empty check, so getApiValue also receives empty or null results.
				var res = ImmediateInspection.ImmediateInspectionRequest(uid);
				getApiValue(res);
				if (string.IsNullOrEmpty(res))
				{
					///取回使用權
					ErrorHandelService.Msg2Lang(LanguageLib[curLang]["AcquireControl"]);
					// An empty result shows the AcquireControl message and returns without
					// clearing IsBusy.
					return;
				}
				IsBusy = false;
			}
			catch (System.Exception exp)
			{
				// Exceptions are logged to the debug output and reported, never rethrown, so the
				// unawaited call from initConfiguration cannot fault the constructor.
				System.Diagnostics.Debug.WriteLine(exp);
				ErrorHandelService.CheckErrorType(exp);
			}
		}

		/// <summary>
		/// Parses text as a JSON object and, when the checked key is present, stores its value in
		/// fullValue; both parse casts throw if their input is not a JSON object.
		/// </summary>
		protected void valueHandel(string text, int method)
		{
			string fValue = text + method;
			JsonObject obj = (JsonObject)JsonValue.Parse(text);
			JsonObject o1 = (JsonObject)JsonValue.Parse(fValue);

			if (obj.ContainsKey(""))
			{
				fullValue = obj[""];
			}
		}

		private void AcButton_Clicked(object sender, EventArgs e)
		{

		}
	}
}
