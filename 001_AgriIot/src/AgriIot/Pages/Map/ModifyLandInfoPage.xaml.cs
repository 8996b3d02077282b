using System;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyLandInfoPage : ContentPage
    {
        /// <summary>
        /// The land record this page edits, taken from the constructor's first argument.
        /// </summary>
        private IotLandInput m_land;
        /// <summary>
        /// A key chosen by the caller, such as "Name" or "Area", that decides which label text
        /// UpdateData shows.
        /// </summary>
        private string m_typeParam;

        /// <summary>
        /// The parent object implementing IDataUpdatable, stored from the constructor's third
        /// argument.
        /// </summary>
        private IDataUpdatable m_parentReload;

        public ModifyLandInfoPage(IotLandInput land, string param, IDataUpdatable updatable)
        {
            InitializeComponent();
            this.m_typeParam = param;
            this.m_land = land;
            // The labels are filled from the key before the entry's change handler is attached.
            UpdateData(param);
            this.edtValue.TextChanged += EdtValue_TextChanged;
            m_parentReload = updatable;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Pops this page off the navigation stack without saving, which returns to the calling
            // page.
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a change made while the button is disabled does anything here; once it is
            // enabled, later keystrokes skip this block.
            if (!this.btnSave.IsEnabled)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;

            }
        }

        private void UpdateData(string typeParam)
        {
            // Starts from a shared prefix and appends a suffix for each known key; an unknown or
            // null key leaves just the prefix in both labels.
            string tmp = "地块";

            if (typeParam == "Name")
            {
                tmp = tmp + "名称";
            }
            else if (typeParam == "Altitude")
            {
                tmp = tmp + "经纬度";
            }
            else if (typeParam == "Area")
            {
                tmp = tmp + "面积";
            }
            else if (typeParam == "Crop")
            {
                tmp = tmp + "覆盖物";
            }
            else if (typeParam == "SoilType")
            {
                tmp = tmp + "土壤类型";
            }
            else if (typeParam == "Description")
            {
                tmp = tmp + "地块描述";
            }
            // The title puts a leading word before the same text that lbl_text shows.
            this.lbl_title.Text = "修改" + tmp;
            this.lbl_text.Text = tmp;

        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {

        }
    }
}
