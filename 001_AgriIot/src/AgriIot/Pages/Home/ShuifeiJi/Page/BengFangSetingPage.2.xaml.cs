/*
 * Builds the pump settings page entirely in code and loads the current SCADA and PUM point list
 * each time the page appears. Selecting a row pre-fills an entry overlay, and the confirm button
 * sends an analog or digital update through PageDataHelper and then reloads the list. The handlers
 * share the FType, ID, ParaType, IsIo and DigtalIoValue properties. The overlay is made of
 * bgStack, groupView and pop_view, which are always shown or hidden together.
 */
using AgriIot.Common;
using AgriIot.CustomControls;
using AgriIot.Views;
using Plugin.Segmented.Enum;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangSetingPage : ContentPage
    {
        #region 字段

        /// <summary>
        /// Holds the last successful result of GetDate; its Points collection is the list's
        /// ItemsSource.
        /// </summary>
        Model.PumSetting Model;

        StackLayout staParameter;
        ActivityIndicator indicator;
        ListView lvwPoints;
        StackLayout bgStack;
        BoxView groupView;
        StackLayout pop_view;
        CustomEntry Entry_Number;
        Button Entry_Confirm;
        Button Entry_Cancel;
        #endregion

        #region 构造函数

        public BengFangSetingPage()
        {
            InitializeComponent();
        }

        #endregion

        #region 布局

        /// <summary>
        /// Stands in for the XAML loader, so the constructor gets the whole visual tree from here.
        /// In the AbsoluteLayout, later children draw on top. bgStack dims the full page, and
        /// groupView and pop_view share a box 80% wide and 30% high, centred horizontally at 30% of
        /// the free vertical space.
        /// </summary>
        private void InitializeComponent()
        {
            // 资源
            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0, 0, 0, 0) });

            var digitalReadTemplate = new DataTemplate(LoadDigitalReadTemplate);
            var digtalWriteTemplate = new DataTemplate(LoadDigitalWriteTemplate);
            var analogReadTemplate = new DataTemplate(LoadAnalogReadTemplate);
            var analogWriteTemplate = new DataTemplate(LoadAnalogWriteTemplate);
            var grayImgTemplate = new DataTemplate(LoadGrayImgTemplate);
            var greenImgTemplate = new DataTemplate(LoadGreenImgTemplate);
            var noStoreTemplate = new DataTemplate(LoadNoStoreTemplate);

            var bfDataTemplateSelector = new BengFangDataTemplateSelector
            {
                DigitalReadTemplate = digitalReadTemplate,
                DigitalWriteTemplate = digtalWriteTemplate,
                AnalogReadTemplate = analogReadTemplate,
                AnalogWriteTemplate = analogWriteTemplate,
                GrayImgTemplate = grayImgTemplate,
                GreenImgTemplate = greenImgTemplate,
                NoStoreTemplate = noStoreTemplate
            };

            var resources = new ResourceDictionary();
            resources.Add(labelStyle);
            resources.Add(imageStyle);
            resources.Add("digitalReadTemplate", digitalReadTemplate);
            resources.Add("digtalWriteTemplate", digtalWriteTemplate);
            resources.Add("analogReadTemplate", analogReadTemplate);
            resources.Add("analogWriteTemplate", analogWriteTemplate);
            resources.Add("grayImgTemplate", grayImgTemplate);
            resources.Add("greenImgTemplate", greenImgTemplate);
            resources.Add("noStoreTemplate", noStoreTemplate);
            resources.Add("bfDataTemplateSelector", bfDataTemplateSelector);
            this.Resources = resources;

            // 标题栏
            var titleGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backStack = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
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

            var titleLabel = new Label
            {
                Text = "泵房设置",
                TextColor = Color.White,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleGrid.Children.Add(titleLabel, 1, 0);

            var moreStack = new StackLayout();
            var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreStack.GestureRecognizers.Add(moreTap);
            moreStack.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.8,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(moreStack, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // 列表
            indicator = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.FromHex("#23AC38"),
                BackgroundColor = new OnPlatform<Color> { iOS = Color.White, Android = new Color(0, 0, 0, 0) }
            };

            lvwPoints = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = bfDataTemplateSelector,
                RowHeight = Device.RuntimePlatform == Device.iOS ? 56 : 48,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwPoints.ItemSelected += LvwPoints_ItemSelected;

            staParameter = new StackLayout { BackgroundColor = Color.White };
            staParameter.Children.Add(indicator);
            staParameter.Children.Add(lvwPoints);

            var mainStack = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
            mainStack.Children.Add(staParameter);

            // 弹出输入框
            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#AA000000")
            };
            var bgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            bgTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(bgTap);

            groupView = new BoxView
            {
                IsVisible = false,
                CornerRadius = 10
            };

            pop_view = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };

            var popGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popGrid.RowDefinitions.Add(new RowDefinition { Height = 48 });

            var entryTitle = new Label
            {
                Margin = new Thickness(0, 0, 0, 8),
                Text = "请输入数据",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Start
            };
            popGrid.Children.Add(entryTitle, 0, 0);

            Entry_Number = new CustomEntry
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromHex("#BABABA"),
                FontSize = 16
            };
            popGrid.Children.Add(Entry_Number, 0, 1);

            var buttonStack = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Confirm);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Cancel);

            popGrid.Children.Add(buttonStack, 0, 2);
            pop_view.Children.Add(popGrid);

            var absoluteLayout = new AbsoluteLayout();
            absoluteLayout.Children.Add(mainStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(bgStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(groupView, new Rectangle(0.5, 0.3, 0.8, 0.3), AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(pop_view, new Rectangle(0.5, 0.3, 0.8, 0.3), AbsoluteLayoutFlags.All);

            this.Content = absoluteLayout;
        }

        #endregion

        #region 方法

        /// <summary>
        /// 获取数据
        /// </summary>
        private async void GetDate()
        {
            // On failure the alert is shown and the earlier Model and list stay in place; the
            // indicator is stopped in both cases.
            this.indicator.IsRunning = true;
            var result = await StationHelper.GetPumSetting(DataHelper.SCADA_ID, DataHelper.PUM_ID);
            if (result.IsSuccess && result.Date != null)
            {
                Model = result.Date;
                lvwPoints.ItemsSource = Model.Points;
            }
            else
            {
                await DisplayAlert("提示", result.Message, "确定");
            }
            this.indicator.IsRunning = false;
        }

        #endregion

        #region 属性
        
        /// <summary>
        /// 点表类型
        /// 模拟量【0】、数字量【1】
        /// </summary>
        private int FType { get; set; }

        /// <summary>
        /// point 对应的ID
        /// </summary>
        private int ID { get; set; }

        /// <summary>
        /// 说明
        /// 数字量：读【7】、写【21】
        /// 模拟量：常量模拟量【32】、实测模拟量【33】、作物类型【34】
        /// </summary>
        private string ParaType { get; set; }

        /// <summary>
        /// 是否是仪器io，（true：仪器io/false：业务io）
        /// </summary>
        private bool IsIo { get; set; }

        /// <summary>
        /// 模拟量的输入值
        /// </summary>
        private string AnalogIoValue
        { 
            // Has no storage of its own: it reads and writes the entry's Text, so a value assigned
            // here appears in the overlay.
            get => this.Entry_Number.Text;
            set => this.Entry_Number.Text = value;
        }

        /// <summary>
        /// 数字量的输入值
        /// </summary>
        private bool DigtalIoValue { get; set; }
        #endregion

        #region 窗体事件

        /// <summary>
        /// Page绑定值改变
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only size changes recompute the row height, which replaces the fixed per-platform
            // height set when the list was built.
            if (propertyName == "Width" || propertyName == "Height")
            {
                // Portrait scales by width over 480; landscape scales by (height + 10) over 264.
                // For example, 360x640 gives 0.75, so rows are 36. 800x400 gives 410/264 ≈ 1.55,
                // which is capped to 1.2, giving 57.6 and then 57 after truncation.
                double scale = this.Width < this.Height ? this.Width / (10 * 48.0) : (this.Height + 10) / (5.5 * 48.0);
                if (scale > 1.2)
                    scale = 1.2;
                lvwPoints.RowHeight = (int)(scale * 48);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.Title = "固定点表";

            // Reloads on every appearance, including when returning to this page from another one.
            GetDate();
        }

        protected async override void OnDisappearing()
        {
            // When BarManage.IsHideMenu reports true for this page, the page pops itself before
            // base handling runs.
            var ishm = BarManage.IsHideMenu(this);
            if (ishm)
                await Navigation.PopAsync();

            base.OnDisappearing();
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Anything that is not an MCGZDPoint, including a null selection after it is cleared,
            // is ignored.
            var selMode = e.SelectedItem as Model.MCGZDPoint;
            if (selMode == null)
                return;
            if (selMode.FType == 0)
            {
                AnalogIoValue = selMode.Value;
            }
            else if (selMode.FType == 1 && selMode.ParaType == "2")
            {
                // Only the text "1" maps to true; any other value maps to false.
                DigtalIoValue = selMode.Value == "1";
            }
        }

        #endregion

        #region 导航事件

        /// <summary>
        /// 返回点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// 更多点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            BarManage.ShowMenu(this);
        }
        #endregion

        /// <summary>
        /// 输入框确定点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Confirm and Cancel share this handler, and the sender tells them apart.
            if (sender == this.Entry_Confirm)
            {
                if (this.Entry_Number.Text == null || this.Entry_Number.Text == "")
                {
                    DisplayAlert("提示", "请先输入！", "确定");
                }
                else
                {
                    // When neither branch matches, no request is sent and the initial object is
                    // checked as it stands.
                    var result = new CombinationUrlModel();
                    if (FType == 0)
                    {
                        result = await PageDataHelper.UpdateAnalog(DataHelper.SCADA_ID, DataHelper.PUM_ID, ID, this.Entry_Number.Text, IsIo);
                    }
                    else if(FType == 1 && ParaType == "2")
                    {
                        result = await PageDataHelper.UpDateDigital(DataHelper.SCADA_ID, DataHelper.PUM_ID, ID, this.DigtalIoValue, IsIo);
                    }
                    if (result != null)
                    {
                        if (result.IsSuccess)
                        {
                            // On success the overlay is hidden and the list is reloaded so it
                            // shows the written value.
                            this.bgStack.IsVisible = false;
                            this.groupView.IsVisible = false;
                            this.pop_view.IsVisible = false;
                            GetDate();
                        }
                        else
                        {
                            await DisplayAlert("提示", result.Message, "确定");
                        }
                    }
                }
            }
            else
            {
                // Cancel closes the overlay without sending anything.
                this.bgStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.pop_view.IsVisible = false;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the dimmed background dismisses the overlay the same way Cancel does.
            this.bgStack.IsVisible = false;
            this.groupView.IsVisible = false;
            this.pop_view.IsVisible = false;
        }
    }
}
