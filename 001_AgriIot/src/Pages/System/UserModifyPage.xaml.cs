/*
 * Edits one field of a user's profile and saves it through the API. The constructor takes the
 * user, the starting text for the entry, which field is being edited and the parent page to
 * notify. OnAppearing sets the field's title on the page's labels. On save, the text is trimmed
 * and checked, then a UserInput is built that copies every other field from the stored user and
 * replaces only the edited one. If the server accepts it, the parent's IsDataReUpdate flag is set
 * and the page closes; otherwise a short message is shown and the page stays open.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserModifyPage : ContentPage
    {
        /// <summary>
        /// The TextChanged handler is attached only after the entry is filled with the current
        /// value, so that prefill does not enable the save button; only an edit by the user does.
        /// </summary>
        public UserModifyPage(User user, string param, UserModifyEnum modifyEnum, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_currentModify = modifyEnum;
            m_userInfo = user;
            edit_name.Text = param;
            m_parentUpdate = dataUpdatable;
            edit_name.TextChanged += EdtValue_TextChanged;
        }

        /// <summary>
        /// Source of the unchanged fields copied into every save request.
        /// </summary>
        private User m_userInfo;//用户信息
        /// <summary>
        /// Filled by UpdateViews and reused in the empty-input alert; it stays empty if the edit
        /// type matches no case.
        /// </summary>
        private string m_modify_title = "";//要修改的标题信息
        private UserModifyEnum m_currentModify;//当前的修改类型
        /// <summary>
        /// Only its IsDataReUpdate flag is touched, and only after a successful save.
        /// </summary>
        private IDataUpdatable m_parentUpdate;//父节点，用于修改成功之后更新界面或者数据

        protected override void OnAppearing() {
            base.OnAppearing();
            UpdateViews();
        }

        private void IbtnBack_Click(object sender, EventArgs e) {
            // Going back this way leaves the parent's flag unset, so nothing is reported as
            // changed.
            Navigation.PopAsync();
        }


        /// <summary>
        /// 更新界面
        /// </summary>
        private void UpdateViews()
        {
            switch (m_currentModify)
            {
                case UserModifyEnum.U_RealName:
                    m_modify_title = "用户姓名";
                    break;
                case UserModifyEnum.U_NickName:
                    m_modify_title = "用户昵称";
                    break;
                case UserModifyEnum.U_Phone:
                    m_modify_title = "用户电话";
                    break;
                case UserModifyEnum.U_Wechat:
                    m_modify_title = "用户微信";
                    break;
                case UserModifyEnum.U_Email:
                    m_modify_title = "用户邮箱";
                    break;
            }
            // The title and the bottom label always show the same text.
            lbl_title.Text = m_modify_title;
            lbl_bottom.Text = m_modify_title;
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Trimming means input of only spaces counts as empty and gets the alert instead of
            // being sent.
            string newParam = edit_name.Text.Trim();
            if (string.IsNullOrEmpty(newParam))
            {
                await DisplayAlert(string.Empty, "没有输入" + m_modify_title + "，请重新填写", "确定");
                return;
            }
            UserInput userInput;
            // Each case sends the whole record: all seven fields are copied from the stored user
            // and only the one being edited takes the new text. For example, editing the nickname
            // still sends the current real name, phone, email, sign, WeChat and head path. An edit
            // type with no case here sends nothing and shows no message.
            switch (m_currentModify)
            {
                case UserModifyEnum.U_RealName://修改真实姓名
                    userInput = new UserInput()
                    {
                        RealName = newParam,
                        Phone = m_userInfo.Phone,
                        Email = m_userInfo.Email,
                        NickName = m_userInfo.NickName,
                        Sign = m_userInfo.Sign,
                        Wechat = m_userInfo.Wechat,
                        HeadPath = m_userInfo.HeadPath
                    };
                    await ModifyUserInfo(userInput);
                    break;
                case UserModifyEnum.U_NickName://修改昵称
                    userInput = new UserInput()
                    {
                        RealName = m_userInfo.RealName,
                        Phone = m_userInfo.Phone,
                        Email = m_userInfo.Email,
                        NickName = newParam,
                        Sign = m_userInfo.Sign,
                        Wechat = m_userInfo.Wechat,
                        HeadPath = m_userInfo.HeadPath
                    };
                    await ModifyUserInfo(userInput);
                    break;
                case UserModifyEnum.U_Phone://修改电话
                    // The phone is sent only if both checks pass; otherwise a toast is shown and
                    // the page stays open for another try.
                    if (!newParam.IsHandset() || !newParam.IsPhoneNumberValid())
                    {
                        DependencyService.Get<IMessage>().ShortAlert("手机号/电话号不合法，请重新输入");
                        return;
                    }
                    userInput = new UserInput()
                    {
                        RealName = m_userInfo.RealName,
                        Phone = newParam,
                        Email = m_userInfo.Email,
                        NickName = m_userInfo.NickName,
                        Sign = m_userInfo.Sign,
                        Wechat = m_userInfo.Wechat,
                        HeadPath = m_userInfo.HeadPath
                    };
                    await ModifyUserInfo(userInput);
                    break;
                case UserModifyEnum.U_Wechat://修改微信
                    userInput = new UserInput()
                    {
                        RealName = m_userInfo.RealName,
                        Phone = m_userInfo.Phone,
                        Email = m_userInfo.Email,
                        NickName = m_userInfo.NickName,
                        Sign = m_userInfo.Sign,
                        Wechat = newParam,
                        HeadPath = m_userInfo.HeadPath
                    };
                    await ModifyUserInfo(userInput);
                    break;
                case UserModifyEnum.U_Email://修改邮箱
                    // A failed email check returns before any request, the same way as the phone
                    // check.
                    if (!newParam.IsEmail()) {
                        DependencyService.Get<IMessage>().ShortAlert("邮箱格式不合法，请重新输入");
                        return;
                    }
                    userInput = new UserInput()
                    {
                        RealName = m_userInfo.RealName,
                        Phone = m_userInfo.Phone,
                        Email = newParam,
                        NickName = m_userInfo.NickName,
                        Sign = m_userInfo.Sign,
                        Wechat = m_userInfo.Wechat,
                        HeadPath = m_userInfo.HeadPath
                    };
                    await ModifyUserInfo(userInput);
                    break;
            }
        }

        /// <summary>
        /// 调用接口修改用户信息
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private async Task ModifyUserInfo(UserInput input)
        {
            try
            {
                Result result = await ApiClient.GetInstance().ModifyUserInfoAsync(input);
                // Status 0 counts as success; any other status shows the server's own message and
                // leaves the page open.
                if (result.Status == 0)
                {
                    // The flag is set before the page is popped, so it is already in place when
                    // the parent page comes back.
                    m_parentUpdate.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception in the try block, including one from popping the page, shows the
                // same network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 值改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change does anything: it turns the button white and enables it, and
            // later changes skip this block.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
    }
}
