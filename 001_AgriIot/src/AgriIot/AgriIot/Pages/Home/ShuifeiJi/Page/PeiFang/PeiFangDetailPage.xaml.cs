/*
 * Lets the user edit or delete one formula of a device. The constructor keeps the device id, the
 * formula, a parent to flag for reload and the other formulas' names. OnAppearing binds the
 * formula and spreads bits 7 to 14 of its Bucket over eight checkboxes. Saving checks the name, EC
 * and PH, packs the checkboxes back into a bucket and sends an update. Deleting checks the user
 * level and asks for confirmation first. When either request succeeds, the parent's IsDataReUpdate
 * is set and the page is popped.
 */
using System;
using System.Collections.Generic;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.PeiFang
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PeiFangDetailPage : ContentPage
    {
        private int m_deviceId;
        private Api.Models.Formula m_currentFormula;
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Names the edited formula must not take; the page keeps its own copy, so the caller's
        /// list is left unchanged.
        /// </summary>
        private readonly List<string> m_formulaNames = new List<string>();

        public PeiFangDetailPage(int id, Formula formula,IDataUpdatable dataUpdatable,List<string> formulaNames)
        {
            InitializeComponent();
            m_deviceId = id;
            m_currentFormula = formula;
            m_parentReload = dataUpdatable;
            m_formulaNames.AddRange(formulaNames);
            // Drops the formula's own name (its first occurrence only), so saving under the
            // unchanged name is not reported as a duplicate.
            m_formulaNames.Remove(formula.Name);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = m_currentFormula;
            int bucket = m_currentFormula.Bucket;
            // Checkbox a reads bit 7 and h reads bit 14; for example, a bucket of 384 (bits 7 and
            // 8) checks only a and b.
            a_cbox.IsChecked = ((bucket >> 7) & 1) == 1;
            b_cbox.IsChecked = ((bucket >> 8) & 1) == 1;
            c_cbox.IsChecked = ((bucket >> 9) & 1) == 1;
            d_cbox.IsChecked = ((bucket >> 10) & 1) == 1;
            e_cbox.IsChecked = ((bucket >> 11) & 1) == 1;
            f_cbox.IsChecked = ((bucket >> 12) & 1) == 1;
            g_cbox.IsChecked = ((bucket >> 13) & 1) == 1;
            h_cbox.IsChecked = ((bucket >> 14) & 1) == 1;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入配方名称");
                return;
            }
            // Contains is an exact, case-sensitive match against the other names.
            if (m_formulaNames != null && m_formulaNames.Contains(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("配方名称已存在，请输入新的配方名称");
                return;
            }
            // EC only has to parse as a double; no range is checked.
            if (!double.TryParse(entry_ec.Text, out var ecValue))
            {
                DependencyService.Get<IMessage>().ShortAlert("EC值输入错误");
                return;
            }
            // PH must parse and lie in 0 to 14 inclusive.
            if (double.TryParse(entry_ph.Text, out var phValue) == false || (phValue < 0 || phValue > 14))
            {
                DependencyService.Get<IMessage>().ShortAlert("PH值输入错误，范围0-14");
                return;
            }

            int t_a_cbox = Convert.ToInt32(a_cbox.IsChecked);
            int t_b_cbox = Convert.ToInt32(b_cbox.IsChecked);
            int t_c_cbox = Convert.ToInt32(c_cbox.IsChecked);
            int t_d_cbox = Convert.ToInt32(d_cbox.IsChecked);
            int t_e_cbox = Convert.ToInt32(e_cbox.IsChecked);
            int t_f_cbox = Convert.ToInt32(f_cbox.IsChecked);
            int t_g_cbox = Convert.ToInt32(g_cbox.IsChecked);
            int t_h_cbox = Convert.ToInt32(h_cbox.IsChecked);
            // Builds a binary string with h as the highest bit, and the seven trailing zeros put a
            // at bit 7. With only a and c checked, the string is "000001010000000", which is 640.
            // Bits outside 7 to 14 of the old Bucket are not kept.
            var str = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}0000000", t_h_cbox, t_g_cbox, t_f_cbox, t_e_cbox,
                t_d_cbox, t_c_cbox, t_b_cbox, t_a_cbox);
            int t_bucket = Convert.ToInt32(str, 2);
            // The time argument is always sent as 0 from this page.
            await RequestModifyFormula(name, ecValue, phValue, 0, t_bucket);
        }

        private async global::System.Threading.Tasks.Task RequestModifyFormula(string name, double ecValue, double phValue, int time, int bucket)
        {
            try
            {
                var result = await ApiClient.GetInstance().PutFormulaDataAsync(m_deviceId, m_currentFormula.Id, name,
                    ecValue, phValue, time, bucket);
                // A Status of 0 means success. Any other value shows the server's Msg and leaves
                // the page open for another try.
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("配方修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
             }
            catch (Exception)
            {
                // Any exception in the request, reload flag or navigation is shown as a network
                // problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void Delete_PeiFang_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are stopped before the confirmation or any request.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (await DisplayAlert(string.Empty, "是否要删除配方?", "是", "否"))
                {
                    var result = await ApiClient.GetInstance()
                        .DeleteWaterFertilizerFormulaAsync(m_deviceId, m_currentFormula.Id);
                    if (result.Status == 0)
                    {
                        // The reload flag, pop and toast run on the main thread, and the pop is
                        // not awaited.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // Unlike a failed save, a failed delete still leaves the page before
                        // showing the server's message.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
