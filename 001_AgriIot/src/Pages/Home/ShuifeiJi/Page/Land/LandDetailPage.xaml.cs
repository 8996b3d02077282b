/*
 * Builds a screen for editing one land plot, entirely in code: a title bar with back and save, six
 * text fields bound by property path, a list of measuring points bound to "Points", a delete
 * action, and overlay panels for picking a status or editing a point. Save checks the fields and
 * hands off to Init, which writes them to a new Land that keeps the current plot's id. The
 * overlays are opened and closed by switching IsVisible, and the confirm handler decides what to
 * save from which panel is showing.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using AgriIot.Model;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDetailPage : ContentPage
    {
        /// <summary>
        /// These are filled in by InitializeComponent, and the event handlers read them, so it must
        /// run before any handler fires.
        /// </summary>
        private Entry entry_name;
        private Entry entry_crop;
        private Entry entry_type;
        private Entry entry_area;
        private Entry entry_dowmdamp;
        private Entry entry_updamp;
        private ListView lvwPoint;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout conditionStack;
        private ListView condition_listview;
        private StackLayout point_stack;
        private ListView more_point_listview;
        private StackLayout stack_btn;
        private Button Entry_Confirm;
        private Button Entry_Cancel;

        /// <summary>
        /// While true, confirm skips saving the selected variable.
        /// </summary>
        bool isDel = false;
        public LandDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// detailGrid has ten rows that alternate a star row and a 1-unit divider row, so field k
        /// sits in row 2k with its line in row 2k+1 (area is k=3, so it is in row 6 with its line
        /// in row 7). The rootLayout children are added in drawing order, so each one covers those
        /// before it: the full-size form, the dim backdrop, the 80%×70% card, and then the two
        /// 70%×70% panels, all centred.
        /// </summary>
        private void InitializeComponent()
        {
            Color lineColor = Color.FromRgb(234, 235, 235);
            Color buttonColor = Color.FromRgb(56, 151, 240);

            Grid titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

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
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack, 0, 0);

            titleGrid.Children.Add(new Label
            {
                Text = "地块详情",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            Button btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromRgb(35, 172, 56),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Click;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            StackLayout mainStack = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.FromRgb(237, 237, 237)
            };

            Grid detailGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 260,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (int row = 0; row < 5; row++)
            {
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            }
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Label CreateFieldLabel(string text)
            {
                return new Label
                {
                    Text = text,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
            }

            Entry CreateFieldEntry(string path)
            {
                Entry entry = new Entry
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                entry.SetBinding(Entry.TextProperty, path);
                return entry;
            }

            void AddLine(int row)
            {
                detailGrid.Children.Add(new StackLayout { BackgroundColor = lineColor }, 0, 2, row, row + 1);
            }

            entry_name = CreateFieldEntry("Name");
            detailGrid.Children.Add(CreateFieldLabel("地块名称"), 0, 0);
            detailGrid.Children.Add(entry_name, 1, 0);
            AddLine(1);

            entry_crop = CreateFieldEntry("Crop");
            detailGrid.Children.Add(CreateFieldLabel("种植作物"), 0, 2);
            detailGrid.Children.Add(entry_crop, 1, 2);
            AddLine(3);

            entry_type = CreateFieldEntry("SoilType");
            detailGrid.Children.Add(CreateFieldLabel("土壤类型"), 0, 4);
            detailGrid.Children.Add(entry_type, 1, 4);
            AddLine(5);

            entry_area = CreateFieldEntry("Area");
            detailGrid.Children.Add(CreateFieldLabel("面积(亩)"), 0, 6);
            detailGrid.Children.Add(entry_area, 1, 6);
            AddLine(7);

            Grid humiGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            humiGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            humiGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            humiGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            humiGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            entry_dowmdamp = CreateFieldEntry("LowHumi");
            entry_dowmdamp.WidthRequest = 50;
            entry_updamp = CreateFieldEntry("HighHumi");
            humiGrid.Children.Add(CreateFieldLabel("凋萎系数(%)"), 0, 0);
            humiGrid.Children.Add(entry_dowmdamp, 1, 0);
            humiGrid.Children.Add(CreateFieldLabel("田间持水量(%)"), 2, 0);
            humiGrid.Children.Add(entry_updamp, 3, 0);
            detailGrid.Children.Add(humiGrid, 0, 2, 8, 9);
            AddLine(9);

            mainStack.Children.Add(detailGrid);

            Grid pointHeadGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                BackgroundColor = Color.White
            };
            pointHeadGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointHeadGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointHeadGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeadGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeadGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

            pointHeadGrid.Children.Add(new Label
            {
                Text = "测点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);

            ImageButton btnAddPoint = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "add_green.png",
                Scale = (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS) ? 0.9 : 1,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            btnAddPoint.Clicked += AddPoint_Click;
            pointHeadGrid.Children.Add(btnAddPoint, 2, 0);

            pointHeadGrid.Children.Add(new Label
            {
                Text = "设备",
                VerticalOptions = LayoutOptions.Center
            }, 0, 1);
            pointHeadGrid.Children.Add(new Label
            {
                Text = "控制点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointHeadGrid.Children.Add(new Label
            {
                Text = "操作",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            mainStack.Children.Add(pointHeadGrid);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            });

            lvwPoint = new ListView
            {
                RowHeight = 60,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150,
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(new PointItemTemplate { root = this }.LoadDataTemplate)
            };
            lvwPoint.SetBinding(ListView.ItemsSourceProperty, "Points");
            mainStack.Children.Add(lvwPoint);

            StackLayout deleteStack = new StackLayout
            {
                HeightRequest = 50,
                Margin = new Thickness(0, 5, 0, 0),
                BackgroundColor = Color.White
            };
            Label lblDelete = new Label
            {
                Text = "删除地块",
                FontSize = 15,
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            TapGestureRecognizer deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += Delete_Land_Tapped;
            lblDelete.GestureRecognizers.Add(deleteTap);
            deleteStack.Children.Add(lblDelete);
            mainStack.Children.Add(deleteStack);

            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromRgba(0, 0, 0, 170)
            };
            TapGestureRecognizer backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);

            groupView = new BoxView
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(10)
            };

            conditionStack = new StackLayout { IsVisible = false };
            StackLayout conditionContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            StackLayout conditionHead = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            Grid conditionHeadGrid = new Grid { Padding = new Thickness(4) };
            conditionHeadGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
            conditionHeadGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            conditionHeadGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            conditionHeadGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            conditionHeadGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择状态",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            conditionHead.Children.Add(conditionHeadGrid);
            conditionHead.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = lineColor
            });
            conditionContent.Children.Add(conditionHead);

            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(new ConditionItemTemplate { root = this }.LoadDataTemplate)
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            conditionContent.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionContent);

            point_stack = new StackLayout { IsVisible = false };
            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(new MorePointItemTemplate { root = this }.LoadDataTemplate)
            };
            point_stack.Children.Add(more_point_listview);

            stack_btn = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                IsVisible = false
            };
            Grid buttonGrid = new Grid { Padding = new Thickness(2) };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = buttonColor,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            buttonGrid.Children.Add(Entry_Confirm, 0, 0);
            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = buttonColor,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            buttonGrid.Children.Add(Entry_Cancel, 1, 0);
            stack_btn.Children.Add(buttonGrid);
            point_stack.Children.Add(stack_btn);

            AbsoluteLayout rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(mainStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(bgStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.7), AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(point_stack, new Rectangle(0.5, 0.5, 0.7, 0.7), AbsoluteLayoutFlags.All);
            Content = rootLayout;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The pop is not awaited.
            Navigation.PopAsync();
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // The checks run in a fixed order and the first empty or null field shows its toast
            // and stops. Text of only spaces passes, and area and humidity are not checked as
            // numbers.
            if (entry_name.Text == ""|| entry_name.Text==null)
            {
                DependencyService.Get<IToast>().ShowMsg("请输入地块名称");
                return;
            }
            if (entry_crop.Text == "" || entry_crop.Text == null)
            {
                DependencyService.Get<IToast>().ShowMsg("请输入种植作物");
                return;
            }
            if (entry_type.Text == "" || entry_type.Text == null)
            {
                DependencyService.Get<IToast>().ShowMsg("请输入土壤类型");
                return;
            }
            if (entry_area.Text == "" || entry_area.Text == null)
            {
                DependencyService.Get<IToast>().ShowMsg("请输入面积");
                return;
            }
            if (entry_dowmdamp.Text == "" || entry_dowmdamp.Text == null)
            {
                DependencyService.Get<IToast>().ShowMsg("请输入凋萎系数");
                return;
            }
            if (entry_updamp.Text == "" || entry_updamp.Text == null)
            {
                DependencyService.Get<IToast>().ShowMsg("请输入田间持水量");
                return;
            }
            // Init is async void and is not awaited, so this handler returns before the save
            // finishes.
            Init();
        }
        private async void Init()
        {
            AgriIot.Model.Land land = new AgriIot.Model.Land();
            // The id comes from Global.pLand, so the save targets the plot that is already open.
            land.LandId = Global.pLand.LandId;
            land.Name = entry_name.Text;
            land.Crop = entry_crop.Text;
            land.SoilType = entry_type.Text;
            land.Area = entry_area.Text;
            land.LowHumi = entry_dowmdamp.Text;
            land.HighHumi = entry_updamp.Text;
            if (await LandApi.Save(land))
            {
                // The global is replaced only after a successful save. If the save fails, the page
                // stays open with no message.
                Global.pLand = land;
                await Navigation.PopAsync();
            }
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // The card and backdrop close before saving, even if the save then fails.
            groupView.IsVisible = false;
            slBackground.IsVisible = false;
            if (point_stack.IsVisible == true)
            {
                // When the point editor is showing, the current point is saved. The view refreshes
                // and the editor closes only on success.
                if (PointApi.Save(Global.pPoint))
                {
                    bindView();
                    point_stack.IsVisible = false;
                }
            }
            else if(isDel==false)
            {
                // Convert throws on text that is not a number, and First throws if no variable has
                // this ID.
                int ID = Convert.ToInt32(_id.Text);
                Variable variable = Global.pPoint.Variables.Where(temp => temp.ID == ID).First();
                if (VariableApi.Save(variable))
                {
                    CropApi.BalanceValue(variable);
                    bindView();
                }
            }
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            groupView.IsVisible = false;
            point_stack.IsVisible = false;
            slBackground.IsVisible = false;
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // This reacts only while the status picker is open. It stores the chosen ID for
            // confirm to use later.
            if (conditionStack.IsVisible == true)
            {
                entry_state.Text = (e.SelectedItem as Variable).Value;
                _id.Text = (e.SelectedItem as Variable).ID.ToString();
                conditionStack.IsVisible = false;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // The card and the point editor stay as they are here.
            slBackground.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            // The point fields are reset before the editor is shown, with the status picker
            // closed.
            Point_ID = -1;
            point_state.Text = "";
            point_shebei.Text = "";
            point_num.Text = "";
            slBackground.IsVisible = true;
            groupView.IsVisible = true;
            point_stack.IsVisible = true;
            conditionStack.IsVisible = false;
        }

        private async void Delete_Land_Tapped(object sender, EventArgs e)
        {
            if (await DisplayAlert("提示", "确定删除地块吗？", "确定", "取消") == true)
            {
                // If the delete returns false, nothing is shown and the page stays open.
                if(LandApi.Delete(Global.pLand.LandId)==true)
                {
                    DependencyService.Get<IToast>().ShowMsg("删除成功");
                    Navigation.PopAsync();
                }
            }
        }
    }
}
