/*
 * Builds the task-feedback page in code: a custom title bar with a tappable back area, then a
 * scrolling form of task details, four growth measurements, an image strip, a description editor
 * and two submit buttons. Labels and entries bound by property name, such as TaskName or
 * PlantHeight, resolve against the page's BindingContext. Hidden overlay layers sit above the form
 * for a list picker and a date picker. Fields keep the controls that event handlers reach after
 * construction.
 */
using AgriIot.Pages.CustomSelector;
using AgriIot.Pages.Personal;
using AgriIot.Pages.RegionManageConfig;
using AgriIot.Pages.RequestParamsExtensions;
using AgriIot.Pages.Scan;
using AgriIot.Pages.Select;
using AgriIot.Pages.UserManage;
using AgriIot.Utils;
using AgriIot.ViewModels;
using AgriIot.Views;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace AgriIot.Pages.Patrol
{
    public partial class PatrolReturnPage : ContentPage
    {
        private CustomEntry entry_land;
        private CustomEntry entry_status;
        private CustomEntry entry_cycle;
        private StackLayout stack_grows;
        private StackLayout stack_zhugao;
        private Entry entry_zhugao;
        private StackLayout zhugao_bottom_line;
        private StackLayout stack_zhukuan;
        private Entry entry_zhukuan;
        private StackLayout zhukuan_bottom_line;
        private StackLayout stack_yepianshu;
        private Entry entry_yepianshu;
        private StackLayout yepianshu_bottom_line;
        private StackLayout stack_chumiaolv;
        private Entry entry_chumiaolv;
        private CollectionView colle_images;
        private Editor entry_desc;
        /// <summary>
        /// bgStack, groupView and groupStack start hidden. The background spans the whole page, and
        /// the white panel and list share one centred 80% by 70% box.
        /// </summary>
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout groupStack;
        private Label lblParentGroup;
        private ListView lvw_land;
        private StackLayout pop_datepcker;
        private DatePicker datepicker;

        public PatrolReturnPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Children added to rootLayout later draw on top, so this order puts the tap-catching
        /// background over the form, the panel and list over that, and the date popup last. In
        /// infoGrid, the 1-high rows hold separator strips that span both columns between the
        /// 45-high value rows.
        /// </summary>
        private void InitializeComponent()
        {
            Color lineColor = Color.FromHex("#EAEBEB");

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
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

            titleGrid.Children.Add(new Label
            {
                Text = "任务反馈",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout { BackgroundColor = Color.FromHex("#F2FFF3") };

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var scrollView = new ScrollView();
            var contentStack = new StackLayout { Spacing = 0 };

            var infoGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 5, 10, 0)
            };
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var taskNameLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            taskNameLabel.SetBinding(Label.TextProperty, "TaskName");
            infoGrid.Children.Add(taskNameLabel, 0, 2, 0, 1);

            infoGrid.Children.Add(CreateCaption("任务地块："), 0, 1);

            entry_land = new CustomEntry
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entry_land.Focused += LandView_Focused;
            infoGrid.Children.Add(entry_land, 1, 1);

            infoGrid.Children.Add(new StackLayout { BackgroundColor = lineColor }, 0, 2, 2, 3);

            infoGrid.Children.Add(CreateCaption("上传人："), 0, 3);

            var userLabel = new Label
            {
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            userLabel.SetBinding(Label.TextProperty, "User");
            infoGrid.Children.Add(userLabel, 1, 3);

            infoGrid.Children.Add(new StackLayout { BackgroundColor = lineColor }, 0, 2, 4, 5);

            infoGrid.Children.Add(CreateCaption("预计结束时间："), 0, 5);

            var endTimeLabel = new Label
            {
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            endTimeLabel.SetBinding(Label.TextProperty, "EndTime");
            infoGrid.Children.Add(endTimeLabel, 1, 5);

            infoGrid.Children.Add(new StackLayout { BackgroundColor = lineColor }, 0, 2, 6, 7);

            infoGrid.Children.Add(CreateCaption("反馈状态："), 0, 7);

            entry_status = new CustomEntry
            {
                Text = "",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entry_status.Focused += ReturnStatus_Focused;
            infoGrid.Children.Add(entry_status, 1, 7);

            infoGrid.Children.Add(new StackLayout { BackgroundColor = lineColor }, 0, 2, 8, 9);

            infoGrid.Children.Add(CreateCaption("当前周期："), 0, 9);

            entry_cycle = new CustomEntry
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entry_cycle.SetBinding(Entry.TextProperty, "GrowName");
            entry_cycle.Focused += CycleView_Focused;
            infoGrid.Children.Add(entry_cycle, 1, 9);

            contentStack.Children.Add(infoGrid);
            contentStack.Children.Add(CreateLine(lineColor));

            stack_grows = new StackLayout { Spacing = 0 };

            stack_zhugao = CreateValueRow();
            stack_zhugao.Children.Add(CreateCaption("株高(cm)："));
            entry_zhugao = CreateValueEntry("PlantHeight");
            stack_zhugao.Children.Add(entry_zhugao);
            stack_grows.Children.Add(stack_zhugao);

            zhugao_bottom_line = CreateLine(lineColor);
            stack_grows.Children.Add(zhugao_bottom_line);

            stack_zhukuan = CreateValueRow();
            stack_zhukuan.Children.Add(CreateCaption("胸径(cm)："));
            entry_zhukuan = CreateValueEntry("PlantWidth");
            stack_zhukuan.Children.Add(entry_zhukuan);
            stack_grows.Children.Add(stack_zhukuan);

            zhukuan_bottom_line = CreateLine(lineColor);
            stack_grows.Children.Add(zhukuan_bottom_line);

            stack_yepianshu = CreateValueRow();
            stack_yepianshu.Children.Add(CreateCaption("叶片数："));
            entry_yepianshu = CreateValueEntry("LeafNum");
            stack_yepianshu.Children.Add(entry_yepianshu);
            stack_grows.Children.Add(stack_yepianshu);

            yepianshu_bottom_line = CreateLine(lineColor);
            stack_grows.Children.Add(yepianshu_bottom_line);

            stack_chumiaolv = CreateValueRow();
            stack_chumiaolv.Children.Add(CreateCaption("出苗率(%)："));
            entry_chumiaolv = CreateValueEntry("EmeRate");
            stack_chumiaolv.Children.Add(entry_chumiaolv);
            stack_grows.Children.Add(stack_chumiaolv);

            contentStack.Children.Add(stack_grows);
            contentStack.Children.Add(CreateLine(lineColor));

            var mediaGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 0)
            };
            mediaGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            mediaGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            mediaGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            mediaGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mediaGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });

            mediaGrid.Children.Add(new Label
            {
                TextColor = Color.Gray,
                Text = "上传图片：",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 0, 0);

            var imagesStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            var addImage = new Image
            {
                Source = "image_add.png",
                Scale = 0.7,
                BackgroundColor = lineColor
            };
            var addImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addImageTap.Tapped += ImageRecognizer_Tapped;
            addImage.GestureRecognizers.Add(addImageTap);
            imagesStack.Children.Add(addImage);

            colle_images = new CollectionView
            {
                HeightRequest = 65,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single
            };
            colle_images.SelectionChanged += Colle_images_SelectionChanged;
            imagesStack.Children.Add(colle_images);
            mediaGrid.Children.Add(imagesStack, 0, 1);

            mediaGrid.Children.Add(new Label
            {
                TextColor = Color.Gray,
                Text = "反馈描述：",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 0, 2);

            entry_desc = new Editor
            {
                Text = "",
                FontSize = 14,
                TextColor = Color.Black
            };
            mediaGrid.Children.Add(entry_desc, 0, 3);

            contentStack.Children.Add(mediaGrid);

            var buttonStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 10, 0, 20)
            };
            var confirmButton = new Button
            {
                Text = "提交信息",
                BackgroundColor = Color.Green,
                TextColor = Color.White
            };
            confirmButton.Clicked += Confirm_Clicked;
            buttonStack.Children.Add(confirmButton);
            var finishButton = new Button
            {
                Text = "提交并完成任务",
                BackgroundColor = Color.Blue,
                TextColor = Color.White
            };
            finishButton.Clicked += Finish_Clicked;
            buttonStack.Children.Add(finishButton);
            contentStack.Children.Add(buttonStack);

            scrollView.Content = contentStack;
            mainStack.Children.Add(scrollView);
            rootLayout.Children.Add(mainStack);

            bgStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            groupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);

            var groupHeader = new Grid { Padding = new Thickness(4) };
            groupHeader.RowDefinitions.Add(new RowDefinition { Height = 32 });
            groupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            groupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });

            lblParentGroup = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            groupHeader.Children.Add(lblParentGroup, 1, 0);
            groupStack.Children.Add(groupHeader);

            groupStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = lineColor
            });

            lvw_land = new ListView
            {
                IsVisible = true,
                RowHeight = 50
            };
            lvw_land.ItemSelected += lvw_land_ItemSelected;
            groupStack.Children.Add(lvw_land);
            rootLayout.Children.Add(groupStack);

            pop_datepcker = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(pop_datepcker, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(pop_datepcker, AbsoluteLayoutFlags.All);

            var dateGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            dateGrid.RowDefinitions.Add(new RowDefinition { Height = 48 });

            datepicker = new DatePicker
            {
                FontSize = 15,
                BackgroundColor = Color.Red
            };
            dateGrid.Children.Add(datepicker, 0, 0);
            pop_datepcker.Children.Add(dateGrid);
            rootLayout.Children.Add(pop_datepcker);

            Content = rootLayout;
        }

        private static Label CreateCaption(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.Gray,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
        }

        /// <summary>
        /// Indented only on the left, so separators line up with the captions and run to the right
        /// edge.
        /// </summary>
        private static StackLayout CreateLine(Color color)
        {
            return new StackLayout
            {
                BackgroundColor = color,
                HeightRequest = 1,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }

        private static StackLayout CreateValueRow()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0),
                HeightRequest = 50,
                Spacing = 0
            };
        }

        /// <summary>
        /// The fixed 200 width and EndAndExpand push the value to the row's right end, opposite its
        /// caption.
        /// </summary>
        private static Entry CreateValueEntry(string bindingPath)
        {
            var entry = new Entry
            {
                TextColor = Color.Black,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Entry.Text binds two-way by default, so typed values flow back to the bound
            // property.
            entry.SetBinding(Entry.TextProperty, bindingPath);
            return entry;
        }
    }
}
