/*
 * A list cell shows one trigger's on/off state with a check box and a coloured label, and sends
 * the new status to the server when the user toggles the box. OnAppearing draws the view from the
 * bound model before it sets b_load, so check-box events raised during that first draw are
 * ignored. On a toggle, the model's fields are copied into an API object with the new status and
 * sent with a put request; the model and view are updated only when the server reports success.
 */
using AgriIot.DataLogic;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANOROTriggerViewCell : ViewCell
    {
        public DRANOROTriggerViewCell()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stays false until the first OnAppearing finishes and is never reset.
        /// </summary>
        bool b_load;
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var model = (BindingContext as DRANOROTriggerModel);
            // A status of 1 means open; a null model skips drawing, but b_load is still set.
            if (model != null) UpdateOpenView(model.Status == 1);
            b_load = true;
        }

        void UpdateOpenView(bool bOpen)
        {
            // Callers invoke this only after checking that BindingContext holds a
            // DRANOROTriggerModel.
            var itemModel = (BindingContext as DRANOROTriggerModel);

            lbl_open.Text = itemModel.StrStatus;
            if (bOpen)
            {
                // Setting IsChecked raises CheckedChanged; on first appearance b_load is still
                // false, so the handler returns at once.
                check_box.IsChecked = true;
                check_box.Color = Color.Green;
                lbl_open.TextColor = Color.Green;
            }
            else
            {
                // The closed branch only resets colours and does not clear IsChecked.
                check_box.Color = Color.Black;
                lbl_open.TextColor = Color.Black;
            }

        }

        private async void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (!b_load) return;
            var itemModel = BindingContext as DRANOROTriggerModel;

            if (itemModel != null)
            {
                // Any exception from the request is caught below and shown as a network alert.
                try
                {
                    var objTri = new Api.Models.DRANOROTrigger()
                    {
                        Id = itemModel.Id,
                        Name = itemModel.Name,
                        DeviceCode = itemModel.DeviceCode,
                        PointName = itemModel.PointName,
                        PointRegister = itemModel.PointRegister,
                        DeviceName = itemModel.DeviceName,
                        Cdtn = itemModel.Cdtn,
                        ParamA = itemModel.ParamA,
                        ParamB = itemModel.ParamB,
                        AlarmLevel = itemModel.AlarmLevel,
                        Status = e.Value ? 1 : 0,
                    };
                    // The device id and trigger id select the record; objTri carries the full
                    // trigger with the toggled status.
                    var result = await Api.ApiClient.GetInstance().PutWaterFertilizerTriggerAsync(itemModel.DRANORO_DeviceId, itemModel.Id, objTri);
                    // A result status of 0 means success; only then is the model's Status changed.
                    if (result.Status == 0)
                    {
                        itemModel.Status = e.Value ? 1 : 0;
                        UpdateOpenView(e.Value);

                        DependencyService.Get<Serve.IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        // On failure the server's message is shown and the model keeps its old
                        // status.
                        DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                    }
                }
                catch (Exception) { DependencyService.Get<Serve.IMessage>().ShortAlert($"您的网络信号弱或网络异常"); }
            }
        }
    }
}
