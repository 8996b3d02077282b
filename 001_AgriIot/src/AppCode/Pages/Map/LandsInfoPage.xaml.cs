/*
 * Shows one land's details, fetched by id from the API client and bound as the page's
 * BindingContext. The fetch runs on the first appearance and again on any appearance while
 * IsDataReUpdate is true. The edit page gets this page as its IDataUpdatable so it can set that
 * flag. Leaving by either back path passes a pending re-update up to the parent and clears the
 * load marker.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandsInfoPage : ContentPage, IDataUpdatable
    {
        private bool m_disposed;
        private string m_landId;
        /// <summary>
        /// 0 means not yet loaded and 1 means loaded, and it is only read and written through
        /// volatile operations.
        /// </summary>
        private int m_dataLoad;

        private IotLandDetail m_currentLandInfo;
        /// <summary>
        /// The parent page, which gets IsDataReUpdate set when this page closes with an update
        /// pending.
        /// </summary>
        private IDataUpdatable m_parentReload;

        // 调用者更新后，需要进行update
        public bool IsDataReUpdate { get; set; }

        public LandsInfoPage(string landId, IDataUpdatable updatable)
        {
            InitializeComponent();

            m_landId = landId;
            m_parentReload = updatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (global::System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await GetLandInfo();
                // Marked loaded even if the fetch threw or returned a nonzero status, so a later
                // appearance reloads only while IsDataReUpdate is true.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async global::System.Threading.Tasks.Task GetLandInfo()
        {
            try
            {
                var landInfo = await ApiClient.GetInstance().GetLandByIdAsync(m_landId);
                // Status 0 counts as success; on a null reply or any other status the previous
                // BindingContext stays.
                if (landInfo != null && landInfo.Status == 0)
                {
                    m_currentLandInfo = landInfo.Result;

                    BindingContext = m_currentLandInfo;
                }
            }
            catch
            {
                // 捕获异常, 继续进行
            }
        }

        private void IbtnBack_Click(object sender, global::System.EventArgs e)
        {
            lock (this)
            {
                // Once set, m_disposed stops a repeated tap from popping the page or flagging the
                // parent a second time.
                if (!m_disposed)
                {
                    // 是否有重新update的需求
                    if (IsDataReUpdate && m_parentReload != null)
                    {
                        m_parentReload.IsDataReUpdate = true;
                    }

                    Navigation.PopAsync();
                    m_disposed = true;
                    IsDataReUpdate = false;

                }

                // Reset outside the guard, so it runs on every tap, including taps after the page
                // has closed.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 0);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock(this)
            {
                if (!m_disposed)
                {
                    // 是否有重新update的需求
                    if (IsDataReUpdate && m_parentReload != null)
                    {
                        m_parentReload.IsDataReUpdate = true;
                    }

                    m_disposed = true;
                    IsDataReUpdate = false;
                    global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 0);
                    return base.OnBackButtonPressed();
                }
            }

            // Returning true marks the back press as handled, so a press after the page has closed
            // does nothing.
            return true;
        }

        private void BtnEdit_Click(object sender, global::System.EventArgs e)
        {
            // Passing this page lets the edit page set IsDataReUpdate, which makes the next
            // OnAppearing reload.
            Navigation.PushAsync(new LandInfoEditPage(m_landId, m_currentLandInfo, this));
        }
    }
}
