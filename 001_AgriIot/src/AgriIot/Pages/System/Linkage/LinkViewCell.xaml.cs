/*
 * A list cell that shows a linkage item's execution status and an enable checkbox. When the user
 * toggles the checkbox, it sends the new state to the API. On success it updates the bound model
 * and the colours; on failure or an exception it puts the checkbox back. The b_load flag blocks
 * the handler while the cell first appears and while RevertCheck resets the box.
 */
using System;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkViewCell : ViewCell
    {
        /// <summary>
        /// Stays false until the cell first appears, so checked changes made by code at that point
        /// do not call the API.
        /// </summary>
        private bool b_load = false;
        public LinkViewCell()
        {
            InitializeComponent();

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            var item = BindingContext as DataLogic.LinkageModel;
            if (item != null)
            {
                // This runs before b_load becomes true, so setting IsChecked here only draws the
                // saved state and sends no request.
                UpdateOpenView(item.BStatus);
            }
            b_load = true;
        }
        private void UpdateOpenView(bool bOpen)
        {
            var item = BindingContext as DataLogic.LinkageModel;
            lbl_open.Text = item.StrExecStatus;
            if (bOpen)
            {
                check_box.IsChecked = true;
                check_box.Color = Color.Green;
                lbl_open.TextColor = Color.Green;
            }
            else
            {
                check_box.Color = Color.Black;
                lbl_open.TextColor = Color.Black;
            }
        }

        private void RevertCheck(DataLogic.LinkageModel item)
        {
            // Clearing the flag makes the CheckedChanged event raised by the next assignment
            // return at once, so restoring the old value does not trigger a second API call.
            b_load = false;
            check_box.IsChecked = item.BStatus;
            b_load = true;
        }

        async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!b_load)
                return;
            var bindingContext = this.BindingContext;
            var itemModel = bindingContext as DataLogic.LinkageModel;
            if (itemModel != null)
            {
                try
                {
                    var ret = await Api.ApiClient.GetInstance().ModifyLinkIsEnableAsync(itemModel.Id, e.Value);
                    // A Status of 0 counts as success; any other value shows the server's Msg and
                    // undoes the toggle.
                    if (ret.Status == 0)
                    {
                        // BStatus changes only after a confirmed success, so it always holds the
                        // state RevertCheck restores.
                        itemModel.BStatus = e.Value;
                        UpdateOpenView(e.Value);
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        RevertCheck(itemModel);
                        DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                    }

                }
                catch (Exception)
                {
                    // Network or other exceptions also return the box to the last confirmed
                    // BStatus.
                    RevertCheck(itemModel);
                    DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                }
            }
        }
    }
}
