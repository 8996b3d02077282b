/*
 * A Xamarin.Forms page, built entirely in code, shows a plot's growth model, its pest and disease
 * lists, and a popup for picking a station. Each time the page appears, it takes the plot from
 * CurrentPlant or from JSON saved in Preferences. It then fetches that plot's station to build a
 * camera image URL, binds the growth grid, and loads the plot's sick types and the full sick-type
 * catalogue. Tapping the growth grid fetches the plot's stations into an overlay made of bgStack,
 * groupView and groupStack, which are always shown and hidden together. Picking a station rebinds
 * the grid and reloads the sick types, and picking a pest or disease opens its detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using AgriIot.Getui.Model;
using AgriIot.Models;
using AgriIot.Services;
using AgriIot.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertPage : ContentPage
    {
        /// <summary>
        /// Filled from the Preferences key "Token" by CheckToken during construction.
        /// </summary>
        private string token;
        /// <summary>
        /// Working copy of the plot; the appearing handler assigns it, and the station handlers
        /// change its Station and CropImage before rebinding.
        /// </summary>
        private PlantPageModel currentPlant;
        private IStationService _stationService;
        private Station _station;
        /// <summary>
        /// Catalogue lists filled by LoadSickTypeListAsync, split by Type 1 for pests and Type 0
        /// for diseases.
        /// </summary>
        private List<PestsType> _pestsListData;
        private List<PestsType> _sickTypeListData;

        private ScrollView scroll_view;
        private Grid grow_model;
        private Label lbl_crop;
        private CollectionView pest_coll;
        private CollectionView ill_coll;
        /// <summary>
        /// With groupView and groupStack, this forms the station popup; the three views stack in
        /// that order in the root layout, so the list draws above the white box and the backdrop.
        /// </summary>
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout groupStack;
        private ListView plant_listview;

        /// <summary>
        /// Set by the caller before navigation; when it is null, the appearing handler reads the
        /// plot from Preferences instead.
        /// </summary>
        public PlantPageModel CurrentPlant { get; set; }

        public Station Station { get; set; }

        public ExpertPage()
        {
            // Must run before the Appearing handler is attached, because that handler writes to
            // lbl_crop, grow_model and the collections that this call creates.
            InitializeComponent();
            CheckToken();
            _stationService = new StationService();
            this.Appearing += ExpertPage_Appearing;
        }

        /// <summary>
        /// Builds the title bar, then a root AbsoluteLayout whose scrolling content fills the page,
        /// with the popup layers added afterwards so they sit on top. The growth grid has 6 rows
        /// and 4 columns: row 0 holds the crop header, row 1 the bound Name and Range, row 2 the
        /// column titles, and rows 3 to 5 bind Features[0..2] as value plus unit and Low-High
        /// range. Its bindings resolve only once grow_model.BindingContext is set.
        /// </summary>
        private void InitializeComponent()
        {
            //标题栏
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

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
                Text = "农业专家",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            var expertButton = new Button
            {
                Text = "专家库",
                FontSize = 12,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromHex("#32AC38"),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            expertButton.Clicked += Video_Click;
            titleGrid.Children.Add(expertButton, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            //生长模型
            this.grow_model = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(20, 0),
                HeightRequest = 210,
                MinimumHeightRequest = 210
            };
            this.grow_model.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            this.grow_model.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            this.grow_model.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            this.grow_model.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            this.grow_model.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            this.grow_model.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            this.grow_model.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            this.grow_model.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            this.grow_model.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            this.grow_model.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var growTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            growTap.Tapped += TapGestureRecognizer_Tapped;
            this.grow_model.GestureRecognizers.Add(growTap);

            var currentStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            currentStack.Children.Add(new Label { Text = "当前:", FontSize = 14, VerticalTextAlignment = TextAlignment.Center });
            this.lbl_crop = new Label { Text = "", FontSize = 14, VerticalTextAlignment = TextAlignment.Center };
            currentStack.Children.Add(this.lbl_crop);
            this.grow_model.Children.Add(currentStack, 0, 2, 0, 1);

            var chooseLabel = new Label
            {
                Text = "选择种植",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.FromHex("#23AC38")
            };
            var chooseTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            chooseTap.Tapped += Crop_Tapped;
            chooseLabel.GestureRecognizers.Add(chooseTap);
            this.grow_model.Children.Add(chooseLabel, 2, 4, 0, 1);

            this.grow_model.Children.Add(new Image
            {
                Source = "task_bg.png",
                Margin = new Thickness(-10, 0),
                Aspect = Aspect.Fill
            }, 0, 4, 1, 6);

            var cropImage = new Image
            {
                Margin = new Thickness(8),
                Scale = 1,
                Aspect = Aspect.Fill
            };
            cropImage.SetBinding(Image.SourceProperty, "CropImage");
            this.grow_model.Children.Add(cropImage, 0, 1, 1, 6);

            var nameLabel = CreateInfoLabel(16);
            nameLabel.MaxLines = 1;
            nameLabel.FontAttributes = FontAttributes.Bold;
            nameLabel.FormattedText = new FormattedString
            {
                Spans =
                {
                    CreateBoundSpan("Name"),
                    new Span { Text = "（" },
                    CreateBoundSpan("Range"),
                    new Span { Text = "）" }
                }
            };
            this.grow_model.Children.Add(nameLabel, 1, 4, 1, 2);

            var siteLabel = CreateInfoLabel(13);
            siteLabel.Text = "现场";
            this.grow_model.Children.Add(siteLabel, 2, 2);

            var healthLabel = CreateInfoLabel(13);
            healthLabel.Text = "健康模型";
            this.grow_model.Children.Add(healthLabel, 3, 2);

            string[] featureNames = { "环境温度", "环境湿度", "土壤湿度" };
            for (int i = 0; i < featureNames.Length; i++)
            {
                int row = i + 3;

                var titleLabel = CreateInfoLabel(13);
                titleLabel.Text = featureNames[i];
                this.grow_model.Children.Add(titleLabel, 1, row);

                var valueLabel = CreateInfoLabel(13);
                valueLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateBoundSpan($"Features[{i}].Value"),
                        CreateBoundSpan($"Features[{i}].Unit")
                    }
                };
                this.grow_model.Children.Add(valueLabel, 2, row);

                var rangeLabel = CreateInfoLabel(12);
                rangeLabel.FormattedText = new FormattedString
                {
                    Spans =
                    {
                        CreateBoundSpan($"Features[{i}].Low"),
                        new Span { Text = "-" },
                        CreateBoundSpan($"Features[{i}].High"),
                        CreateBoundSpan($"Features[{i}].Unit")
                    }
                };
                this.grow_model.Children.Add(rangeLabel, 3, row);
            }

            //知识库与独立监测
            var entryGrid = new Grid
            {
                Margin = new Thickness(10, 3, 10, 0),
                ColumnSpacing = 20,
                RowSpacing = 0,
                HeightRequest = 70
            };
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            entryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var knowledgeImage = new Image { Source = "exp_knowlage.png", Scale = 1, Aspect = Aspect.AspectFill };
            var knowledgeTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            knowledgeTap.Tapped += Ack_TapGestureRecognizer_Tapped;
            knowledgeImage.GestureRecognizers.Add(knowledgeTap);
            entryGrid.Children.Add(knowledgeImage, 0, 0);

            var orderImage = new Image { Source = "exp_order.png", Scale = 1, Aspect = Aspect.AspectFill };
            var orderTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            orderTap.Tapped += Order_TapGestureRecognizer_Tapped;
            orderImage.GestureRecognizers.Add(orderTap);
            entryGrid.Children.Add(orderImage, 1, 0);

            //病虫害列表
            this.pest_coll = CreateSickCollection();
            this.ill_coll = CreateSickCollection();

            var contentStack = new StackLayout();
            contentStack.Children.Add(this.grow_model);
            contentStack.Children.Add(entryGrid);
            contentStack.Children.Add(CreateGroupHeader("icon_knowlage.png", "虫害防治"));
            contentStack.Children.Add(this.pest_coll);
            contentStack.Children.Add(CreateGroupHeader("icon_order.png", "病害防治"));
            contentStack.Children.Add(this.ill_coll);

            this.scroll_view = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = contentStack
            };

            var mainStack = new StackLayout
            {
                Spacing = 5,
                BackgroundColor = Color.FromHex("#F2FFF3")
            };
            mainStack.Children.Add(this.scroll_view);

            var root = new AbsoluteLayout();
            root.Children.Add(mainStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            //选择种植弹窗
            this.bgStack = new StackLayout { IsVisible = false };
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            this.bgStack.GestureRecognizers.Add(backgroundTap);
            root.Children.Add(this.bgStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = new CornerRadius(10)
            };
            root.Children.Add(this.groupView, new Rectangle(0.5, 0.5, 0.7, 0.6), AbsoluteLayoutFlags.All);

            this.groupStack = new StackLayout { IsVisible = false };
            this.groupStack.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择种植",
                HeightRequest = 50,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            this.groupStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0),
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#EAEBEB")
            });
            this.plant_listview = new ListView
            {
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 60
            };
            this.plant_listview.ItemSelected += Plants_listView_ItemSelected;
            this.groupStack.Children.Add(this.plant_listview);
            root.Children.Add(this.groupStack, new Rectangle(0.5, 0.5, 0.6, 0.6), AbsoluteLayoutFlags.All);

            this.Content = root;
        }

        /// <summary>
        /// White centred text, so labels stay readable over the task_bg.png image behind the grid.
        /// </summary>
        private static Label CreateInfoLabel(double fontSize)
        {
            return new Label
            {
                TextColor = Color.White,
                FontSize = fontSize,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// The binding resolves against the inherited BindingContext, which here is grow_model's
        /// plot model.
        /// </summary>
        private static Span CreateBoundSpan(string path)
        {
            var span = new Span();
            span.SetBinding(Span.TextProperty, path);
            return span;
        }

        /// <summary>
        /// Two rows: a star-height row for the icon and title, and a one-unit row holding the grey
        /// divider.
        /// </summary>
        private static Grid CreateGroupHeader(string icon, string title)
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 50,
                MinimumHeightRequest = 50
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });

            var titleStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            titleStack.Children.Add(new Image { Source = icon, Scale = 0.7, WidthRequest = 45, Aspect = Aspect.AspectFit });
            titleStack.Children.Add(new Label
            {
                Text = title,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("#40BC7E")
            });
            grid.Children.Add(titleStack, 0, 0);
            grid.Children.Add(new StackLayout { BackgroundColor = Color.FromHex("#EAEBEB") }, 0, 1);
            return grid;
        }

        /// <summary>
        /// A four-column vertical grid; both collections share Pest_SelectionChanged, which uses
        /// the sender to tell them apart.
        /// </summary>
        private CollectionView CreateSickCollection()
        {
            var collection = new CollectionView
            {
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = new Thickness(10, 0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                BackgroundColor = new Color(0, 0, 0, 0),
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 4,
                    VerticalItemSpacing = 10,
                    HorizontalItemSpacing = 0
                }
            };
            collection.SelectionChanged += Pest_SelectionChanged;
            return collection;
        }

        private void CheckToken()
        {
            this.token = Preferences.Get("Token", string.Empty);
        }
        /// <summary>
        /// Runs on every appearance, so the station and sick-type requests repeat each time the
        /// page is shown.
        /// </summary>
        async void ExpertPage_Appearing(System.Object sender, System.EventArgs e)
        {
            base.OnAppearing();

            //获取地块
            if (CurrentPlant == null)
            {
                // If nothing was saved under "CurrentPlant", the handler stops and the page stays
                // empty.
                var current = Preferences.Get("CurrentPlant", null);
                if (current == null)
                    return;
                try
                {
                    // On a deserialization failure the handler shows a message and returns before
                    // any network call.
                    this.currentPlant = JsonUtils.JsonToObject<PlantPageModel>(current);
                    this.CurrentPlant = this.currentPlant;
                }
                catch
                {
                    MessageTipUtils.ShowInformation("这里出错了.....");
                    return;
                }
            }
            else
            {
                this.currentPlant = CurrentPlant;
            }
            this.lbl_crop.Text = this.currentPlant.CropName;

            //获取该地块的站点ID
            string stationId = this.CurrentPlant.StationId;

            // For example, a StationId of "12" gives the request path "station/12".
            string suffix = $"station/{stationId}";
            string result;
            try
            {
                // Any failure is shown and logged, and the handler stops before the grid is bound.
                result = await HttpResultService.Instance.Get($"{suffix}");
            }
            catch (Exception ex)
            {
                MessageTipUtils.ShowInformation(ex.Message);
                LogUtils.Instance.WriteLine(ex.Message);
                return;
            }

            // The camera number gives the image URL; for example, CameraNo "5" yields
            // "{IMGURL}/surveyImage/5/current.jpg".
            this.Station = JsonUtils.JsonToObject<Station>(result);
            //修改展示图编号
            this.currentPlant.CropImage = $"{Config.IMGURL}/surveyImage/{this.Station.CameraNo}/current.jpg";

            // CropImage is set before the grid gets its context, so the first binding pass already
            // sees the camera URL.
            this.grow_model.BindingContext = this.currentPlant;
            //获取病虫害情况
            await LoadSickTypesAsync();
            //获取病虫害类型列表
            await LoadSickTypeListAsync();
        }

        /// <summary>
        /// 获取病虫害情况
        /// </summary>
        /// <returns>The sick types async.</returns>
        private async System.Threading.Tasks.Task LoadSickTypesAsync()
        {
            // An HttpRequestException is shown to the user, while any other exception is only
            // logged; both leave the lists unchanged.
            string result;
            try
            {
                string suffix = $"sickTypes/{this.currentPlant.Id}";
                result = await HttpResultService.Instance.Get(suffix);
            }
            catch (HttpRequestException ex)
            {
                MessageTipUtils.ShowInformation(ex.Message);
                return;
            }
            catch (Exception ex)
            {
                Services.LogUtils.Instance.WriteLine(ex.Message);
                return;
            }
            // Type 1 goes to pests and Type 0 to diseases, each sorted by Name; other Type values
            // appear in neither list. Both queries are deferred and re-run at each enumeration.
            List<PestsType> typesLits = JsonUtils.JsonToObject<List<PestsType>>(result);
            var pests = typesLits.Where(tl => tl.Type == 1).OrderBy(c => c.Name);
            var diseases = typesLits.Where(tl => tl.Type == 0).OrderBy(c => c.Name);
            this.pest_coll.ItemsSource = pests;
            this.ill_coll.ItemsSource = diseases;
            // Where never returns null, so both groups are always added; the list becomes
            // groupStack's binding context.
            var groupModels = new List<GroupModel>();

            if (pests != null)
                groupModels.Add(new GroupModel
                {
                    Name = "虫害防治",
                    Image = "icon_knowlage.png",
                    ItemsSource = pests
                });

            if (diseases != null)
                groupModels.Add(new GroupModel
                {
                    Name = "病害防治",
                    Image = "icon_order.png",
                    ItemsSource = diseases
                });

            //父View没值时设置高度无效
            pest_coll.HeightRequest = pests.Count() == 0 ? 50 : 200;
            // As with the pest list, an empty result gives a height of 50 and any item gives 200;
            // for example, 0 diseases gives 50 and 3 gives 200.
            ill_coll.HeightRequest = diseases.Count() == 0 ? 50 : 200;
            this.groupStack.BindingContext = groupModels;
        }

        /// <summary>
        /// Fetches the whole catalogue and stores it; the shown handlers do not read these lists.
        /// </summary>
        private async System.Threading.Tasks.Task LoadSickTypeListAsync()
        {
            string result;
            try
            {
                result = await HttpResultService.Instance.Get("sicktype");
            }
            catch (HttpRequestException ex)
            {
                MessageTipUtils.ShowInformation(ex.Message);
                return;
            }
            catch (Exception ex)
            {
                Services.LogUtils.Instance.WriteLine(ex.Message);
                return;
            }
            var typesLits = JsonUtils.JsonToObject<List<PestsType>>(result);
            this._pestsListData = typesLits.Where(tl => tl.Type == 1).ToList();
            this._sickTypeListData = typesLits.Where(tl => tl.Type == 0).ToList();
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected async void IbtnBack_Click(object sender, EventArgs e) => await Navigation.PopAsync();

        void Video_Click(System.Object sender, System.EventArgs e)
        {
            // Station is null until the appearing fetch or a station pick completes.
            Navigation.PushAsync(new VideoPage() { Station = this.Station });
        }

        void Pest_SelectionChanged(System.Object sender, Xamarin.Forms.SelectionChangedEventArgs e)
        {
            var collection = sender as CollectionView;
            // A null selection, which includes the one caused by clearing below, returns early.
            var item = e.CurrentSelection.FirstOrDefault() as PestsType;
            if (item == null)
                return;
            // Clearing the selection lets the same item be tapped again later.
            collection.SelectedItem = null;
            //虫害跳转
            if (collection == this.pest_coll)
                Navigation.PushAsync(new PestPage() { PestsType = item });

            //病害跳转
            if (collection == this.ill_coll)
                Navigation.PushAsync(new IllPage() { PestsType = item });
        }

        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
            // Before the plot has loaded there is nothing to query, so the tap is ignored.
            if (currentPlant == null)
                return;
            string result;
            try
            {
                // Only HttpRequestException is caught around this request.
                string suffix = $"station/station_list/{currentPlant.Id}";
                result = await HttpResultService.Instance.Get(suffix);
            }
            catch (HttpRequestException ex)
            {
                MessageTipUtils.ShowInformation(ex.Message);
                return;
            }
            List<Station> stationList = JsonUtils.JsonToObject<List<Station>>(result);
            this.plant_listview.ItemsSource = stationList;
            this.bgStack.IsVisible = true;
            this.groupView.IsVisible = true;
            this.groupStack.IsVisible = true;
        }

        /// <summary>
        /// 选择对应种植业
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void Plants_listView_ItemSelected(object sender,SelectedItemChangedEventArgs e)
        {
            // Deselection gives a null item, which is ignored.
            var station = e.SelectedItem as Station;
            if (station == null)
                return;
            this.lbl_crop.Text = station.CropName;
            this.bgStack.IsVisible = false;
            this.groupView.IsVisible = false;
            this.groupStack.IsVisible = false;
            this.Station = station;

            // The chosen station is attached to the plot, and the grid is rebound after the new
            // camera image URL is set.
            this.currentPlant.Station = station;
            this.grow_model.BindingContext = this.currentPlant;

            //修改展示图编号
            this.currentPlant.CropImage = $"{Config.IMGURL}/surveyImage/{station.CameraNo}/current.jpg";
            this.grow_model.BindingContext = this.currentPlant;
            //获取病虫害情况
            LoadSickTypesAsync();
        }

        private void Crop_Tapped(object sender, System.EventArgs e)
        {
        }

        void Order_TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            //跳转到独立监测
            if (this.Station == null)
            {
                MessageTipUtils.ShowInformation("请选择种植！");
                return;
            }
            var page = new IndependentMonitoringPage()
            {
                CurrentStation = this.Station
            };
            Navigation.PushAsync(page);
        }

        /// <summary>
        /// Opens the knowledge page without passing any plot or station.
        /// </summary>
        protected void Ack_TapGestureRecognizer_Tapped(object sender, System.EventArgs e) => Navigation.PushAsync(new ModelPage());

        protected void SlBackground_Tapped(object sender, System.EventArgs e) => CloseView();
        /// <summary>
        /// Hides all three popup layers together, matching how TapGestureRecognizer_Tapped shows
        /// them.
        /// </summary>
        private void CloseView()
        {
            this.bgStack.IsVisible = false;
            this.groupView.IsVisible = false;
            this.groupStack.IsVisible = false;
        }
    }
}
