/*
 * Shows a text report for one period: when the page appears, each feature of the period passed to
 * the constructor is copied into a model, and those models fill the title, a joined name list, a
 * list view sized to its rows and an editor with one status line per feature. The back button pops
 * the page only once.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api.Models;
using AgriIot.DataLogic;

namespace AgriIot.Pages.Home.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextReportPage : ContentPage
    {
        //是否释放
        bool m_disposed = false;
        //诊断项目名字
        string m_allPointNames;
        //当前周期
        CurrentPeriod m_currentPeriod;
        //模型列表
        List<IndicatorFeatrueModel> m_featureModels = new List<IndicatorFeatrueModel>();
        /// <summary>
        /// Only stores the period; its Features are read in OnAppearing, so they must be set before
        /// the page is shown.
        /// </summary>
        public TextReportPage(CurrentPeriod period)
        {
            InitializeComponent();

            m_currentPeriod = period;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            IndicatorFeatrue[] temp = m_currentPeriod.Features;
            int j = 0;
            string strDataCompare = "";
            foreach (var item in temp)
            {
                m_allPointNames += item.Name;
                IndicatorFeatrueModel indicatorFeatrueModel = new IndicatorFeatrueModel
                {
                    Id = item.Id,
                    Name = item.Name,
                    DataType = item.DataType,
                    Unit = item.Unit,
                    Low = item.Low,
                    High = item.High,
                    Value = item.Value,
                    UpdateTime = item.UpdateTime,
                    PointId = item.PointId,
                    Status=item.Status
                };
                m_featureModels.Add(indicatorFeatrueModel);
                // Report lines are numbered from zero, so the first feature gives "0、" followed by
                // its name and status.
                strDataCompare += $"{j}、{indicatorFeatrueModel.Name}的{indicatorFeatrueModel.StrStatus}\n";
                // The separator is skipped after the last feature, so features A, B and C give
                // "A、B、C".
                if (j != temp.Length - 1)
                {
                    m_allPointNames += "、" ;
                }
                j++;
            }
            lbl_title.Text = m_currentPeriod.Name;
            //点位名字显示
            if (m_featureModels.Count > 0)
            {
                lbl_points.Text = m_allPointNames;
                lvw_points.ItemsSource = m_featureModels;
                //动态显示高度
                lvw_points.HeightRequest = lvw_points.RowHeight * m_featureModels.Count;
            }
            editor_report.Text = strDataCompare;


        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The flag set under the lock means repeated taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    //关闭页面
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
    }
}
