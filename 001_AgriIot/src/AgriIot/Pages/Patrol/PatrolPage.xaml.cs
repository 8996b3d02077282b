/*
 * Shows a task page in which a two-column grid of work-order types, fetched from PeopleApiService,
 * picks which work orders fill a list, and a card starts or resumes a patrol work order. Loading
 * runs as an unawaited chain: LoadNumLabel calls LoadWordCategory, which fetches the types,
 * highlights the first one and calls LoadTaskDataList, which hands today's range to
 * PostTasksListData to fill lvw_tasks. OnAppearing, UpdateData and both ReLoadPagePostTask
 * overloads re-run parts of that chain. Selecting a type swaps the list to that type's
 * WorkOrderlist, search narrows it by equipment name, and tapping a task opens a detail page
 * chosen by its WorkResult.
 */
using AgriIot.Api;
using AgriIot.Api.Service;
using AgriIot.Dto;
using AgriIot.Pages.Patrol.GoodsBorrow;
using AgriIot.Serve;
using AgriIot.Util;
using AgriIot.Views;
using IOTPlatform.Pages.Patrol;
using IOTPlatform.Pages.WorkOrder;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Both services are created once per page and reused by every load and by the patrol
        /// actions below.
        /// </summary>
        PeopleApiService peopleApiService = new PeopleApiService();
        PatrolApiService patrolApiService = new PatrolApiService();
        public PatrolPage()
        {
            // The controls must exist before LoadNumLabel runs, because the load chain writes
            // straight to collect_type and lvw_tasks.
            InitializeComponent();
            var currentTimeStr = DateTime.Now.ToString("yyyy-MM-dd");

            LoadNumLabel(currentTimeStr);
        }

        /// <summary>
        /// Refetches the types each time the page appears and highlights the first one, but unlike
        /// LoadWordCategory it does not reload the task list.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            WorkOrderTypesListParams paramTypeModelList = new WorkOrderTypesListParams()
            {
                LastQueryTime = "",
            };
            collectAllList = await peopleApiService.GetWorkOrderTypesListAsync(paramTypeModelList);
            // Resetting ItemsSource to null before assigning makes the view drop its old items and
            // render the new list from scratch.
            collect_type.ItemsSource = null;
            collect_type.ItemsSource = collectAllList;

            // With no types there is nothing to select, so the selection and highlight steps are
            // skipped.
            if (collectAllList.Count == 0)
            {
                return;
            }
            collect_type.SelectedItem = collectAllList[0];
            SetSelected(collectAllList[0]);
            (collect_type.SelectedItem as WorkOrderTypesListModel).DefaultOrSelected = "#4285F6";
        }

        /// <summary>
        /// The method awaits nothing, so it returns as soon as LoadWordCategory reaches its first
        /// await.
        /// </summary>
        private async void LoadNumLabel(string currentTimeStr)
        {
            // The two times cover the whole local day, from 00:00:00 to 23:59:59 of the given
            // yyyy-MM-dd date.
            WorkOrderListParams listParams = new WorkOrderListParams()
            {
                StartTime = currentTimeStr + " 00:00:00",
                EndTime = currentTimeStr + " 23:59:59",
            };

            // 获取所有的工单大类
            LoadWordCategory(listParams);

            // This runs before LoadWordCategory's fetch completes, so it binds whatever list
            // collectAllList holds at that moment; the fetched list is bound later inside
            // LoadWordCategory.
            collect_type.ItemsSource = collectAllList;
        }

        /// <summary>
        /// 获取到新的工单大类
        /// </summary>
        /// <param name="listParams"></param>
        private async void LoadWordCategory(WorkOrderListParams listParams)
        {
            WorkOrderTypesListParams paramTypeModelList = new WorkOrderTypesListParams()
            {
                LastQueryTime = "",
            };
            collectAllList = await peopleApiService.GetWorkOrderTypesListAsync(paramTypeModelList);
            collect_type.ItemsSource = null;
            collect_type.ItemsSource = collectAllList;

            if (collectAllList.Count == 0)
            {
                return;
            }
            collect_type.SelectedItem = collectAllList[0];
            SetSelected(collectAllList[0]);
            (collect_type.SelectedItem as WorkOrderTypesListModel).DefaultOrSelected = "#4285F6";

            // The task load needs a selected type, so it runs only after the first type has been
            // selected above.
            LoadTaskDataList(listParams);
        }
        /// <summary>
        /// 获取到 当天的任务数据
        /// </summary>
        /// <param name="listParams"></param>
        private void LoadTaskDataList(WorkOrderListParams listParams)
        {
            // An empty type list means there is no SelectedItem to read StrStatus from.
            if (collectAllList.Count < 1)
            {
                return;
            }

            // The incoming parameters are replaced; the day range is rebuilt from DateTime.Now,
            // and StatusType "1" makes PostTasksListData filter by the selected type's StrStatus.
            listParams = new WorkOrderListParams()
            {
                StartTime = DateTime.Now.ToString("yyyy-MM-dd") + " 00:00:00",
                EndTime = DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59",
                StatusType = "1",
                StrStatus = (collect_type.SelectedItem as WorkOrderTypesListModel).StrStatus
            };
            PostTasksListData(listParams);

        }

        /// <summary>
        /// 发送请求获取任务列表
        /// </summary>
        /// <param name="modelList"></param>
        private async void PostTasksListData(WorkOrderListParams modelList)
        {
            WorkOrderTypesListParams modelTypesList = new WorkOrderTypesListParams()
            {
                LastQueryTime = "",
            };
            // The types are fetched again into collectTaskList, and the task list is taken from
            // that fresh copy rather than from collectAllList.
            collectTaskList = await peopleApiService.GetWorkOrderTypesListAsync(modelTypesList);

            if (modelList.StatusType == "1")
            {
                // The first type whose StrStatus matches supplies the tasks; if none matches, the
                // ?. operator leaves taskAllList null and the list shows nothing.
                taskAllList = collectTaskList.Find(item => item.StrStatus == modelList.StrStatus)?.WorkOrderlist;
            }

            lvw_tasks.ItemsSource = null;
            lvw_tasks.ItemsSource = taskAllList;
        }

        /// <summary>
        /// Recolors the types so that only the new selection is highlighted, then shows that type's
        /// own WorkOrderlist without another request.
        /// </summary>
        void collect_type_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count > 0)
            {
                // Every type is reset to White first, so at most one item carries the highlight
                // color afterwards.
                for (int i = 0; i < this.collectAllList.Count; i++)
                {
                    this.collectAllList[i].DefaultOrSelected = "White";
                }
                (e.CurrentSelection[0] as WorkOrderTypesListModel).DefaultOrSelected = "#4285F6";

                if (e.PreviousSelection.Count > 0)
                {
                    collect_type.ScrollTo(e.PreviousSelection[0]);
                }
                collect_type.ScrollTo(e.CurrentSelection[0]);
            }
            // Nothing else is done when there are no types or when the selection was cleared.
            if (collectAllList.Count < 1 || e.CurrentSelection.Count < 1)
            {
                return;
            }

            // 从 CollectionWorkOrderTypesListModel 中直接读取
            var selectedType = e.CurrentSelection[0] as WorkOrderTypesListModel;
            taskAllList = selectedType.WorkOrderlist;

            // The list is refreshed only when All equals the sum of its parts, for example All 5
            // with Received 2, Underway 2 and Timeout 1; otherwise taskAllList changes but
            // lvw_tasks keeps its old items until a search runs.
            if (selectedType.All == selectedType.Received + selectedType.Underway + selectedType.Timeout)
            {
                lvw_tasks.ItemsSource = null;
                lvw_tasks.ItemsSource = taskAllList;
            }
        }

        /// <summary>
        /// Filters the current type's tasks, taskAllList, by the search text and shows the result
        /// without changing taskAllList itself.
        /// </summary>
        void entry_search_Completed(object sender, EventArgs e)
        {
            List<WorkOrderListModel> workOrderListModels = new List<WorkOrderListModel>();
            foreach (WorkOrderListModel workOrderListModel in taskAllList)
            {
                // Null search text keeps every task; otherwise a task needs a non-null EquipName
                // that contains the text, using a case-sensitive ordinal match.
                if (entry_search.Text == null || (workOrderListModel.EquipName != null && workOrderListModel.EquipName.Contains(entry_search.Text)))
                {
                    workOrderListModels.Add(workOrderListModel);
                }
            }
            lvw_tasks.ItemsSource = workOrderListModels;
        }

        void ListTask_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }
            var workOrder = e.SelectedItem as WorkOrderListModel;

            // An empty WorkResult opens the editable detail page; any other value, null included,
            // opens PatrolOverDetailPage.
            if (workOrder.WorkResult == "")
            {
                Navigation.PushAsync(new PatrolDetailPage(workOrder));
            }
            else
            {
                Navigation.PushAsync(new PatrolOverDetailPage(workOrder));
            }
        }

        //刷新页面
        public void UpdateData()
        {
            // Clearing BindingContext blanks the working card's bound labels before today's data
            // is reloaded.
            BindingContext = null;
            var currentTimeStr = DateTime.Now.ToString("yyyy-MM-dd");
            LoadNumLabel(currentTimeStr);
        }
        //进入收藏页面
        void StarPageTapped(object sender, EventArgs e)
        {

            // Passes the workOrderTypesListModel field, which is created once when the page is
            // constructed.
            Navigation.PushAsync(new PatrolCollectPage(workOrderTypesListModel));
        }

        /// <summary>
        /// 筛选工单类型
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SearchRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // 兼容iphone横屏的情况
            Navigation.PushModalAsync(new NavigationPage(
                new SearchTaskPage(paramTaskTypes)));
        }

        /// <summary>
        /// 进入新的巡检工单页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void WorkingRecognizer_Tapped(object sender, EventArgs e)
        {
            // The tap does nothing when StateLamp.Suggestion returns false.
            if (!StateLamp.Suggestion())
            {
                return;
            }

            //检查是否已开始作业（巡查作业）
            var workOrderId = await patrolApiService.GetStatusWorking();
            // A non-empty id other than "0" counts as a patrol order that is already under way, so
            // the user is offered that order instead of a new one.
            if (workOrderId != null && workOrderId.Length > 0 && workOrderId != "0") {
                // 已经有开工的工单，询问是否要进入作业
                var ok = await this.DisplayAlert("提示", "已有开工的巡查工单，是否进入？", "是", "否");
                if (ok) {
                    WorkOrderDetailParams model = new WorkOrderDetailParams();
                    model.WorkOrderId = workOrderId;
                    var detail = await peopleApiService.GetWorkOrderAsync(model);
                    await Navigation.PushAsync(new PatrolDetailPage(detail));
                }
            }
            else {
                // 关闭界面后重新加载页面
                ReLoadPagePostTask();

                // The request is sent with a default NewPatrolWorkParams, and the page opens only
                // when the service returns a result.
                NewPatrolWorkParams modelList = new NewPatrolWorkParams();

                var result = await patrolApiService.NewPatrolWork(modelList);
                if (result != null)
                {
                    WorkOrderDetailParams model = new WorkOrderDetailParams();
                    model.WorkOrderId = result.WorkOrderId;
                    await DisplayAlert("提示", "新建巡查工单成功！", "确定");

                    var detail = await peopleApiService.GetWorkOrderAsync(model);
                    await Navigation.PushAsync(new PatrolDetailPage(detail));
                }
            }


        }
        /// <summary>
        /// 重新加载巡查页面的工单信息
        /// </summary>
        public void ReLoadPagePostTask()
        {
            // Same reload as UpdateData, with the type filter in paramTaskTypes left unchanged.
            BindingContext = null;
            var currentTimeStr = DateTime.Now.ToString("yyyy-MM-dd");

            LoadNumLabel(currentTimeStr);           
        }
        /// <summary>
        /// 获取页面数据
        /// </summary>
        /// <param name="paramTaskTypes"></param>
        public void ReLoadPagePostTask(TaskTypes paramTaskTypes)
        {
            BindingContext = null;
            var currentTimeStr = DateTime.Now.ToString("yyyy-MM-dd");
            // Stores the new filter so that a later tap on the search button opens SearchTaskPage
            // with it.
            this.paramTaskTypes = paramTaskTypes;

            LoadNumLabel(currentTimeStr);
        }

        /// <summary>
        /// 巡检视图数据列表
        /// </summary>
        private List<WorkOrderTypesListModel> collectAllList = new List<WorkOrderTypesListModel>();
        /// <summary>
        /// 巡检视图数据列表
        /// </summary>
        private List<WorkOrderTypesListModel> collectTaskList = new List<WorkOrderTypesListModel>();
        /// <summary>
        /// 巡检工单信息列表
        /// </summary>
        private WorkOrderTypesListModel workOrderTypesListModel = new WorkOrderTypesListModel();
        /// <summary>
        /// 巡检工单任务列表
        /// </summary>
        private List<WorkOrderListModel> taskAllList = new List<WorkOrderListModel>();
        /// <summary>
        /// 获取某个巡检的类型
        /// </summary>
        private TaskTypes paramTaskTypes = new TaskTypes()
        {
            Id = "26",
            Name = "电池板",
            Tag = "cell_panel",
        };

        /// <summary>
        /// These are assigned in InitializeComponent and used by the handlers and loaders above.
        /// </summary>
        private CollectionView collect_type;
        private Grid grid_working;
        private Grid stack_history;
        private CustomEntry entry_search;
        private ListView lvw_tasks;

        /// <summary>
        /// 选择颜色
        /// </summary>
        /// <param name="item"></param>
        void SetSelected(WorkOrderTypesListModel item)
        {
            // The same reset-then-highlight step as the selection handler, used when a type is
            // selected in code.
            for (int i = 0; i < this.collectAllList.Count; i++)
            {
                this.collectAllList[i].DefaultOrSelected = "White";
            }
            item.DefaultOrSelected = "#4285F6";
        }

        /// <summary>
        /// Builds the page in code: it registers template selectors for the type grid and task
        /// rows, adds a header, the two-column type grid, a working card whose labels bind to
        /// BindingContext properties and which starts or resumes a patrol on tap, a date and search
        /// row, and a task list with fixed 150-unit rows, wiring each event to the handlers above.
        /// </summary>
        void InitializeComponent()
        {
            var normalTemplate = new DataTemplate(new NormalTemplateLoader { root = this }.LoadDataTemplate);
            var selectTemplate = new DataTemplate(new SelectTemplateLoader { root = this }.LoadDataTemplate);
            var stateTemplateSelector = new PatrolDataTemplateSelector
            {
                NormalTemplate = normalTemplate,
                OnSelectedTemplate = selectTemplate,
            };
            var normalTaskTemplate = new DataTemplate(new NormalTaskTemplateLoader { root = this }.LoadDataTemplate);
            var finishTaskTemplate = new DataTemplate(new FinishTaskTemplateLoader { root = this }.LoadDataTemplate);
            var taskTemplateSelector = new PatrolTaskDataTemplateSelector
            {
                NormalTaskTemplate = normalTaskTemplate,
                FinishTaskTemplate = finishTaskTemplate,
            };
            Resources = new ResourceDictionary
            {
                { "normalTemplate", normalTemplate },
                { "selectTemplate", selectTemplate },
                { "stateTemplateSelector", stateTemplateSelector },
                { "normalTaskTemplate", normalTaskTemplate },
                { "finishTaskTemplate", finishTaskTemplate },
                { "taskTemplateSelector", taskTemplateSelector },
            };

            Icon = "patrol_icon.png";
            Title = "任务";
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var rootLayout = new StackLayout
            {
                Spacing = 5,
                BackgroundColor = Color.FromHex("#F2FFF3"),
            };

            // 标题
            rootLayout.Children.Add(new Label
            {
                Text = "任务管理",
                FontSize = 16,
                MinimumHeightRequest = 52,
                HeightRequest = 52,
                BackgroundColor = Color.FromHex("#52BC1D"),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            });

            // 工单大类
            var typeLayout = new StackLayout
            {
                Padding = new Thickness(10, 0),
                Spacing = 0,
                BackgroundColor = Color.White,
            };
            collect_type = new CollectionView
            {
                HeightRequest = 45,
                MinimumHeightRequest = 45,
                ItemTemplate = stateTemplateSelector,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 2,
                    VerticalItemSpacing = 10,
                },
            };
            collect_type.SetBinding(ItemsView.ItemsSourceProperty, "ColletionDataList");
            collect_type.SelectionChanged += collect_type_SelectionChanged;
            typeLayout.Children.Add(collect_type);
            rootLayout.Children.Add(typeLayout);

            // 当前作业
            grid_working = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(20, 0),
                HeightRequest = 140,
                MinimumHeightRequest = 140,
            };
            grid_working.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) });
            grid_working.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid_working.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid_working.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid_working.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid_working.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var workingTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            workingTap.Tapped += WorkingRecognizer_Tapped;
            grid_working.GestureRecognizers.Add(workingTap);

            var workingBackground = new Image
            {
                Source = "task_bg.png",
                Margin = new Thickness(-10, 0),
                Aspect = Aspect.Fill,
            };
            Grid.SetRow(workingBackground, 0);
            Grid.SetColumn(workingBackground, 0);
            Grid.SetRowSpan(workingBackground, 4);
            Grid.SetColumnSpan(workingBackground, 2);
            grid_working.Children.Add(workingBackground);

            var taskNameLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            taskNameLabel.SetBinding(Label.TextProperty, "TaskName");
            Grid.SetRow(taskNameLabel, 0);
            Grid.SetColumn(taskNameLabel, 0);
            grid_working.Children.Add(taskNameLabel);

            var statusLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
            };
            statusLabel.SetBinding(Label.TextProperty, "StrStatus");
            Grid.SetRow(statusLabel, 0);
            Grid.SetColumn(statusLabel, 1);
            grid_working.Children.Add(statusLabel);

            var peopleNameSpan = new Span();
            peopleNameSpan.SetBinding(Span.TextProperty, "PeopleInfoName");
            var peopleFormatted = new FormattedString();
            peopleFormatted.Spans.Add(new Span { Text = "执行人：" });
            peopleFormatted.Spans.Add(peopleNameSpan);
            var peopleLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 12,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = peopleFormatted,
            };
            Grid.SetRow(peopleLabel, 1);
            Grid.SetColumn(peopleLabel, 0);
            Grid.SetColumnSpan(peopleLabel, 2);
            grid_working.Children.Add(peopleLabel);

            var startTimeSpan = new Span();
            startTimeSpan.SetBinding(Span.TextProperty, "StartTime");
            var endTimeSpan = new Span();
            endTimeSpan.SetBinding(Span.TextProperty, "EndTime");
            var taskTimeFormatted = new FormattedString();
            taskTimeFormatted.Spans.Add(new Span { Text = "任务时间：" });
            taskTimeFormatted.Spans.Add(startTimeSpan);
            taskTimeFormatted.Spans.Add(new Span { Text = "—" });
            taskTimeFormatted.Spans.Add(endTimeSpan);
            var taskTimeLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.Start,
                FormattedText = taskTimeFormatted,
            };
            Grid.SetRow(taskTimeLabel, 2);
            Grid.SetColumn(taskTimeLabel, 0);
            Grid.SetColumnSpan(taskTimeLabel, 2);
            grid_working.Children.Add(taskTimeLabel);

            var timeLengthLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
            };
            timeLengthLabel.SetBinding(Label.TextProperty, "TimeLength");
            Grid.SetRow(timeLengthLabel, 1);
            Grid.SetColumn(timeLengthLabel, 1);
            grid_working.Children.Add(timeLengthLabel);

            var realStartTimeSpan = new Span();
            realStartTimeSpan.SetBinding(Span.TextProperty, "RealStartTime");
            var realStartFormatted = new FormattedString();
            realStartFormatted.Spans.Add(new Span { Text = "开始时间：" });
            realStartFormatted.Spans.Add(realStartTimeSpan);
            var realStartLabel = new Label
            {
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = realStartFormatted,
            };
            Grid.SetRow(realStartLabel, 3);
            Grid.SetColumn(realStartLabel, 0);
            Grid.SetColumnSpan(realStartLabel, 2);
            grid_working.Children.Add(realStartLabel);

            rootLayout.Children.Add(grid_working);

            // 日期与搜索
            stack_history = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10),
                HeightRequest = 45,
                MinimumHeightRequest = 45,
                BackgroundColor = Color.White,
            };
            stack_history.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45) });
            stack_history.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            stack_history.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            stack_history.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stack_history.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });

            var dateFrame = new Frame { BorderColor = Color.LightGray };
            Grid.SetRow(dateFrame, 0);
            Grid.SetColumn(dateFrame, 0);
            Grid.SetColumnSpan(dateFrame, 2);
            stack_history.Children.Add(dateFrame);

            var dateLabel = new Label
            {
                Text = "",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetRow(dateLabel, 0);
            Grid.SetColumn(dateLabel, 0);
            stack_history.Children.Add(dateLabel);

            var dateImage = new Image
            {
                Source = "riqi.png",
                Aspect = Aspect.AspectFit,
                Scale = 0.7,
                BackgroundColor = Color.Transparent,
            };
            Grid.SetRow(dateImage, 0);
            Grid.SetColumn(dateImage, 1);
            stack_history.Children.Add(dateImage);

            var datePicker = new DatePicker
            {
                FontSize = 15,
                BackgroundColor = Color.Transparent,
            };
            Grid.SetRow(datePicker, 0);
            Grid.SetColumn(datePicker, 0);
            Grid.SetColumnSpan(datePicker, 2);
            stack_history.Children.Add(datePicker);

            entry_search = new CustomEntry
            {
                Margin = new Thickness(5, 0, 0, 0),
                Text = "",
            };
            Grid.SetRow(entry_search, 0);
            Grid.SetColumn(entry_search, 2);
            entry_search.Completed += entry_search_Completed;
            stack_history.Children.Add(entry_search);

            var searchButton = new ImageButton
            {
                BackgroundColor = Color.Transparent,
                Source = "search_gray.png",
                Aspect = Aspect.AspectFit,
                Scale = 0.8,
            };
            searchButton.Clicked += SearchRecognizer_Tapped;
            Grid.SetRow(searchButton, 0);
            Grid.SetColumn(searchButton, 3);
            stack_history.Children.Add(searchButton);

            rootLayout.Children.Add(stack_history);

            // 任务列表
            lvw_tasks = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = taskTemplateSelector,
                HasUnevenRows = false,
                RowHeight = 150,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = ListViewSelectionMode.Single,
            };
            lvw_tasks.ItemSelected += ListTask_ItemSelected;
            rootLayout.Children.Add(lvw_tasks);

            Content = rootLayout;
        }
    }
}
