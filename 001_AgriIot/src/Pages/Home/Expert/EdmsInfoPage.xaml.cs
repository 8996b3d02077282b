/*
 * Shows one question's details by binding it as the page's binding context each time the page
 * appears, and lets the user go back or delete the question. Deletion checks the API client's
 * Level, asks for confirmation and calls the delete API. On success it sets the parent's
 * IsDataReUpdate flag before popping, so the previous page knows to reload.
 */
using System;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.EDMS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EdmsInfoPage : ContentPage
    {
        readonly IDataUpdatable m_parentReload;
        QuestionModel m_question;
        bool m_disposed;
        public EdmsInfoPage(QuestionModel question, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_question = question;           
            m_parentReload = dataUpdatable;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            InitData();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and m_disposed flag let only the first back tap pop the page, so rapid taps
            // don't pop twice.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private void InitData()
        {
            if(m_question == null)
            {
                return;
            }
            // Null or empty photos get a default image; this changes the passed-in question object
            // itself.
            if (string.IsNullOrEmpty(m_question.Photo))
            {
                m_question.Photo = "task_default.png";
            }
            this.BindingContext = m_question;
        }
        private async void Delete_Record_Tapped(object sender, EventArgs e)
        {
            // Users above level 3 are refused before any confirmation dialog is shown.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                bool isOK = await this.DisplayAlert(string.Empty, "是否要删除问题?", "是", "否");
                if (isOK)
                {
                    Result result = await ApiClient.GetInstance().DeleteQuestionAsync(m_question.Id);
                    // Status 0 means success; any other status still leaves the page and shows the
                    // server's Msg.
                    if (result.Status == 0)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            this.m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                // Any exception here, including from a dialog or navigation, is reported as a
                // network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");

            }
        }
    }
}
