/*
 * Loads four frequency-point values for the device gateway whose id is given to the constructor,
 * shows them in four entry fields, and sends edited values back. That stored id is the state both
 * paths share: OnAppearing uses it to fetch the record through ApiClient's GetDevicegatewayAsync,
 * and BtnSave_Click uses it to call ModifyFrepointsAsync. Saving checks the fields in order, one
 * to four, and stops at the first bad one with a short alert. The request is sent only when all
 * four pass. The back button pops the page without saving.
 */
using AgriIot.Api;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Modify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FrePointModifyPage : ContentPage
    {
        /// <summary>
        /// Both the load on appearing and the save read this id, so they always act on the same
        /// gateway record.
        /// </summary>
        readonly int m_id;
        public FrePointModifyPage(int id)
        {
            InitializeComponent();
            m_id = id;
            // The save button is enabled and given a white background at construction, before any
            // data has loaded.
            btnSave.IsEnabled = true;
            btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
        }
        /// <summary>
        /// This runs each time the page becomes visible, so coming back to it reloads the server
        /// values and overwrites any unsaved edits in the fields.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await InitializeAsync(m_id);
        }
        async global::System.Threading.Tasks.Task InitializeAsync(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicegatewayAsync(id);
                // The fields are filled only when Status is 0 and a result object is present.
                // Otherwise, or if the request throws, they keep their current text.
                if (result.Status == 0 && result.Result != null)
                {
                    var data = result.Result;
                    // Each value is shown through ToString, so 7 appears as "7". BtnSave_Click
                    // later reads these strings back with int.TryParse.
                    edtfrePoint1.Text = data.FrePoint1.ToString();
                    edtfrePoint2.Text = data.FrePoint2.ToString();
                    edtfrePoint3.Text = data.FrePoint3.ToString();
                    edtfrePoint4.Text = data.FrePoint4.ToString();
                }
            }
            catch { }
        }
        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        async void BtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Every field goes through the same three checks. Null or empty text, text that
                // int.TryParse rejects (such as "3.5" or "abc"), and an integer outside 0 to 31
                // each raise an alert and return. When one fails, the later fields are not checked
                // and nothing is sent. 0 and 31 pass; -1 and 32 fail.
                int frePoint1, frePoint2, frePoint3, frePoint4;
                string str_frePoint1 = edtfrePoint1.Text;
                if (!string.IsNullOrEmpty(str_frePoint1))
                {
                    if (int.TryParse(str_frePoint1, out frePoint1))
                    {
                        if (frePoint1 < 0 || frePoint1 > 31)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("频点范围0-31，两边可取");
                            return;
                        }
                    }
                    else
                    {
                        DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                    return;
                }
                string str_frePoint2 = edtfrePoint2.Text;
                if (!string.IsNullOrEmpty(str_frePoint2))
                {
                    if (int.TryParse(str_frePoint2, out frePoint2))
                    {
                        if (frePoint2 < 0 || frePoint2 > 31)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("频点范围0-31，两边可取");
                            return;
                        }
                    }
                    else
                    {
                        DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                    return;
                }
                string str_frePoint3 = edtfrePoint3.Text;
                if (!string.IsNullOrEmpty(str_frePoint3))
                {
                    if (int.TryParse(str_frePoint3, out frePoint3))
                    {
                        if (frePoint3 < 0 || frePoint3 > 31)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("频点范围0-31，两边可取");
                            return;
                        }
                    }
                    else
                    {
                        DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                    return;
                }
                string str_frePoint4 = edtfrePoint4.Text;
                if (!string.IsNullOrEmpty(str_frePoint4))
                {
                    if (int.TryParse(str_frePoint4, out frePoint4))
                    {
                        if (frePoint4 < 0 || frePoint4 > 31)
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert("频点范围0-31，两边可取");
                            return;
                        }
                    }
                    else
                    {
                        DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                        return;
                    }
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("请输入整数，范围0—31，两边可取");
                    return;
                }
                // This line is reached only when all four values parsed and are in range. Every
                // failure branch above returns, which is what makes frePoint1 to frePoint4
                // definitely assigned here.
                var Result = await AgriIot.Api.ApiClient.GetInstance().ModifyFrepointsAsync(m_id, frePoint1, frePoint2, frePoint3, frePoint4);
                // Status 0 counts as success. Any other status shows the server's Msg text as the
                // alert.
                if (Result.Status == 0)
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("保存成功");
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert(Result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the steps above, including a failed request, ends in this
                // single network-error alert.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
