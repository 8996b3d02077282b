/*
 * Shows a growth-period summary and pest and disease treatment lists for one plant, with an
 * overlay list for switching plants. When the page appears it fetches the plant list, takes the
 * first plant and calls RequestModelData, which loads the current period, then pest treatments,
 * then disease treatments, one after another. Picking a plant in the overlay runs RequestModelData
 * again for that plant. A load flag is cleared whenever the page disappears, so every return to
 * the page, including coming back from a pushed page, fetches everything again. Request failures
 * show a short alert.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Pages.Home.EDMS;
using AgriIot.Serve;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertPage : ContentPage
    {
        /// <summary>
        /// Keyed by plant name, so only the first plant with a given name is kept, and later
        /// reloads add nothing for names already present.
        /// </summary>
        private ConcurrentDictionary<string, Plant> m_allPlantsDict = new ConcurrentDictionary<string, Plant>();
        /// <summary>
        /// Kept as an int so it can go through Thread.VolatileRead and VolatileWrite; 0 means data
        /// still needs loading and 1 means it is loaded.
        /// </summary>
        private int m_dataLoad;
        private Plant m_currentPlant;
        private CurrentPeriod m_currentPeriod;
        private List<Disaster> m_pestTreatment = new List<Disaster>();
        private List<Disaster> m_illTreatment = new List<Disaster>();
        
        public ExpertPage()
        {
            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestPlantsData();
                // Not awaited, so the scroll runs alongside setting the flag.
                scroll_view.ScrollToAsync(grow_model, ScrollToPosition.End, false);
                // Set only after the whole load sequence finishes.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }
        private async Task RequestPlantsData()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetPlantsAsync("");
                if (result.Status == 0)
                {
                    var plants = result.Result;
                    if (plants != null && plants.Length > 0)
                    {
                        // The first plant's data is loaded before the dictionary is filled, so the
                        // picker list stays empty until those requests finish.
                        m_currentPlant = plants[0];
                        await RequestModelData(m_currentPlant);
                        foreach (Plant one in plants)
                        {
                            m_allPlantsDict.TryAdd(one.Name, one);
                        }
                    }
                    else
                    {
                        // With no plants, both lists shrink to the one-row height that the
                        // treatment loaders would also give an empty list.
                        pest_coll.HeightRequest = 50;
                        ill_coll.HeightRequest = 50;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        protected async Task RequestModelData(Plant plant)
        {
            await RequestCurrentPeriodData(plant);
            await RequestPestTreatmentsData(plant);
            await RequestIllTreatmentsData(plant);
        }
        private async Task RequestCurrentPeriodData(Plant plant)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetCurrentPeriodAsync(plant.Id);
                // A non-zero status falls through with no alert and leaves the previous period and
                // binding in place.
                if(result.Status == 0)
                {
                    CurrentPeriod data = result.Result;
                    if (data != null)
                    {
                        m_currentPeriod = data;
                        grow_model.BindingContext = data;
                        lbl_crop.Text = plant.Name;
                    }
                    else
                    {
                        // A null period also disables the report tap, because
                        // TapGestureRecognizer_Tapped returns early.
                        m_currentPeriod = null;
                        grow_model.BindingContext = null;
                        lbl_crop.Text = plant.Name;
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private async Task RequestPestTreatmentsData(Plant plant)
        {
            // Defaults to one row, so an empty result, an error status or an exception all give a
            // height of 60 * 1 - 10 = 50.
            var lines = 1;
            // Clears the previous plant's items before awaiting, so no stale treatments stay on
            // screen while the request runs.
            m_pestTreatment.Clear();
            pest_coll.ItemsSource = null;
            try
            {
                // Asks for one record only to read RecordCount. It then repeats the request with
                // RecordCount as the second argument to get every record in one response.
                var result = await ApiClient.GetInstance().GetDisastersAsync(1, 1, plant.CropId, 1, "");
                if (result.Status == 0)
                {
                    if (result != null && result.RecordCount > 0)
                    {
                        var detailResult = await ApiClient.GetInstance().GetDisastersAsync(1, result.RecordCount, plant.CropId, 1, "");
                        if (detailResult.Status == 0)
                        {
                            var detailDatas = detailResult.Result;
                            m_pestTreatment.AddRange(detailDatas);
                            pest_coll.ItemsSource = null;
                            pest_coll.ItemsSource = m_pestTreatment;
                            // Four items per row, and the decimal divisor keeps the fraction for
                            // Math.Ceiling. For example, 9 items give 2.25, which rounds up to 3
                            // rows, so the height is 60 * 3 - 10 = 170.
                            lines = (int)Math.Ceiling(m_pestTreatment.Count / 4M);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Runs after the try/catch, so the height is reset even when the request throws.
            pest_coll.HeightRequest = 60 * lines - 10;
        }
        /// <summary>
        /// Same two-step fetch and sizing as RequestPestTreatmentsData, but passes 0 instead of 1
        /// as the fourth argument and fills ill_coll.
        /// </summary>
        private async Task RequestIllTreatmentsData(Plant plant)
        {
            var lines = 1;
            m_illTreatment.Clear();
            ill_coll.ItemsSource = null;
            try
            {
                var result = await ApiClient.GetInstance().GetDisastersAsync(1, 1, plant.CropId, 0, "");
                if (result.Status == 0)
                {
                    if (result != null && result.RecordCount > 0)
                    {
                        var detailResult = await ApiClient.GetInstance().GetDisastersAsync(1, result.RecordCount, plant.CropId, 0, "");
                        if (detailResult.Status == 0)
                        {
                            var detailDatas = detailResult.Result;
                            m_illTreatment.AddRange(detailDatas);
                            ill_coll.ItemsSource = null;
                            ill_coll.ItemsSource = m_illTreatment;
                            lines = (int)Math.Ceiling(m_illTreatment.Count / 4M);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            ill_coll.HeightRequest = 60 * lines - 10;
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void Ack_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new EdmsPage());
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // No report page opens until a period has been loaded for the current plant.
            if(m_currentPeriod == null)
            {
                return;
            }
            Navigation.PushAsync(new TextReportPage(m_currentPeriod));
        }
        private void Order_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ExpertOrderPage());
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(false);
        }
        private void ShowPlantsView(bool bShow)
        {
            // The dimmed background and the plant list are always shown or hidden together.
            bgStack.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }
        private void Plant_Focused(object sender, FocusEventArgs e)
        {
            // The keyboard is hidden straight away, so focusing the entry only opens the plant
            // list and allows no typing.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is CustomEntry entry && entry.IsFocused)
            {
                // A fresh list is built from a snapshot of the dictionary values, and its order
                // follows the dictionary's enumeration rather than the server's order.
                plant_listview.ItemsSource = m_allPlantsDict.Values.ToList();
                ShowPlantsView(true);
            }
        }
        private void Crop_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(true);
            plant_listview.ItemsSource = m_allPlantsDict.Values.ToList();
        }
        private void Pest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.CurrentSelection.FirstOrDefault() is Disaster currentDisaster)
            {
                Navigation.PushAsync(new KnowlageDetailPage(currentDisaster));
            }
            // Clearing the selection lets the same item be tapped again to reopen its detail page.
            pest_coll.SelectedItem = null;
        }
        private async void Plants_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The overlay closes before the awaited reload, so the page updates behind it.
            ShowPlantsView(false);
            if(e.SelectedItem is Plant currentPlant)
            {
                m_currentPlant = currentPlant;
                await RequestModelData(m_currentPlant);
            }
            // Clearing the selection raises ItemSelected again with a null item, which the pattern
            // check above ignores.
            plant_listview.SelectedItem = null;
        }
        private void Video_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Video.ExpertsListPage());
        }
    }
}
