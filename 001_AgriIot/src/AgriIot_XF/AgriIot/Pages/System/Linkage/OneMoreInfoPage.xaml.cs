/*
 * A Xamarin.Forms page that holds the device and point chosen for a linkage condition and lets the
 * user remove a condition point from a list. The page is its own binding context, so its public
 * properties feed the XAML bindings directly. Device index and name come from a machine list
 * entry, a device class list entry, or a controller lookup by the condition point's device id.
 * Removing a point takes it out of the condition kind's collection and out of the list view's
 * source, then reassigns the source so the rows are rebuilt.
 */
using System;
using System.Collections.Generic;
using AgriIot.Controller;
using AgriIot.Entity;
using AgriIot.Model.Requset;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneMoreInfoPage : ContentPage
    {
        public OneMoreInfoPage()
        {
            InitializeComponent();

            // Bindings declared in the markup resolve against the properties below because the
            // page is its own binding context.
            this.BindingContext = this;
        }
         
        public   string entryName
        {
            get;set;
        }
        public string device_index
        {
            get; set;
        }
        public string device_name
        {
            get; set;
        }
        public   string point_index
        {
            get; set;
        }
        public string point_name
        {
            get; set;
        }
        public string condition
        {
            get; set;
        }
        public string condition_alias
        {
            get; set;
        }
        public   ConditionPoint mConditionPoint
        {
            get;set;
        }
        public  ConditionKind conditionKind
        {
            get; set;
        }

        public void GetInformation(Model.MachieList model)
        {
            device_index = model.node_index;
            device_name = model.node_name;
        }

        public void GetInformation(Model.Tb_deviceClasslist model)
        {
            device_index = model.node_index;
            device_name = model.node_name;
        }

        /// <summary>
        /// mConditionPoint must be set before this is called, because its device_id is read without
        /// a null check.
        /// </summary>
        public void GetRTUDevice(DeviceclasslistController mDeviceclasslistController)
        {
            int id = mConditionPoint.device_id;

            // The callback keeps the current device_index and device_name when the lookup returns
            // null.
            mDeviceclasslistController.GetDeviceInformation(id, it =>
             {
                 if(it != null)
                 {
                     device_index = it.node_index;
                     device_name = it.node_name;
                 }
             });
        }
         
        /// <summary>
        /// This removes whichever point is held in mConditionPoint and does not read sender, so the
        /// same point is removed whichever row's button raised the event.
        /// </summary>
        public  void  RemovePoin_Tapped(object sender, EventArgs e)
        {
            if (mConditionPoint != null)
            {
                try
                {

                    // If conditionKind is null, the exception is swallowed by the catch below and
                    // the list view is left unchanged.
                    conditionKind.ConditionPoints.Remove(mConditionPoint);
                    var source = lvwPoint.ItemsSource;
                     
                    // The list view is updated only when its source is a List<ConditionPoint>; any
                    // other source type is left as it is.
                    if(source is List<ConditionPoint> ConditionPoints)
                    {
                        ConditionPoints.Remove(mConditionPoint);
                        // A plain List raises no change events, so clearing ItemsSource and
                        // assigning it again makes the ListView rebuild its rows.
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = ConditionPoints;
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Builds each row as a three-column grid. The device name and point name each take half of
        /// the remaining width, and the remove button gets a fixed 50 units. The labels bind to the
        /// DeviceName and PointName properties of each item.
        /// </summary>
        private DataTemplate CreatePointItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var deviceLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                deviceLabel.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetColumn(deviceLabel, 0);
                grid.Children.Add(deviceLabel);

                var pointLabel = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                pointLabel.SetBinding(Label.TextProperty, "PointName");
                Grid.SetColumn(pointLabel, 1);
                grid.Children.Add(pointLabel);

                var removeButton = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = "jianhao.png",
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                // Every row's button is wired to the same handler, RemovePoin_Tapped.
                removeButton.Clicked += RemovePoin_Tapped;
                Grid.SetColumn(removeButton, 2);
                grid.Children.Add(removeButton);

                return new ViewCell { View = grid };
            });
        }
    }


}
