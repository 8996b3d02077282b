/*
 * Builds the form page in code, plus hidden popups listing devices, points and conditions.
 */
using System;
using System.Linq;
using AgriIot.Views;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        /// <summary>
        /// Save starts disabled; the dimmed backdrop and all popups start hidden.
        /// </summary>
        private void InitializeComponent()
        {
            var lineColor = Color.FromHex("#EAEBEB");
            var green = Color.FromHex("#32AC38");
            var blue = Color.FromHex("#3897F0");
            double checkScale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.2 : 1;

            StackLayout Separator() => new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            };

            StackLayout AlarmOption(CheckBox check, string text)
            {
                var option = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Padding = new Thickness(0, 0, 10, 0)
                };
                check.CheckedChanged += CheckAlm_CheckedChanged;
                check.Scale = checkScale;
                check.Color = green;
                option.Children.Add(check);
                option.Children.Add(new Label
                {
                    Text = text,
                    FontSize = 14,
                    TextColor = green,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });
                return option;
            }

            StackLayout PopupHeader(string text)
            {
                var header = new StackLayout
                {
                    HeightRequest = 40,
                    Margin = new Thickness(5, 5, 5, 0)
                };
                var headerGrid = new Grid { Padding = new Thickness(4) };
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                headerGrid.Children.Add(new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Text = text,
                    HeightRequest = 30,
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }, 1, 0);
                header.Children.Add(headerGrid);
                header.Children.Add(new StackLayout
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HeightRequest = 1,
                    BackgroundColor = lineColor
                });
                return header;
            }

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
                Text = "添加联动控制",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = green,
                BackgroundColor = Color.White,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout();

            var formScroll = new ScrollView { BackgroundColor = lineColor };
            var formStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(formStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(formStack, AbsoluteLayoutFlags.All);

            var nameStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            nameStack.Children.Add(new Label
            {
                Text = "名称",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            lbl_entryName = new Entry
            {
                FontSize = 14,
                Placeholder = "输入名称",
                WidthRequest = 230,
                PlaceholderColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            nameStack.Children.Add(lbl_entryName);
            formStack.Children.Add(nameStack);

            formStack.Children.Add(new StackLayout
            {
                HeightRequest = 8,
                Padding = new Thickness(-8, 0, 0, 0),
                BackgroundColor = lineColor
            });

            stack_condition = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
            var conditionTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            conditionTap.Tapped += CondtionTapGestureRecognizer_Tapped;
            stack_condition.GestureRecognizers.Add(conditionTap);
            stack_condition.Children.Add(new Label
            {
                Text = "触发条件",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            });
            lbl_condition = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            stack_condition.Children.Add(lbl_condition);
            formStack.Children.Add(stack_condition);

            formStack.Children.Add(Separator());

            var deviceGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0)
            };
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 230 });
            var deviceLabel = new Label
            {
                Text = "触发设备",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(deviceLabel, 0);
            deviceGrid.Children.Add(deviceLabel);
            device_entry_ld1 = new PlaceholderEntry
            {
                HorizontalTextAlignment = TextAlignment.End,
                Placeholder = "选择设备",
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            device_entry_ld1.Focused += Device_Focused;
            Grid.SetColumn(device_entry_ld1, 1);
            deviceGrid.Children.Add(device_entry_ld1);
            formStack.Children.Add(deviceGrid);

            formStack.Children.Add(Separator());

            var valueGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0)
            };
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            var valueLabel = new Label
            {
                Text = "触发值",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(valueLabel, 0);
            valueGrid.Children.Add(valueLabel);
            entry_a = new CustomEntry
            {
                IsVisible = false,
                Placeholder = "A",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(entry_a, 1);
            valueGrid.Children.Add(entry_a);
            entry_b = new CustomEntry
            {
                IsVisible = false,
                Placeholder = "B",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(entry_b, 2);
            valueGrid.Children.Add(entry_b);
            formStack.Children.Add(valueGrid);

            formStack.Children.Add(Separator());

            var alarmStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            alarmStack.Children.Add(new Label
            {
                Text = "报警方式",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            });
            check_app = new CheckBox { IsChecked = true };
            alarmStack.Children.Add(AlarmOption(check_app, "APP"));
            check_mesg = new CheckBox();
            alarmStack.Children.Add(AlarmOption(check_mesg, "短信"));
            check_email = new CheckBox();
            alarmStack.Children.Add(AlarmOption(check_email, "邮件"));
            formStack.Children.Add(alarmStack);

            formStack.Children.Add(Separator());

            var pointHeader = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0)
            };
            pointHeader.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointHeader.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            pointHeader.Children.Add(new Label
            {
                Text = "联动设备",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);
            var addPointButton = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "add_green.png",
                Scale = 0.9,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            addPointButton.Clicked += AddPoint_Click;
            pointHeader.Children.Add(addPointButton, 2, 0);
            pointHeader.Children.Add(new Label
            {
                Text = "设备",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            }, 0, 1);
            pointHeader.Children.Add(new Label
            {
                Text = "控制点",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointHeader.Children.Add(new Label
            {
                Text = "操作",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            formStack.Children.Add(pointHeader);

            formStack.Children.Add(Separator());

            lvwPoint = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150
            };
            formStack.Children.Add(lvwPoint);

            formScroll.Content = formStack;
            rootLayout.Children.Add(formScroll);
            AbsoluteLayout.SetLayoutBounds(formScroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(formScroll, AbsoluteLayoutFlags.All);

            bgStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#AA000000"),
                IsVisible = false
            };
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 10
            };
            rootLayout.Children.Add(groupView);
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);

            groupStack = new StackLayout { IsVisible = false };
            var devicePanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            devicePanel.Children.Add(PopupHeader("请选择设备"));
            dev_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 60
            };
            dev_listview.ItemSelected += ListView_ItemSelected;
            devicePanel.Children.Add(dev_listview);
            groupStack.Children.Add(devicePanel);
            rootLayout.Children.Add(groupStack);
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);

            pointStack = new StackLayout { IsVisible = false };
            var morePointPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None
            };
            morePointPanel.Children.Add(more_point_listview);
            stack_btn = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                IsVisible = false
            };
            var buttonGrid = new Grid { Padding = new Thickness(2) };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = blue,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            Grid.SetColumn(Entry_Confirm, 0);
            buttonGrid.Children.Add(Entry_Confirm);
            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = blue,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            Grid.SetColumn(Entry_Cancel, 1);
            buttonGrid.Children.Add(Entry_Cancel);
            stack_btn.Children.Add(buttonGrid);
            morePointPanel.Children.Add(stack_btn);
            pointStack.Children.Add(morePointPanel);
            rootLayout.Children.Add(pointStack);
            AbsoluteLayout.SetLayoutBounds(pointStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(pointStack, AbsoluteLayoutFlags.All);

            conditionStack = new StackLayout { IsVisible = false };
            var conditionPanel = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            conditionPanel.Children.Add(PopupHeader("请选择条件"));
            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            conditionPanel.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionPanel);
            rootLayout.Children.Add(conditionStack);
            AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);

            var pointLoader = new en { root = this };
            var pointTemplate = new DataTemplate(pointLoader.LoadDataTemplate);
            pointLoader.parentValues = new object[] { pointTemplate, lvwPoint, formStack, formScroll, rootLayout, this };
            lvwPoint.ItemTemplate = pointTemplate;

            var deviceLoader = new eo { root = this };
            var deviceTemplate = new DataTemplate(deviceLoader.LoadDataTemplate);
            deviceLoader.parentValues = new object[] { deviceTemplate, dev_listview, devicePanel, groupStack, rootLayout, this };
            dev_listview.ItemTemplate = deviceTemplate;

            var morePointLoader = new ep { root = this };
            var morePointTemplate = new DataTemplate(morePointLoader.LoadDataTemplate);
            morePointLoader.parentValues = new object[] { morePointTemplate, more_point_listview, morePointPanel, pointStack, rootLayout, this };
            more_point_listview.ItemTemplate = morePointTemplate;

            var conditionLoader = new eq { root = this };
            var conditionTemplate = new DataTemplate(conditionLoader.LoadDataTemplate);
            conditionLoader.parentValues = new object[] { conditionTemplate, condition_listview, conditionPanel, conditionStack, rootLayout, this };
            condition_listview.ItemTemplate = conditionTemplate;

            Content = rootLayout;
        }
    }
}
