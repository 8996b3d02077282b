/*
 * Builds this page's controls in code and attaches their event handlers.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.Pages.System.Linkage
{
    public partial class OneMoreInfoPage : ContentPage
    {
        /// <summary>
        /// Hidden overlay and pop-up are stacked above the scrolling form.
        /// </summary>
        private void InitializeComponent()
        {
            var lineColor = Color.FromRgb(234, 235, 235);
            var alarmColor = Color.FromRgb(50, 172, 56);
            var buttonColor = Color.FromRgb(56, 151, 240);
            var checkScale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1d;
            var addScale = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 0.9 : 1d;

            StackLayout CreateLine()
            {
                return new StackLayout
                {
                    HeightRequest = 1,
                    BackgroundColor = lineColor,
                    Margin = new Thickness(10, 0, 0, 0)
                };
            }

            StackLayout CreateAlarmOption(CheckBox checkBox, string text)
            {
                var option = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Padding = new Thickness(0, 0, 10, 0)
                };
                Grid.SetRow(option, 0);
                Grid.SetColumn(option, 1);
                option.Children.Add(checkBox);
                option.Children.Add(new Label
                {
                    Text = text,
                    FontSize = 14,
                    TextColor = alarmColor,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                });
                return option;
            }

            // Title bar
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
                Text = "联动控制",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            var saveStack = new StackLayout();
            var saveTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            saveTap.Tapped += btnSave_Clicked;
            saveStack.GestureRecognizers.Add(saveTap);
            saveStack.Children.Add(new Image
            {
                Source = "Renve.png",
                Scale = 0.9,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(saveStack, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Page content
            var rootLayout = new AbsoluteLayout { BackgroundColor = lineColor };

            var scrollView = new ScrollView { BackgroundColor = lineColor };
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            stack_content = new StackLayout
            {
                IsEnabled = true,
                BackgroundColor = Color.White,
                Spacing = 0
            };
            AbsoluteLayout.SetLayoutBounds(stack_content, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(stack_content, AbsoluteLayoutFlags.All);

            // Name
            var nameRow = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            nameRow.Children.Add(new Label
            {
                Text = "名称",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            lbl_entryName = new Label
            {
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            lbl_entryName.SetBinding(Label.TextProperty, "Name");
            nameRow.Children.Add(lbl_entryName);
            stack_content.Children.Add(nameRow);

            stack_content.Children.Add(new StackLayout
            {
                HeightRequest = 8,
                BackgroundColor = lineColor
            });

            // Trigger device
            var deviceGrid = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0)
            };
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            deviceGrid.Children.Add(new Label
            {
                Text = "触发设备",
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            }, 0, 0);
            lbl_deviceName = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            lbl_deviceName.SetBinding(Label.TextProperty, "DeviceName");
            deviceGrid.Children.Add(lbl_deviceName, 1, 0);
            deviceGrid.Children.Add(new Label
            {
                Text = "—",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            }, 2, 0);
            lbl_point = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            lbl_point.SetBinding(Label.TextProperty, "PointName");
            deviceGrid.Children.Add(lbl_point, 3, 0);
            stack_content.Children.Add(deviceGrid);

            stack_content.Children.Add(CreateLine());

            // Trigger condition
            stack_condition = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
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
            stack_content.Children.Add(stack_condition);

            entry_line = CreateLine();
            stack_content.Children.Add(entry_line);

            // Trigger range
            grid_entry = new Grid
            {
                HeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                IsEnabled = true
            };
            grid_entry.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_entry.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            grid_entry.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            grid_entry.Children.Add(new Label
            {
                Text = "触发区间AB",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            }, 0, 0);
            entry_a = new Entry
            {
                IsVisible = false,
                Placeholder = "A",
                ReturnType = ReturnType.Send,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            entry_a.Completed += Entry_Completed;
            grid_entry.Children.Add(entry_a, 1, 0);
            entry_b = new Entry
            {
                IsVisible = false,
                Placeholder = "B",
                ReturnType = ReturnType.Send,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                Keyboard = Keyboard.Numeric,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            entry_b.Completed += Entry_Completed;
            grid_entry.Children.Add(entry_b, 2, 0);
            stack_content.Children.Add(grid_entry);

            stack_content.Children.Add(CreateLine());

            // Alarm channels
            var alarmRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            alarmRow.Children.Add(new Label
            {
                Text = "报警方式",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            });

            check_app = new CheckBox { Scale = checkScale, Color = alarmColor };
            check_app.CheckedChanged += CheckAlm_CheckedChanged;
            alarmRow.Children.Add(CreateAlarmOption(check_app, "APP"));

            check_mesg = new CheckBox { Scale = checkScale, Color = alarmColor };
            check_mesg.CheckedChanged += CheckAlm_CheckedChanged;
            alarmRow.Children.Add(CreateAlarmOption(check_mesg, "短信"));

            check_email = new CheckBox { Scale = checkScale, Color = alarmColor };
            check_email.CheckedChanged += CheckAlm_CheckedChanged;
            alarmRow.Children.Add(CreateAlarmOption(check_email, "邮件"));

            stack_content.Children.Add(alarmRow);

            stack_content.Children.Add(CreateLine());

            // Linked devices
            var linkGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0)
            };
            linkGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            linkGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            linkGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });
            linkGrid.Children.Add(new Label
            {
                Text = "联动设备",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);
            var addButton = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "add_green.png",
                Scale = addScale,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            addButton.Clicked += AddPoint_Click;
            linkGrid.Children.Add(addButton, 2, 0);
            linkGrid.Children.Add(new Label
            {
                Text = "设备",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            }, 0, 1);
            linkGrid.Children.Add(new Label
            {
                Text = "控制点",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            linkGrid.Children.Add(new Label
            {
                Text = "操作",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            stack_content.Children.Add(linkGrid);

            stack_content.Children.Add(CreateLine());

            lvwPoint = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150
            };
            var pointTemplateLoader = new PointTemplateLoader { root = this };
            var pointTemplate = new DataTemplate(pointTemplateLoader.LoadDataTemplate);
            pointTemplateLoader.parentValues = new object[] { pointTemplate, lvwPoint, stack_content, scrollView, rootLayout, this };
            lvwPoint.ItemTemplate = pointTemplate;
            stack_content.Children.Add(lvwPoint);

            scrollView.Content = stack_content;
            rootLayout.Children.Add(scrollView);

            // Pop-up background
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
                CornerRadius = 10
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Device selection pop-up
            groupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);

            lbl_poptitle = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0),
                IsVisible = false
            };
            var popTitleGrid = new Grid { Padding = new Thickness(4) };
            popTitleGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
            popTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            popTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            popTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            popTitleGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "选择设备",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            lbl_poptitle.Children.Add(popTitleGrid);
            lbl_poptitle.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = lineColor
            });
            groupStack.Children.Add(lbl_poptitle);

            more_point_listview = new ListView
            {
                Margin = new Thickness(10, 0),
                IsVisible = false,
                RowHeight = 60,
                SelectionMode = ListViewSelectionMode.None
            };
            var morePointTemplateLoader = new MorePointTemplateLoader { root = this };
            var morePointTemplate = new DataTemplate(morePointTemplateLoader.LoadDataTemplate);
            morePointTemplateLoader.parentValues = new object[] { morePointTemplate, more_point_listview, groupStack, rootLayout, this };
            more_point_listview.ItemTemplate = morePointTemplate;
            groupStack.Children.Add(more_point_listview);

            stack_btn = new StackLayout
            {
                Margin = new Thickness(5, 5, 5, 0),
                IsVisible = false
            };
            var buttonGrid = new Grid { Padding = new Thickness(4) };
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
            groupStack.Children.Add(stack_btn);

            rootLayout.Children.Add(groupStack);

            Content = rootLayout;
        }
    }
}
