/*
 * Part of the device management page, whose constructor builds the XAML layout and binds it to a
 * new DeviceManageVM.
 */
using AgriIot.Common;
using AgriIot.Enums;
using AgriIot.Network.ForwardingModel;
using AgriIot.Network.HttpRequest;
using AgriIot.Objects;
using Plugin.Media;
using Plugin.Media.Abstractions;
using ProductInspection;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceManagePage : ContentPage
    {
        /// <summary>
        /// 获取或设置分页数据
        /// </summary>
        private Tuple<string, int, List<DeviceDataModel>> equData;

        public DeviceManagePage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, which the XAML bindings resolve against
            // through the inherited binding context.
            BindingContext = new DeviceManageVM();
        }
    }
}
