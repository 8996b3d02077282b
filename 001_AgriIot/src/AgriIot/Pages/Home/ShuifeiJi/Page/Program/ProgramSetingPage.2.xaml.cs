/*
 * Code-behind for a program-settings page that works with the view model returned by
 * ProgramSetingViewModel.GetInstance() and the shared DataYesNo holder. On construction it binds
 * that view model and fills DataYesNo's device codes from the selected theme. Each time the page
 * appears, it either copies the creation models of an existing program into DataYesNo and picks
 * tab 1, or clears DataYesNo and picks tab 0. UpdateContext rebinds the program list on the main
 * thread. Tapping a checkbox row asks for confirmation, then sends a toggled status through
 * SpecialMessage.
 */
using AgriIot.Api;
using AgriIot.Api.Program;
using AgriIot.Pages.Home.Page.Program.AddNew;
using AgriIot.Serve;
using ValvoRix;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {

        public ProgramSetingPage()
        {
            this.Title = "程序设置";
            // The binding context is set before InitializeComponent and init, and init reads the
            // same view model.
            BindingContext = ProgramSetingViewModel.GetInstance();
            InitializeComponent();
            init();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing(); 
            // When a program model is present, its switch, sensor, time and settings models and
            // its device codes are copied into DataYesNo. Otherwise every DataYesNo field is
            // nulled, so state from an earlier visit is not carried into a new program.
            if (ProgramSetingViewModel.CreateProgramSetingModel.ProgramModel != null)
            {   
                ProgramSetingViewModel.CreateProgramSetingModel.StCreateProgramTab.TabCreateIndex = 1;
                DataYesNo.Model = 0;
                DataYesNo.SvrDevCodeList = ProgramSetingViewModel.CreateProgramSetingModel.SelThemeModel.DeviceCode;
                DataYesNo.CreateSwitchModel = ProgramSetingViewModel.CreateProgramSetingModel.CreateSwitchModel;
                DataYesNo.CreateSensorModel = ProgramSetingViewModel.CreateProgramSetingModel.CreateSensorModel;
                DataYesNo.CreateTimeModel = ProgramSetingViewModel.CreateProgramSetingModel.CreateTimeModel;
                DataYesNo.CreateProgramSetingModel = ProgramSetingViewModel.CreateProgramSetingModel;
            }
            else
            {
                // The current theme is carried into the creation model before the reset. If no
                // theme is selected, the creation model keeps whatever theme it already had.
                if (ProgramSetingViewModel.SelThemeModel != null)
                {
                    ProgramSetingViewModel.CreateProgramSetingModel.SelThemeModel = ProgramSetingViewModel.SelThemeModel;
                }
                ProgramSetingViewModel.CreateProgramSetingModel.StCreateProgramTab.TabCreateIndex = 0;
                ProgramSetingViewModel.CreateProgramSetingModel.ProgramModel = null;
                DataYesNo.Model = 0;
                DataYesNo.SvrDevCodeList = null;
                DataYesNo.StCreateProgramTab = null;
                DataYesNo.CreateSwitchModel = null;
                DataYesNo.CreateSensorModel = null;
                DataYesNo.CreateTimeModel = null;
                DataYesNo.CreateProgramSetingModel = null;
            }
        }

        public void UpdateContext()
        {
            // LvProgram's binding context is a UI property, so the change is queued on the main
            // thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (ProgramSetingViewModel.SelThemeModel != null
                && ProgramSetingViewModel.PagePrevTo != null)
                {
                    if (ProgramSetingViewModel.PagePrevTo is EditThemePage)
                    {
                        if (ProgramSetingViewModel.SelThemeModel.
                            ThemeModel.Id != ProgramSetingViewModel.SelThemeModel.Id)
                        {
                            ProgramSetingViewModel.SelThemeModel.ThemeModel
                                = ProgramSetingViewModel.SelThemeModel.ThemeModel;
                        }
                    }
                }
                // The list is rebound on every call, even when SelThemeModel is null, which leaves
                // the list with a null context.
                LvProgram.BindingContext = ProgramSetingViewModel.SelThemeModel;
            });

        }

        private void init()
        {
            DataYesNo.Model = 0;
            
            // Device codes come from the selected theme and are null when no theme is chosen.
            if (ProgramSetingViewModel.SelThemeModel != null)
            {
                DataYesNo.SvrDevCodeList = ProgramSetingViewModel.SelThemeModel.DeviceCode;
            }
            else 
            {
                DataYesNo.SvrDevCodeList = null;
            }
        }

        async void OnSelectionChanged(
            System.Object sender,
            Xamarin.Forms.SegmentSelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the selection right after a tap keeps the tapped row from staying highlighted.
        /// </summary>
        void LbvTheme_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            // Taps are ignored while IsRefresh is true, or when the sender is not a StackLayout
            // bound to a SelThemeModel.
            if (ProgramSetingViewModel.GetInstance().IsRefresh == false)
            {
                if (sender is StackLayout bay)
                {
                    if (bay.BindingContext is SelThemeModel data)
                    {
                        bool status;
                        // The requested status is the inverse of BStatus, so true becomes false
                        // and false becomes true.
                        if (data.BStatus == true)
                        {
                            status = false;
                        }
                        else
                        {
                            status = true;
                        }
                        bool confirm = await DisplayAlert("温馨提示", "确定要执行程序吗？", "确定", "取消");
                        // SetData runs only after the user confirms, with "Program", the item's Id
                        // and the new status. BStatus itself is not changed here, and cancelling
                        // leaves everything as it was.
                        if (confirm == true) SpecialMessage.SetData("Program", data.Id, status);
                    }
                }
            }

        }
    }
}
