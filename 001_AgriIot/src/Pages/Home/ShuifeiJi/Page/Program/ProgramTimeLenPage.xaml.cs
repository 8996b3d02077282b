/*
 * Builds, entirely in code, a page for one watering-and-fertilizer program's run durations, with
 * its popups layered over the main list in one AbsoluteLayout and shown or hidden through
 * IsVisible. The constructor calls InitializeComponent first, then binds the page to the passed
 * TaskPointModel, fills the infiltration popup from it and copies its detail entries into the
 * points list. Tapping add opens the time and batch-point overlays. Confirming the batch appends
 * one row per integer from startValue to endValue, all with the typed duration.
 */
using AgriIot.Models.Device;
using AgriIot.Services;
using AgriIot.Views;
using GalaSoft.MvvmLight.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
	/// <summary>
	/// 水肥机程序设置---时长
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {
		/// <summary>
		/// 基质湿度超出范围区间
		/// </summary>
		private const int END_OF_MOISTURE = 100;
		/// <summary>
		/// 基质介于0-100正常
		/// </summary>
		private const int NORMAL_MOISTURE = 99;
		/// <summary>
		/// 基质小于0
		/// </summary>
		private const int START_OF_MOISTURE = 0;

		/// <summary>
		/// Rows shown by more_point_listview; holds copies of the program's detail entries plus any
		/// batch-added rows.
		/// </summary>
		private ObservableCollection<TaskPointListModel> points = new ObservableCollection<TaskPointListModel>();

		//水肥机记录选择的时间描点间隔列表
		List<string> listTime = new List<string>();

		TaskPointModel task = new TaskPointModel();

		string gardenName = "";

		

		//水肥机任务页面所包含的所有要设置的参数
		TaskPointModel waterModel = new TaskPointModel();

		private Label lblTitle;
		private CollectionView land_regions;
		private ListView listview_timelen;
		private StackLayout bgStack;
		private BoxView groupView;
		private StackLayout pop_view;
		private Label lbl_rushen_poptitle;
		private CustomEntry xunhuan_time;
		private CustomEntry rushen_time;
		private Span lbl_xunhuan;
		private Span lbl_rushen;
		private Button BtnRushen_Confirm;
		private StackLayout customView;
		private CustomTimePicker new_timepicker;
		private StackLayout point_stack;
		private ListView more_point_listview;
		private StackLayout stack_btn;
		private Button Entry_Confirm;
		private Button Entry_Cancel;
		private Grid inputStack;
		private Entry entry_timelen;

		public ProgramTimeLenPage(string name, string devicId, TaskPointModel taskPoint)
        {
            // Must run before the lines below, because it creates pop_view, xunhuan_time,
            // entry_timelen and the other controls they touch; until then those fields are null.
            InitializeComponent();
			waterModel = taskPoint;
			task = taskPoint;
			gardenName = name;

			BindingContext = task;
			
			entry_timelen.BindingContext = task;

			pop_view.IsVisible = false;
			// Shows a one-based program number, so an id of 0 displays "程序1".
			lbl_rushen_poptitle.Text = "程序" + (task.id + 1);
			xunhuan_time.Text = task.loopTime + "";
			rushen_time.Text = task.permeateTime + "";
			points.Clear();
			// An endValue of 0 is treated as unset and becomes 100, so a later batch covers 0
			// through 100.
			if (task.endValue == 0)
			{
				task.endValue = END_OF_MOISTURE;
			}

			if (task.startValue == 0)
			{
				task.startValue = START_OF_MOISTURE;
			}

			listTime = new TimeIntervalClass().ListCount(taskPoint.time_interval);
			//循环添加水肥机描点数据
			for (int i = 0; i <taskPoint.detail.Count; i++)
			{
				// Only point and time are copied into new objects, so adding rows to or removing
				// rows from points leaves taskPoint.detail unchanged.
				points.Add( new TaskPointListModel 
				{
					point = taskPoint.detail[i].point,
					time = taskPoint.detail[i].time,
				});
			}

			// Each row gets a fresh divider and a two-column grid whose labels bind to the item's
			// point and time.
			more_point_listview.ItemTemplate = new DataTemplate(() =>
			{
				BoxView divider = new BoxView
				{
					BackgroundColor = Color.FromHex("#dfe4e9"),
					HeightRequest = 1,
					VerticalOptions = LayoutOptions.EndAndExpand,
				};

				Grid grid = new Grid
				{
					RowSpacing = 1,
					ColumnSpacing = 0,
					Padding = new Thickness(20, 10, 20, 0),
					RowDefinitions = {
												new RowDefinition { Height = 40 },
											},
					ColumnDefinitions = {
												new ColumnDefinition { Width = GridLength.Star },
												new ColumnDefinition { Width = GridLength.Star },

											},

				};

				Label point = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 15,
					TextColor = Color.Black,

				};
				Label time = new Label
				{
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					FontSize = 14,
					TextColor = Color.Gray,

				};
				point.SetBinding(Label.TextProperty, "point");
				time.SetBinding(Label.TextProperty, "time");

				grid.Children.Add(point, 0, 0);
				grid.Children.Add(time, 1, 0);

				return new ViewCell
				{
					View = new StackLayout
					{
						Padding = new Thickness(2), // to distinguish background and cell
						BackgroundColor = Color.White,
						Children = {
												divider,
												grid,
											}
					}
				};
			});
			// Because points is an ObservableCollection, rows that Entry_Confirm_Clicked adds
			// later show up without resetting ItemsSource.
			more_point_listview.ItemsSource = points;


		}

		//页面布局
		private void InitializeComponent()
		{
			//标题栏
			Grid titleGrid = new Grid
			{
				Margin = new Thickness(0, 0, 10, 0),
				RowDefinitions = {
					new RowDefinition { Height = 44 },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = 60 },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 60 },
				},
			};

			StackLayout backStack = new StackLayout();
			TapGestureRecognizer backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			backTap.Tapped += IbtnBack_Click;
			backStack.GestureRecognizers.Add(backTap);
			backStack.Children.Add(new Image
			{
				Source = "back_white.png",
				Scale = 0.5,
				Margin = new Thickness(-10, 0, 0, 0),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			});
			titleGrid.Children.Add(backStack, 0, 0);

			lblTitle = new Label
			{
				Text = "程序设置",
				TextColor = Color.White,
				FontSize = 14,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			titleGrid.Children.Add(lblTitle, 1, 0);

			StackLayout addStack = new StackLayout();
			TapGestureRecognizer addTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			addTap.Tapped += AddPoint_Tapped;
			addStack.GestureRecognizers.Add(addTap);
			addStack.Children.Add(new Image
			{
				Source = "add.png",
				Scale = 0.8,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			});
			titleGrid.Children.Add(addStack, 2, 0);

			NavigationPage.SetTitleView(this, titleGrid);
			NavigationPage.SetHasBackButton(this, false);

			AbsoluteLayout absoluteLayout = new AbsoluteLayout();

			//主体内容
			StackLayout mainStack = new StackLayout
			{
				BackgroundColor = Color.FromHex("#EDEDED"),
			};

			land_regions = new CollectionView
			{
				IsVisible = false,
				Margin = new Thickness(10, 0, 10, 0),
				ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
				BackgroundColor = Color.Transparent,
				ItemsLayout = LinearItemsLayout.Horizontal,
				HeightRequest = 45,
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				SelectionMode = SelectionMode.Single,
			};
			land_regions.SelectionChanged += Device_type_SelectionChanged;
			mainStack.Children.Add(land_regions);

			Grid headerGrid = new Grid
			{
				ColumnSpacing = 4,
				RowSpacing = 0,
				BackgroundColor = Color.White,
				RowDefinitions = {
					new RowDefinition { Height = 30 },
					new RowDefinition { Height = 30 },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = 50 },
				},
			};

			//批量输入
			StackLayout moreInputStack = new StackLayout
			{
				Margin = new Thickness(40, 2, 15, 0),
				BackgroundColor = Color.FromHex("#00A0E9"),
			};
			TapGestureRecognizer moreInputTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			moreInputTap.Tapped += MoreInput_Tapped;
			moreInputStack.GestureRecognizers.Add(moreInputTap);
			moreInputStack.Children.Add(new Label
			{
				Text = "批量输入",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				FontSize = 14,
			});
			headerGrid.Children.Add(moreInputStack, 2, 0);
			Grid.SetColumnSpan(moreInputStack, 2);

			headerGrid.Children.Add(CreateHeaderLabel("设备名称"), 0, 1);
			headerGrid.Children.Add(CreateHeaderLabel("控制点"), 1, 1);
			headerGrid.Children.Add(CreateHeaderLabel("运行时长(分钟)"), 2, 1);
			headerGrid.Children.Add(CreateHeaderLabel("操作"), 3, 1);
			mainStack.Children.Add(headerGrid);

			listview_timelen = new ListView
			{
				RowHeight = 55,
				SeparatorVisibility = SeparatorVisibility.Default,
				SelectionMode = ListViewSelectionMode.None,
			};
			mainStack.Children.Add(listview_timelen);

			absoluteLayout.Children.Add(mainStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			//弹窗背景
			bgStack = new StackLayout
			{
				IsVisible = false,
				BackgroundColor = Color.FromRgba(0, 0, 0, 0.6666666865348816),
			};
			TapGestureRecognizer bgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
			bgTap.Tapped += SlBackground_Tapped;
			bgStack.GestureRecognizers.Add(bgTap);
			absoluteLayout.Children.Add(bgStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

			groupView = new BoxView
			{
				IsVisible = false,
				BackgroundColor = Color.White,
				CornerRadius = 10,
			};
			absoluteLayout.Children.Add(groupView, new Rectangle(0.5, 0.5, 0.8, 0.4), AbsoluteLayoutFlags.All);

			//入渗设置弹窗
			pop_view = new StackLayout
			{
				IsVisible = false,
				BackgroundColor = Color.White,
			};

			Grid rushenGrid = new Grid
			{
				RowSpacing = 10,
				BackgroundColor = Color.White,
				ColumnSpacing = 0,
				RowDefinitions = {
					new RowDefinition { Height = 60 },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = 40 },
					new RowDefinition { Height = 50 },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
					new ColumnDefinition { Width = GridLength.Star },
				},
			};

			Label rushenTitle = new Label
			{
				Padding = new Thickness(20, 0, 20, 0),
				Text = "入渗设置",
				BackgroundColor = Color.Green,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.White,
				FontSize = 16,
				VerticalTextAlignment = TextAlignment.Center,
			};
			rushenGrid.Children.Add(rushenTitle, 0, 0);
			Grid.SetColumnSpan(rushenTitle, 2);

			lbl_rushen_poptitle = new Label
			{
				Text = "",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray,
				FontSize = 14,
			};
			rushenGrid.Children.Add(lbl_rushen_poptitle, 0, 1);
			Grid.SetColumnSpan(lbl_rushen_poptitle, 2);

			rushenGrid.Children.Add(new Label
			{
				Padding = new Thickness(0, 0, 20, 0),
				Text = "循环时长",
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
			}, 0, 2);

			xunhuan_time = new CustomEntry
			{
				Margin = new Thickness(0, 0, 30, 0),
				HorizontalTextAlignment = TextAlignment.Start,
				PlaceholderColor = Color.FromHex("#BABABA"),
				FontSize = 16,
			};
			xunhuan_time.Focused += rushen_time_Focused;
			rushenGrid.Children.Add(xunhuan_time, 1, 2);

			rushenGrid.Children.Add(new Label
			{
				Padding = new Thickness(0, 0, 20, 0),
				Text = "入渗时长",
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
			}, 0, 3);

			rushen_time = new CustomEntry
			{
				Margin = new Thickness(0, 0, 30, 0),
				HorizontalTextAlignment = TextAlignment.Start,
				PlaceholderColor = Color.FromHex("#BABABA"),
				FontSize = 16,
			};
			rushen_time.Focused += rushen_time_Focused;
			rushenGrid.Children.Add(rushen_time, 1, 3);

			lbl_xunhuan = new Span { Text = "x", TextColor = Color.Gray };
			lbl_rushen = new Span { Text = "x", TextColor = Color.Gray };
			Label rushenSummary = new Label
			{
				TextColor = Color.Gray,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FormattedText = new FormattedString
				{
					Spans = {
						new Span { Text = "每浇", TextColor = Color.Gray },
						lbl_xunhuan,
						new Span { Text = "分钟，入渗", TextColor = Color.Gray },
						lbl_rushen,
						new Span { Text = "分钟", TextColor = Color.Gray },
					},
				},
			};
			rushenGrid.Children.Add(rushenSummary, 0, 4);
			Grid.SetColumnSpan(rushenSummary, 2);

			BtnRushen_Confirm = new Button
			{
				Margin = new Thickness(50, 5, 50, 5),
				FontSize = 15,
				Text = "确定",
				BackgroundColor = Color.FromHex("#25AB38"),
				TextColor = Color.White,
			};
			BtnRushen_Confirm.Clicked += RushenSetting_Clicked;
			rushenGrid.Children.Add(BtnRushen_Confirm, 0, 5);
			Grid.SetColumnSpan(BtnRushen_Confirm, 2);

			pop_view.Children.Add(rushenGrid);
			absoluteLayout.Children.Add(pop_view, new Rectangle(0.5, 0.5, 0.7, 0.4), AbsoluteLayoutFlags.All);

			//时间选择弹窗
			customView = new StackLayout
			{
				BackgroundColor = Color.White,
				IsVisible = false,
			};

			Grid timeGrid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				VerticalOptions = LayoutOptions.EndAndExpand,
				RowDefinitions = {
					new RowDefinition { Height = 200 },
					new RowDefinition { Height = GridLength.Star },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
				},
			};

			new_timepicker = new CustomTimePicker();
			timeGrid.Children.Add(new_timepicker, 0, 0);
			Grid.SetColumnSpan(new_timepicker, 3);

			Button timeCancel = new Button
			{
				Text = "取消",
				BackgroundColor = Color.Transparent,
				TextColor = Color.FromHex("#23AC38"),
				FontSize = 16,
			};
			timeCancel.Clicked += SlBackground_Tapped;
			timeGrid.Children.Add(timeCancel, 1, 1);

			Button timeConfirm = new Button
			{
				Text = "确定",
				BackgroundColor = Color.Transparent,
				TextColor = Color.FromHex("#23AC38"),
				FontSize = 16,
			};
			timeConfirm.Clicked += ConfirmButton_Clicked;
			timeGrid.Children.Add(timeConfirm, 2, 1);

			customView.Children.Add(timeGrid);
			absoluteLayout.Children.Add(customView, new Rectangle(0.5, 0.5, 0.7, 0.4), AbsoluteLayoutFlags.All);

			//批量描点弹窗
			point_stack = new StackLayout
			{
				IsVisible = false,
			};

			StackLayout pointContent = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
			};

			more_point_listview = new ListView
			{
				Margin = new Thickness(0, 10, 0, 0),
				RowHeight = 60,
				IsVisible = true,
				BackgroundColor = Color.White,
				SelectionMode = ListViewSelectionMode.None,
			};
			pointContent.Children.Add(more_point_listview);

			stack_btn = new StackLayout
			{
				Margin = new Thickness(5, 0, 5, 0),
				IsVisible = false,
			};

			Grid btnGrid = new Grid
			{
				Padding = new Thickness(2),
				RowDefinitions = {
					new RowDefinition { Height = 40 },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
				},
			};

			Entry_Confirm = new Button
			{
				WidthRequest = 80,
				Text = "确定",
				BackgroundColor = Color.FromHex("#3897F0"),
				TextColor = Color.White,
			};
			Entry_Confirm.Clicked += Entry_Confirm_Clicked;
			btnGrid.Children.Add(Entry_Confirm, 0, 0);

			Entry_Cancel = new Button
			{
				WidthRequest = 80,
				Margin = new Thickness(10, 0, 0, 0),
				Text = "取消",
				BackgroundColor = Color.FromHex("#3897F0"),
				TextColor = Color.White,
			};
			Entry_Cancel.Clicked += Entry_Cancel_Clicked;
			btnGrid.Children.Add(Entry_Cancel, 1, 0);

			stack_btn.Children.Add(btnGrid);
			pointContent.Children.Add(stack_btn);
			point_stack.Children.Add(pointContent);
			absoluteLayout.Children.Add(point_stack, new Rectangle(0.5, 0.5, 0.7, 0.4), AbsoluteLayoutFlags.All);

			//批量时长输入弹窗
			inputStack = new Grid
			{
				RowSpacing = 5,
				IsVisible = false,
				ColumnSpacing = 0,
				Padding = new Thickness(20, 10, 20, 0),
				RowDefinitions = {
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Star },
					new RowDefinition { Height = GridLength.Star },
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
				},
			};

			Label inputTitle = new Label
			{
				Text = "请输入时长",
				WidthRequest = 80,
				FontSize = 15,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			inputStack.Children.Add(inputTitle, 0, 0);
			Grid.SetColumnSpan(inputTitle, 2);

			inputStack.Children.Add(new Label
			{
				Text = "时长(分钟)",
				WidthRequest = 80,
				FontSize = 14,
				TextColor = Color.Black,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Start,
			}, 0, 1);

			entry_timelen = new Entry
			{
				Placeholder = "正整数",
				PlaceholderColor = Color.LightGray,
				Text = "",
				FontSize = 14,
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex("#23AC38"),
				VerticalTextAlignment = TextAlignment.Center,
			};
			inputStack.Children.Add(entry_timelen, 1, 1);

			StackLayout dividerStack = new StackLayout
			{
				Padding = new Thickness(0, 0, 0, 8),
			};
			dividerStack.Children.Add(new StackLayout
			{
				HeightRequest = 1,
				BackgroundColor = Color.FromHex("#EAEBEB"),
				VerticalOptions = LayoutOptions.EndAndExpand,
			});
			inputStack.Children.Add(dividerStack, 0, 2);
			Grid.SetColumnSpan(dividerStack, 2);

			Button moreConfirm = new Button
			{
				Text = "确定",
				TextColor = Color.FromHex("#23AC38"),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				FontSize = 14,
			};
			moreConfirm.Clicked += MoreConfirmButton_Clicked;
			inputStack.Children.Add(moreConfirm, 1, 3);

			Button moreCancel = new Button
			{
				Text = "取消",
				TextColor = Color.FromHex("#23AC38"),
				FontAttributes = FontAttributes.Bold,
				BackgroundColor = Color.Transparent,
				FontSize = 14,
			};
			moreCancel.Clicked += SlBackground_Tapped;
			inputStack.Children.Add(moreCancel, 0, 3);

			absoluteLayout.Children.Add(inputStack, new Rectangle(0.5, 0.5, 0.7, 0.4), AbsoluteLayoutFlags.All);

			Content = absoluteLayout;
		}

		//表头文字
		private Label CreateHeaderLabel(string text)
		{
			return new Label
			{
				Text = text,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray,
				FontSize = 14,
			};
		}

		//添加批量描点
		private void AddPoint_Tapped(object sender, EventArgs e)
		{
			// Clears the previous batch duration so the entry starts empty.
			entry_timelen.Text = "";
			customView.TranslationY = -10;

			// Opens the time picker and batch-point overlays together and keeps the white backing
			// box hidden.
			customView.IsVisible = true;
			point_stack.IsVisible = true;
			groupView.IsVisible = false;

		}

		//批量描点确认
		private void Entry_Confirm_Clicked(object sender, EventArgs e)
		{
			//批量控制点数据对象设置
			for (int i = task.startValue; i <= task.endValue; i++)
			{
				// The loop is inclusive: startValue 0 and endValue 100 add 101 rows, "0" to "100",
				// each with the entry text as typed. Confirming again appends another full set; if
				// startValue exceeds endValue, nothing is added.
				points.Add(
				   new TaskPointListModel
				   {
					   point = i + "",
					   time = entry_timelen.Text,
				   }

				   );

			}

			bgStack.IsVisible = false;

		}
		//批量描点取消
		private void Entry_Cancel_Clicked(object sender, EventArgs e)
		{
			bgStack.IsVisible = false;

		}

		void rushen_time_Focused(object sender, FocusEventArgs e)
		{
			// Both popup entries send focus here, and the platform's IKeyBoardService hides the
			// soft keyboard.
			DependencyService.Get<IKeyBoardService>().HideKeyboard();
		}
    }
}
