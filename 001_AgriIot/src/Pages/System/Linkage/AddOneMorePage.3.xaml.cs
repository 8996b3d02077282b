using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Domains;
using AgriIot.Services;
using AgriIot.ViewModels;
using static AgriIot.Pages.MainPage;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        #region Constructor

        /// <summary>
		/// Initializes a new instance of the <see cref="AddOneMorePage"/> class.
		/// New AddOneMorePage
		/// </summary>
		public AddOneMorePage()
        {
            #region Set XAML

            // Builds the page's controls from its XAML markup, so it must run before the
            // constructor touches rb_OpenDetail below.
            this.LoadFromXaml(typeof(AddOneMorePage));

            #endregion

            #region Demo 20220908.1 - Setting Default Active Tab By Index Value

            // Makes rb_OpenDetail the selected tab when the page first opens.
            rb_OpenDetail.IsSelected = true;

            #endregion
        }

        #endregion

        #region Event Click

        #region Point CheckBox CheckedChanged

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                // If the sender is not a CheckBox or its binding context is not a LinkageModel,
                // _data is null and the next line throws, which the catch below handles.
                var _data = (sender as CheckBox).BindingContext as LinkageModel;

                _data.IsClick = e.Value;

                // An empty or null FCode falls back to the DeviceId text, so DeviceId 12 gives
                // "12"; a non-empty FCode is left as it is.
                if (string.IsNullOrEmpty(_data.FCode))
                {
                    _data.FCode = _data.DeviceId.ToString();
                }
            }
            catch (Exception ex)
            {
                // Errors only go to debug output, and the checkbox keeps its new state.
                global::System.Diagnostics.Debug.WriteLine("Point_CheckBox_CheckedChanged: " + ex.Message.ToString());
            }
        }

        #endregion

        #endregion
    }
}
