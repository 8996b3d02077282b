/*
 * Lets a tap on a trigger's list cell switch that trigger on or off on the server. The tap handler
 * takes the LinkageModel from the tapped StackLayout's binding context and sends the inverse of
 * its BStatus through the API client. A zero result status writes the new value into Status and
 * shows a success alert; otherwise the server's message or a network alert is shown.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriggerViewCell : ViewCell
    {
        public TriggerViewCell()
        {
            InitializeComponent();
        }



        protected override void OnAppearing()
        {
            base.OnAppearing();
            var linkageModel = this.BindingContext as LinkageModel;
            if (linkageModel != null)
            {
                this.BindingContext = linkageModel;
            }
        }

        private async void CheckBoxView_Tapped(object sender, global::System.EventArgs e)
        {
            
            // Taps from any other sender type, or with no LinkageModel behind them, do nothing.
            var sd = sender as StackLayout;
            if (sd != null)
            {
                var hh = sd.BindingContext;
                var itemModel = hh as LinkageModel;
                if (itemModel != null)
                {
                    try
                    {
                        // The model changes only after the server accepts, so a refused or failed
                        // call leaves Status as it was.
                        var bValue = !itemModel.BStatus;
                        var result = await ApiClient.GetInstance().ModifyTriggerEnabledAsync(itemModel.Id, bValue);
                        if (result.Status == 0)
                        {
                            // For example, BStatus true gives bValue false, which stores Status 0.
                            itemModel.Status =  (bValue?1:0) ;
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            return;
                        }

                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                    catch (global::System.Exception)
                    {
                        // Every exception from the call, whatever its cause, ends in this one
                        // alert.
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
        }
    }
}
