/*
 * Part of the patrol page: loads patrol work orders from the server into the PatrolData list and
 * defines how each order is drawn. InitializedPatrolData asks patrolVM for the first page of
 * orders of every type, binds the result to the list, and moves the shared currentPageIndex
 * counter on only when that page held items. CreatePatrolItemTemplate builds one grid per list
 * cell whose labels bind to properties of the item shown. CreateCaptionText supplies those labels'
 * text: a gray caption followed by a bound value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AgriIot.Business.Models.Device;
using AgriIot.Business.Models.Page;
using AgriIot.Common.Enum;
using AgriIot.Common.Enums;
using AgriIot.Common.Helper;
using AgriIot.Models;
using AgriIot.Models.Patrol;
using AgriIot.Serve;
using IOTPlatform.Models.Patrol;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolPage : ContentPage, IDataUpdatable
    {

        #region  公共字段

        /// <summary>
        /// View model that fetches patrol data; it must be assigned before InitializedPatrolData
        /// runs, because that method calls it without a null check.
        /// </summary>
        PatrolVM patrolVM { get; set; }

        #endregion


        #region  公共方法

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <returns></returns>
        public async Task InitializedPatrolData()
        {
            // Page 1 is passed literally rather than currentPageIndex, so every call reloads the
            // first page whatever the counter holds.
            var patrolDataList = await patrolVM.GetPatrolDataFromServer(WorkOrderType.All, currentPageIndex: 1, Constants.DISPLAY_NUMBER);

            // An empty first page leaves the counter unchanged.
            if (patrolDataList.Count > 0)
            {
                // Advances the counter by one step, for example from 1 to 2 if it started at 1.
                currentPageIndex++;
            }

            // Replaces the list's source outright, even with an empty list, so rows shown earlier
            // are dropped rather than appended to.
            PatrolData.ItemsSource = patrolDataList;
        }

        #endregion


        #region  私有方法

        /// <summary>
        /// 巡检任务列表项模板
        /// </summary>
        /// <returns></returns>
        private static DataTemplate CreatePatrolItemTemplate()
        {
            // The factory runs for each cell the list creates, so every cell gets its own grid and
            // labels, and their bindings resolve against that cell's item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(10, 5),
                    RowSpacing = 0,
                    ColumnSpacing = 5
                };
                // Row 0 holds the task name at 1.5 stars, and rows 1 to 4 take one star each, so
                // the title row gets 1.5 of 5.5 stars, about 27% of the height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                // The outer columns are fixed at 90 for the image and 70 for status and arrow, and
                // the middle one takes the rest. For a 360-wide cell that is 360 − 20 padding − 10
                // spacing − 160 = 170.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });

                //任务名称
                var taskNameLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    FontSize = 15
                };
                taskNameLabel.SetBinding(Label.TextProperty, "TaskName");
                Grid.SetRow(taskNameLabel, 0);
                Grid.SetColumn(taskNameLabel, 0);
                // Spanning columns 0 and 1 lets the name share row 0 with the status in column 2
                // without overlapping it.
                Grid.SetColumnSpan(taskNameLabel, 2);
                grid.Children.Add(taskNameLabel);

                //任务状态
                var statusLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontSize = 15
                };
                statusLabel.SetBinding(Label.TextProperty, "StrStatus");
                // Both the status text and its color come from the bound item.
                statusLabel.SetBinding(Label.TextColorProperty, "StatusColor");
                Grid.SetRow(statusLabel, 0);
                Grid.SetColumn(statusLabel, 2);
                grid.Children.Add(statusLabel);

                var taskImage = new Image
                {
                    Margin = new Thickness(0, 3),
                    Source = "task_default.png",
                    Aspect = Aspect.Fill
                };
                Grid.SetRow(taskImage, 1);
                Grid.SetColumn(taskImage, 0);
                // The image covers rows 1 to 3 in the first column, so column 0 of row 4 stays
                // empty.
                Grid.SetRowSpan(taskImage, 3);
                grid.Children.Add(taskImage);

                //任务描述
                var describeLabel = new Label
                {
                    MaxLines = 1,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = CreateCaptionText("任务描述：", "Describe")
                };
                // MaxLines = 1 keeps a long description to a single line inside its star-sized
                // row.
                Grid.SetRow(describeLabel, 1);
                Grid.SetColumn(describeLabel, 1);
                grid.Children.Add(describeLabel);

                //执行人
                var peopleLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = CreateCaptionText("执行人：", "PeopleInfoName")
                };
                Grid.SetRow(peopleLabel, 2);
                Grid.SetColumn(peopleLabel, 1);
                grid.Children.Add(peopleLabel);

                //实际开始时间
                var startTimeLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = CreateCaptionText("实际开始时间：", "RealStartTime")
                };
                Grid.SetRow(startTimeLabel, 3);
                Grid.SetColumn(startTimeLabel, 1);
                // This label spans the last column too, so in row 3 it shares that cell with the
                // arrow image spanning rows 1 to 3.
                Grid.SetColumnSpan(startTimeLabel, 2);
                grid.Children.Add(startTimeLabel);

                //实际结束时间
                var endTimeLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FormattedText = CreateCaptionText("实际结束时间：", "RealEndTime")
                };
                Grid.SetRow(endTimeLabel, 4);
                Grid.SetColumn(endTimeLabel, 1);
                Grid.SetColumnSpan(endTimeLabel, 2);
                grid.Children.Add(endTimeLabel);

                // A gray arrow drawn at half scale and pushed to the right edge of the last
                // column.
                var moreImage = new Image
                {
                    Scale = 0.5,
                    Source = "more_gray.png",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Aspect = Aspect.AspectFit
                };
                Grid.SetRow(moreImage, 1);
                Grid.SetColumn(moreImage, 2);
                Grid.SetRowSpan(moreImage, 3);
                grid.Children.Add(moreImage);

                // The grid is wrapped in a ViewCell because a list's DataTemplate must produce a
                // cell.
                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// 灰色标题加绑定内容
        /// </summary>
        /// <param name="caption"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        private static FormattedString CreateCaptionText(string caption, string path)
        {
            // Builds two spans: a fixed gray caption, then a span whose text binds to path on the
            // label's binding context. For example, ("执行人：", "PeopleInfoName") shows the gray
            // caption followed by the item's PeopleInfoName.
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = caption, TextColor = Color.Gray });
            var valueSpan = new Span();
            valueSpan.SetBinding(Span.TextProperty, path);
            formattedString.Spans.Add(valueSpan);
            return formattedString;
        }

        #endregion
    }
}
