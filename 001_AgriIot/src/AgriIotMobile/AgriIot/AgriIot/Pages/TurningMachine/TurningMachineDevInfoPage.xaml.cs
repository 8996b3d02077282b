/*
 * Detail page for one equipment item. It takes the item as its binding context and shows the
 * item's name in the title label, and the back control pops the page off the navigation stack.
 */
using System;
using AgriIot.Models;
using AgriIot.Pages.Common;
using AgriIot.Pages.Equipment;
using AgriIot.Utils;
using Microsoft.AspNetCore.SignalR.Client;
using GalaSoft.MvvmLight.Ioc;
using AgriIot.ViewModels;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Controls;
using AgriIot.Test;
using AgriIot.CusAdapter;
using AgriIot.Serve;

namespace AgriIot.Pages.TurningMachine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TurningMachineDevInfoPage : ContentPage, IDataUpdatable
    {
        private static string TAG = typeof(TurningMachineDevInfoPage).Name;

        private Equipment.Equipment equipment;

        public TurningMachineDevInfoPage(Equipment.Equipment equipment)
        {
            // labTitle is created by this call, so the title assignment below must come after it.
            InitializeComponent();
            BindingContext = this.equipment = (Equipment.Equipment)equipment;
            // Shows the equipment name directly instead of through a binding, so later changes to
            // EquipmentName do not update the title.
            labTitle.Text = this.equipment.EquipmentName; 
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Has an empty body, so clicking the more-info control does nothing.
        /// </summary>
        private void IbtnMoreInfo_Click(object sender, EventArgs e)
        {
        }



    }
}
