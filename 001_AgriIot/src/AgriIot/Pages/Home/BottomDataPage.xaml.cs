/*
 * Shows a titled list of rows handed in by the caller. The constructor stores the rows and a
 * header choice, and each appearance shows one of two headers, binds the rows and sizes the list
 * to fit them. The back handler leaves the page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomDataPage : ContentPage
    {
        bool m_disposed = false;
        bool m_showTitle;
        List<DoubleListChangeOneListModel> m_bottomList;
        public BottomDataPage(List<DoubleListChangeOneListModel> bottomList, string Name, bool isShwoTitle)
        {
            InitializeComponent();
            lblTitle.Text = Name;
            m_bottomList = bottomList;
            m_showTitle = isShwoTitle;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (m_showTitle)
            {
                DataTitle.IsVisible = true;
            }
            else
            {
                DataTitleTwo.IsVisible = true;
            }
            lvwData.ItemsSource = m_bottomList;
            // Each row is given 36 units, so 5 rows request a height of 180.
            lvwData.HeightRequest = m_bottomList.Count * 36;
        }

        #region 触发事件
        /// <summary>
        /// 返回
        /// </summary>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag lets only the first tap pop the page; later taps do nothing.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        #endregion
    }
}
