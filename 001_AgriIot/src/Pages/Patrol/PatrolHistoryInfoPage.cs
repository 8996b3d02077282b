/*
 * Builds a patrol-history detail page in code, with a title bound to TaskName, a two-column
 * selectable type list, a returns list and a grid of bound task fields; taps and selections go to
 * the page's handler methods.
 */
using AgriIot.Network;
using AgriIot.Serve;
using AgriIot.Tools;

using IOTPlatform.Pages.Patrol;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolHistoryInfoPage : ContentPage, IDataUpdatable
    {
        private Label lbl_title;
        private CollectionView collect_type;
        private ListView lvw_returns;
        private Grid grid_info;
        /// <summary>
        /// Unlike the other info values, this span has no binding and starts empty, so its text
        /// only changes if code assigns it.
        /// </summary>
        private Span lbl_land;

        /// <summary>
        /// Ignores every notification it receives.
        /// </summary>
        public void DataUpdate(Serve.NotficationEnum notfication, List<Serve.NotficationData> notficationDatas)
        {
        }

        /// <summary>
        /// The info grid alternates 50-high field rows with 1-high separators at odd rows 1 to 13;
        /// rows 14 and 15 hold the description caption and its read-only editor.
        /// </summary>
        private void InitializeComponent()
        {
            Span CreateBoundSpan(string path)
            {
                var span = new Span();
                span.SetBinding(Span.TextProperty, path);
                return span;
            }

            Label CreateInfoLabel(int row, int columnSpan, string caption, Span valueSpan)
            {
                var label = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(label, row);
                Grid.SetColumn(label, 0);
                Grid.SetColumnSpan(label, columnSpan);
                var formatted = new FormattedString();
                formatted.Spans.Add(new Span { Text = caption, TextColor = Color.Gray });
                formatted.Spans.Add(valueSpan);
                label.FormattedText = formatted;
                return label;
            }

            StackLayout CreateSeparator(int row)
            {
                var separator = new StackLayout
                {
                    BackgroundColor = Color.FromHex("#EAEBEB"),
                    Margin = new Thickness(10, 0, 0, 0)
                };
                Grid.SetRow(separator, row);
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                return separator;
            }

            // Resources
            var normalTemplate = new DataTemplate(new NormalTemplateLoader { root = this }.LoadDataTemplate);
            var selectTemplate = new DataTemplate(new SelectTemplateLoader { root = this }.LoadDataTemplate);
            var stateTemplateSelector = new PatrolDataTemplateSelector
            {
                NormalTemplate = normalTemplate,
                OnSelectedTemplate = selectTemplate
            };
            var resources = new ResourceDictionary();
            resources.Add("normalTemplate", normalTemplate);
            resources.Add("selectTemplate", selectTemplate);
            resources.Add("stateTemplateSelector", stateTemplateSelector);
            Resources = resources;

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backLayout = new StackLayout();
            Grid.SetRow(backLayout, 0);
            Grid.SetColumn(backLayout, 0);
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backLayout.GestureRecognizers.Add(backTap);
            backLayout.Children.Add(new Image
            {
                Source = "back_white.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backLayout);

            lbl_title = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                StyleId = "lbl_title"
            };
            Grid.SetRow(lbl_title, 0);
            Grid.SetColumn(lbl_title, 1);
            lbl_title.SetBinding(Label.TextProperty, "TaskName");
            titleGrid.Children.Add(lbl_title);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Content
            var absoluteLayout = new AbsoluteLayout();
            var mainLayout = new StackLayout { Spacing = 5 };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            collect_type = new CollectionView
            {
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 45,
                MinimumHeightRequest = 45,
                ItemTemplate = stateTemplateSelector,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 2,
                    VerticalItemSpacing = 10
                },
                StyleId = "collect_type"
            };
            collect_type.SetBinding(ItemsView.ItemsSourceProperty, "ColletionDataList");
            AbsoluteLayout.SetLayoutBounds(collect_type, new Rectangle(0, 0, 1, 45));
            AbsoluteLayout.SetLayoutFlags(collect_type, AbsoluteLayoutFlags.WidthProportional);
            collect_type.SelectionChanged += collect_type_SelectionChanged;
            mainLayout.Children.Add(collect_type);

            lvw_returns = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 130,
                HasUnevenRows = false,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = ListViewSelectionMode.Single,
                ItemTemplate = new DataTemplate(new ReturnTemplateLoader { root = this }.LoadDataTemplate),
                StyleId = "lvw_returns"
            };
            AbsoluteLayout.SetLayoutBounds(lvw_returns, new Rectangle(0, 45, 1, 1));
            AbsoluteLayout.SetLayoutFlags(lvw_returns, AbsoluteLayoutFlags.All);
            lvw_returns.ItemSelected += ListTaskReturn_ItemSelected;
            mainLayout.Children.Add(lvw_returns);

            grid_info = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10),
                StyleId = "grid_info"
            };
            AbsoluteLayout.SetLayoutBounds(grid_info, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(grid_info, AbsoluteLayoutFlags.All);
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 1 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_info.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid_info.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            grid_info.Children.Add(CreateInfoLabel(0, 2, "任务下发：", CreateBoundSpan("User")));
            grid_info.Children.Add(CreateSeparator(1));
            grid_info.Children.Add(CreateInfoLabel(2, 2, "任务执行：", CreateBoundSpan("PeopleInfoName")));
            grid_info.Children.Add(CreateSeparator(3));

            lbl_land = new Span { Text = "", StyleId = "lbl_land" };
            grid_info.Children.Add(CreateInfoLabel(4, 2, "任务地块：", lbl_land));

            var landButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.Transparent,
                Scale = 0.6,
                Aspect = Aspect.AspectFit,
                Source = "land_icon.png"
            };
            Grid.SetRow(landButton, 4);
            Grid.SetColumn(landButton, 1);
            landButton.Clicked += ImageButton_Clicked;
            grid_info.Children.Add(landButton);

            grid_info.Children.Add(CreateSeparator(5));
            grid_info.Children.Add(CreateInfoLabel(6, 1, "预计开始时间：", CreateBoundSpan("StartTime")));
            grid_info.Children.Add(CreateSeparator(7));
            grid_info.Children.Add(CreateInfoLabel(8, 1, "预计结束时间：", CreateBoundSpan("EndTime")));
            grid_info.Children.Add(CreateSeparator(9));
            grid_info.Children.Add(CreateInfoLabel(10, 1, "实际开始时间：", CreateBoundSpan("RealStartTime")));
            grid_info.Children.Add(CreateSeparator(11));
            grid_info.Children.Add(CreateInfoLabel(12, 1, "实际结束时间：", CreateBoundSpan("RealEndTime")));
            grid_info.Children.Add(CreateSeparator(13));

            var describeLabel = new Label
            {
                Text = "任务描述：",
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(describeLabel, 14);
            Grid.SetColumn(describeLabel, 0);
            Grid.SetColumnSpan(describeLabel, 2);
            grid_info.Children.Add(describeLabel);

            var describeEditor = new Editor
            {
                TextColor = Color.Black,
                FontSize = 14,
                IsReadOnly = true
            };
            Grid.SetRow(describeEditor, 15);
            Grid.SetColumn(describeEditor, 0);
            Grid.SetColumnSpan(describeEditor, 2);
            describeEditor.SetBinding(Editor.TextProperty, "Describe");
            grid_info.Children.Add(describeEditor);

            mainLayout.Children.Add(grid_info);
            absoluteLayout.Children.Add(mainLayout);
            Content = absoluteLayout;
        }
    }
}
