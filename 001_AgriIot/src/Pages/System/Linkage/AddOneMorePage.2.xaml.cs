/*
 * Code-behind for a page that adds a device under a given agricultural type and farm. The
 * constructor stores both and binds the page to a new Device, then starts Init. Init loads the
 * type's data variables, wires them into the variable layout, and then fills the building picker
 * with the farm's building names.
 */
using AgriIot.Models;
using AgriIot.Net;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;

namespace AgriIot.Pages.System.Linkage
{
    /// <summary>
    /// 连锁设备管理-添加一个
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddOneMorePage : ContentPage
    {
        public AddOneMorePage(AgriType agriType,Farm farm)
        {
            // Must run before Init, because Init uses the named controls agrivariables,
            // NoDeviceBuilding and pickerList.
            InitializeComponent();
            this.agriType = agriType;
            this.farm = farm;
            BindingContext = this.device;
            // Init is async void, so the constructor returns before its awaited loads finish, and
            // callers cannot observe its exceptions.
            Init();
        }

        #region 变量
        public Device device = new Device();
        public ObservableCollection<AgriType> agriTypeList = new ObservableCollection<AgriType>();
        public AgriType agriType = null;
        public ObservableCollection<VariableNames> variableNames = new ObservableCollection<VariableNames>();
        public ObservableCollection<VariableData> variableDatas = new ObservableCollection<VariableData>();
        public ObservableCollection<Building> buildings = new ObservableCollection<Building>();
        public ObservableCollection<Building> BuildingList = new ObservableCollection<Building>();
        public Building building = new Building();
        public ObservableCollection<Zone> Zones = new ObservableCollection<Zone>();
        public Farm farm = null;
        bool IsAddDevice = true;
        #endregion

        #region 函数
        /// <summary>
        /// 初始化
        /// </summary>
        public async void Init()
        {
            variableNames = await AgriClient.GetDataVariablesByAgriType(agriType.ID);

            // The selector gets the list fetched just above, so this step must follow the await.
            BindableLayout.SetItemTemplateSelector(agrivariables, new VariableDatasDataTemplateSelector(this, variableNames));

            // Because variableDatas is observable, items added to it later appear in the layout
            // without rebinding.
            BindableLayout.SetItemsSource(agrivariables, variableDatas);


            if (device != null)
            {
                BindingContext = device;
            }
            else
            {
                BindingContext = new Device
                {
                    Name = "",
                    Code = "",
                    AgriTypeID = agriType.ID,
                    PersonInFarmID = farm.PersonInFarmID,
                    BuildingID = 0,
                    ZoneID = 0,
                };
            }
            //获取农场的棚块列表
            BuildingList = await GetBuildingList();
            // Clearing first keeps repeated loads from duplicating entries.
            NoDeviceBuilding.Items.Clear();
            foreach (Building building in BuildingList)
            {
                // Names are added in BuildingList order, so picker index i matches
                // BuildingList[i].
                NoDeviceBuilding.Items.Add(building.Name);
            }

            if (!IsAddDevice)
            {
                // Only runs when editing an existing device, to preselect its saved building.
                pickerList.SelectedIndex = UserTemp.GetIndex(BuildingList,device.BuildingID);
            }
        }
        #endregion
    }
}
