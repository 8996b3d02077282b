/*
 * Loads trigger rules from the API into a list view and opens pages to view or add them.
 * GetTriggers clears two parallel lists, fills them from the response, and rebinds the view.
 * OnAppearing runs GetTriggers only while the load flag is 0. OnDisappearing resets the flag, so
 * the list is fetched again each time the page comes back into view, for example after returning
 * from the detail or add page. Session expiry, API errors and exceptions each end in their own
 * alert.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriggerPage : ContentPage
    {
        /// <summary>
        /// Raw API items, kept in the same order as ListModelData, since both are filled in one
        /// loop.
        /// </summary>
        private readonly List<IotTrigger> m_triggerList = new List<IotTrigger>();
        /// <summary>
        /// Load flag: 0 means the next OnAppearing fetches the data, and 1 means the data is
        /// already loaded. It is an int so Thread.VolatileRead/VolatileWrite can be used.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Set after the first back tap so that later taps do not pop the stack again.
        /// </summary>
        private bool m_disposed;

        public List<LinkageModel> ListModelData { get; set; } = new List<LinkageModel>();

        public TriggerPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set to 1 only after the await completes, once GetTriggers has finished.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await GetTriggers();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make repeated taps start at most one PopAsync.
            lock (this)
            {
                if (m_disposed) return;
                Navigation.PopAsync();
                m_disposed = true;
            }
        }

        public async Task GetTriggers()
        {
            try
            {
                // Clearing both lists first stops a reload from appending duplicates of the
                // earlier rows.
                m_triggerList.Clear();
                ListModelData.Clear();

                var temp = await ApiClient.GetInstance().GetTriggerAsync(1, 100, "");
                if (temp.Status == 0)
                {
                    if (temp.Result.Length > 0)
                    {
                        foreach (var item in temp.Result)
                        {
                            // The "F" format uses the current culture's default decimal digits.
                            // With two digits, a ParamA of 3.5 becomes "3.50".
                            var strParamA = $"{item.ParamA:F}";
                            var strParamB = $"{item.ParamB:F}";
                            // Condition codes 0 to 6 map to readable text, with A and B as
                            // thresholds in codes 2 to 6. Any other code shows "NULL".
                            var strCondition = item.Condition switch
                            {
                                0 => "开关OFF",
                                1 => "开关ON",
                                2 => "数值小于" + strParamA,
                                3 => "数值大于" + strParamA,
                                4 => "数值大于" + strParamA + "且小于" + strParamB,
                                5 => "数值小于" + strParamA + "或大于" + strParamB,
                                6 => "数值等于" + strParamA,
                                _ => "NULL"
                            };

                            var data = new LinkageModel()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                PointName = item.PointName,
                                Source = item.Source,
                                Condition = item.Condition,
                                StrCondition = strCondition,
                                Content = item.Content,
                                Status = item.Status,
                                Level = item.Level,
                                PushMode = item.PushMode,
                                CreateTime = item.CreateTime
                            };

                            m_triggerList.Add(item);
                            ListModelData.Add(data);
                        }

                        // The same List instance is reassigned and it raises no change events.
                        // Setting ItemsSource to null first makes the ListView rebind and show the
                        // new contents.
                        lv_trigger.ItemsSource = null;
                        lv_trigger.ItemsSource = ListModelData;
                    }
                    else
                    {
                        lv_trigger.ItemsSource = null;
                        lv_trigger.ItemsSource = ListModelData;
                    }
                }
                else if (temp.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(temp.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The detail page receives the display model, not the raw IotTrigger.
            var model = e.SelectedItem as LinkageModel;
            Navigation.PushAsync(new TriggerDetailPage(model));
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddTriggerPage());
        }
    }
}
