/*
 * Xamarin.Forms page, compiled from XAML, that holds a land's id, name and optional coordinates,
 * and receives alarm message lists through IDataUpdatable.
 */
using AgriIot.Models.Entities;
using AgriIot.Serve;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDevicesPage : ContentPage,IDataUpdatable
    {
        public string LandId { set; get; }
        public string LandName { set; get; }
        /// <summary>
        /// Both coordinates start null, so check HasValue before reading them.
        /// </summary>
        public double? mlat = null, mlng = null;
        
        public LandDevicesPage()
        {
            // Loads the XAML layout, so it must run before any named page element is used.
            InitializeComponent();
        }
        public void UpdateData(List<AlarmMessageDto> datas)
        {

        }
        private void SetPin(double sw_lat, double sw_lng, double ne_lat, double ne_lng)
        {
        }
    }
}
