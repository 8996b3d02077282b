/*
 * Lets the user add a nutrient formula for one device: the save handler checks the name, EC and pH
 * entries, packs eight checkbox choices into an integer, and posts everything through ApiClient.
 * On success it raises the reload flag on the page passed in, leaves this page and shows a
 * confirmation; on failure it shows the server message or a network alert and stays open.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.PeiFang
{
    /// <summary>
    /// 添加配方页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPeiFangPage : ContentPage
    {
        /// <summary>
        /// Device the new formula is posted for; set once in the constructor.
        /// </summary>
        private int m_deviceId;
        private AgriIot.Serve.IDataUpdatable m_parentReload;
        /// <summary>
        /// Names already in use, for the duplicate check on save; may be null, which skips that
        /// check.
        /// </summary>
        private List<string> m_formulaNames;

        public AddPeiFangPage(int devId, AgriIot.Serve.IDataUpdatable dataUpdatable, List<string> formulaNames)
        {
            InitializeComponent();

            m_deviceId = devId;
            m_parentReload = dataUpdatable;
            m_formulaNames = formulaNames;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// 关闭页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            //名称不能为空
            string name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入配方名称");
                return;
            }
            // The match is exact, as List.Contains compares strings with ordinal equality, so
            // names differing only in case are not counted as duplicates.
            if (m_formulaNames != null && m_formulaNames.Contains(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("配方名称已存在，请输入新的配方名称");
                return;
            }
            // EC only has to parse as a number; no range is checked, unlike pH below.
            if (!double.TryParse(entry_ec.Text, out double ecValue))
            {
                DependencyService.Get<IMessage>().ShortAlert("EC值输入错误");
                return;
            }
            if (!double.TryParse(entry_ph.Text, out double phValue))
            {
                DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                return;
            }
            else
            {
                if (phValue < 0 || phValue > 14)
                {
                    DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                    return;
                }
            }

            // Each checked box becomes 1 and each unchecked box 0.
            int a1 = Convert.ToInt32(a_cbox.IsChecked);
            int a2 = Convert.ToInt32(b_cbox.IsChecked);
            int a3 = Convert.ToInt32(c_cbox.IsChecked);
            int a4 = Convert.ToInt32(d_cbox.IsChecked);
            int a5 = Convert.ToInt32(e_cbox.IsChecked);
            int a6 = Convert.ToInt32(f_cbox.IsChecked);
            int a7 = Convert.ToInt32(g_cbox.IsChecked);
            int a8 = Convert.ToInt32(h_cbox.IsChecked);

            // a8 is written first, so it is the highest bit and a1 sits just above seven zero
            // bits; with only a and c checked the string is 000001010000000.
            string bin = a8.ToString() + a7 + a6 + a5 + a4 + a3 + a2 + a1 + "0000000";
            // That example parses to 640, which is 128 for a1 plus 512 for a3.
            int waterData = Convert.ToInt32(bin, 2);
            // The time argument is always 0 from this page.
            await RequestAddFormula(name, ecValue, phValue, 0, waterData);
        }

        private async Task RequestAddFormula(string name, double ecValue, double phValue, int time, int bucket)
        {
            try
            {
                Result result = await ApiClient.GetInstance().PostFormulaDataAsync(m_deviceId, name, ecValue, phValue, time, bucket);
                // Status 0 counts as success; any other status shows the server's Msg and leaves
                // the page open so the input can be corrected.
                if (result.Status == 0)
                {//刷新父界面
                    // The flag is set before the pop, so it is already raised by the time the
                    // previous page shows again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("配方添加成功");
                    return;
                }

                DependencyService.Get<IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                // Any exception from the request, not only a network failure, ends up in this one
                // alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
