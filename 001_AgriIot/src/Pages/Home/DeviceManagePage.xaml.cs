/*
 * Shows the user's devices and device groups from JSON cached in Preferences, with no live request
 * made here. Devices at the current group level are split by IsMetric into a switch list and a
 * sensor list. The two lists sit side by side in a grid with a splitter between them, and each has
 * a search bar that filters it by name. ParentGroupId is the shared state for group navigation:
 * tapping a group name, tapping its arrow or pressing back changes it, and LoadGroup then refills
 * Group_list with that group's children, or with the top-level groups when ParentGroupId is null
 * or empty.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http.Headers;
using AgriIot.Api;
using AgriIot.Model;
using AgriIot.Util;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = AgriIot.Model.Device;

#endregion

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceManagePage : ContentPage
    {
        //设备管理页面控件
        #region Parameter
        private SearchBar _kzl_sbr;//开关量设备搜索栏
        private BoxView _kzl_splitter;//开关量设备分割线

        private SearchBar _cjl_sbr;//传感器设备搜索栏
        private BoxView _cjl_splitter;//传感器设备分割线
        #endregion End_Parameter

        public DeviceManagePage()
        {
            // Each cached value falls back to an empty string when its key has never been stored.
            _token =  Preferences.Get("Token", string.Empty);
            _userid = Preferences.Get("UserId", string.Empty);
            devices = Preferences.Get("DeviceList", string.Empty);
            metrics = Preferences.Get("MetricList", string.Empty);
            metricHistories = Preferences.Get("MetricHistoryList", string.Empty);
            device_Api.HeaderAuthorization = token;
            device_Api.HubMethods();
            // Empty means the top level, and LoadGroup treats it like null through
            // string.IsNullOrEmpty.
            ParentGroupId = string.Empty;
            // InitializeComponent must run before the Init calls, because they use the XAML
            // elements kzl_type, cjl_type and dranoro_type.
            InitializeComponent();
            BindingContext = this;
            // InitDevice must run before any search text arrives, since both searches filter the
            // lists it builds.
            LoadGroup();                                    //加载设备分组
            InitDevice();                                   //初始化设备
            InitSearchbar();                                //初始化设备搜索栏
            InitBoxView();                                  //初始化设备分割线   
        }


        /// <summary>
        /// 初始化设备列表
        /// </summary>
        void InitDevice()
        {
            // A malformed cached string makes the deserializer throw, and the exception message is
            // then shown as an alert instead of escaping the constructor.
            try
            {
                var view = JsonHelper.Deserialize<ApiResponse>(devices);
                // A code of 0 marks a successful response, and data holds the payload.
                if (view.code == 0)
                {
                    // The payload object is turned back into text with ToString and then parsed
                    // again as a device list.
                    device_list = JsonHelper.Deserialize<ObservableCollection<Device>>(view.data.ToString());
                    // The non-short-circuit & evaluates both tests, with the same result as &&.
                    // Only ungrouped devices appear at startup: a device with IsMetric false and
                    // GroupId null goes to this switch list, while any device that has a group is
                    // left out of both lists.
                    item_kzl_device_list = new ObservableCollection<Device>(device_list.Where(v => v.IsMetric == false & v.GroupId == null));
                    item_cjl_device_list = new ObservableCollection<Device>(device_list.Where(v => v.IsMetric == true & v.GroupId == null));
                }
                else
                {
                    // DisplayAlert is not awaited, so the method returns while the alert is still
                    // open.
                    DisplayAlert("Message", "Load device error！", "OK");
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("Message", ex.Message, "OK");
            }

        }



        /// <summary>
        /// 初始化设备搜索栏
        /// </summary>
        private void InitSearchbar()
        {
            _kzl_sbr = new SearchBar
            {
                Placeholder = MyLanguageResource.searchPlaceholder,
            };
            // Each text change filters the list again, so the results follow the user as they
            // type.
            _kzl_sbr.TextChanged += kzlSbr_TextChanged;
            _cjl_sbr = new SearchBar
            {
                Placeholder = MyLanguageResource.searchPlaceholder,
            };
            _cjl_sbr.TextChanged += cjlSbr_TextChanged;

            // The search bars become list headers, so they scroll with their lists.
            kzl_type.Header = _kzl_sbr;
            cjl_type.Header = _cjl_sbr;
        }
        private void kzlSbr_TextChanged(object sender, TextChangedEventArgs e)
        {
            // NewTextValue is the whole text after the change, not just the typed character.
            var keyWord = e.NewTextValue;
            SearchKZL(keyWord);
        }

        private void cjlSbr_TextChanged(object sender, TextChangedEventArgs e)
        {
            var keyWord = e.NewTextValue;
            SearchCJL(keyWord);
        }

        /// <summary>
        /// 搜索框搜索匹配结果
        /// </summary>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        private void SearchKZL(string keyWord)
        {

            // Contains is case-sensitive and ordinal, and an empty keyword matches every name.
            // Only the devices of the current group level are searched, because
            // item_kzl_device_list is rebuilt on each group change.
            Items = new ObservableCollection<Device>(item_kzl_device_list.Where(v => v.Name.Contains(keyWord)));
            kzl_type.ItemsSource = new ObservableCollection<Device>(Items);
        }

        private void SearchCJL(string keyWord)
        {

            // Same filtering as SearchKZL, applied to the sensor devices.
            Items = new ObservableCollection<Device>(item_cjl_device_list.Where(v => v.Name.Contains(keyWord)));
            cjl_type.ItemsSource = new ObservableCollection<Device>(Items);
        }
        /// <summary>
        /// 初始化设备分割线
        /// </summary>
        private void InitBoxView()
        {
            _kzl_splitter = new BoxView
            {
                Color = Color.FromHex("#ecf0f1"),
                WidthRequest = 0.8,
                VerticalOptions = LayoutOptions.Fill,
            };
            _cjl_splitter = new BoxView
            {
                Color = Color.FromHex("#ecf0f1"),
                WidthRequest = 0.8,
                VerticalOptions = LayoutOptions.Fill,
            };

            // A star column takes a share of the width left over after the absolute columns.
            var colDef = new ColumnDefinition()
            {
                Width = GridLength.Star,
            };
            //开关量列表
            dranoro_type.ColumnDefinitions.Add(colDef);
            dranoro_type.Children.Add(kzl_type, 0, 0);

            // A column 1 unit wide holds the 0.8-wide splitter between the two lists.
            dranoro_type.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Absolute),
            });
            dranoro_type.Children.Add(_kzl_splitter, 1, 0);
            // The same star definition is added again, so columns 0 and 2 split the remaining
            // width equally.
            dranoro_type.ColumnDefinitions.Add(colDef);
            dranoro_type.Children.Add(cjl_type, 2, 0);


       }

        /// <summary>
        /// 加载设备分组目录
        /// </summary>
        private void LoadGroup()
        {

          
            // The group list is read from Preferences again on every call, and unlike
            // GroupName_Tapped the response code is not checked here.
            ObservableCollection<DeviceGroup> templist = JsonHelper.Deserialize<ObservableCollection<DeviceGroup>>(JsonHelper.Deserialize<ApiResponse>(Preferences.Get("DeviceGroupList", string.Empty)).data.ToString());
            // ParentId is compared as a string with ParentGroupId, and top-level groups are the
            // ones whose ParentId is null.
            if (!string.IsNullOrEmpty(ParentGroupId))
            {
                templist = new ObservableCollection<DeviceGroup>(templist.Where(v => v.ParentId == ParentGroupId));
            }
            else
            {
                templist = new ObservableCollection<DeviceGroup>(templist.Where(v => v.ParentId ==null));
            }
            // Group_list is cleared and refilled in place rather than replaced by a new
            // collection.
            Group_list.Clear();
            foreach (var item in templist)
            {

                Group_list.Add(item);//添加主菜单
            }
        } //加载目录

        /// <summary>
        /// 分组名称点击事件（进入下一级分组）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void GroupName_Tapped(object sender, EventArgs args)
        {
            // The sender is the row StackLayout from either template, and its first Label is the
            // name label bound to Name. In CreateGroupItemTemplate the arrow column is a
            // StackLayout holding an Image, so OfType<Label> skips it and finds nameLabel.
            Label label1 = ((StackLayout)sender).Children.OfType<Label>().First();
            var groupname = label1.Text;
            lbl_GroupName.Text = groupname;

            // device_groups is updated only when the response code is 0; otherwise it keeps its
            // earlier value.
            var view = JsonHelper.Deserialize<ApiResponse>(Preferences.Get("DeviceGroupList", string.Empty));
            if(view.code==0)
            {
                device_groups = JsonHelper.Deserialize<ObservableCollection<DeviceGroup>>(view.data.ToString());
            }
            else
            {
                DisplayAlert("Message", "Load device group error！", "OK");
            }
            var templist = device_groups;
            
            // Only the siblings at the current level are searched for the tapped name, and a
            // duplicate name resolves to the first match.
            if (!string.IsNullOrEmpty(ParentGroupId))
                templist = new ObservableCollection<DeviceGroup>(templist.Where(v => v.ParentId == ParentGroupId));
            else
            {
                templist = new ObservableCollection<DeviceGroup>(templist.Where(v=>v.ParentId==null));
            }
            // When the name is found, the page moves down one level: that group's id becomes
            // ParentGroupId and LoadGroup lists its children. When it is not found, ParentGroupId
            // stays as it was.
            if (templist.Count(v => v.Name == groupname) > 0)
            {
                ParentGroupId = templist.Where(v => v.Name == groupname).FirstOrDefault().Id.ToString();
                LoadGroup();
            }

            var list = device_groups;
            // The devices are parsed again from the cached string instead of reusing device_list.
            var device_listcopy= JsonHelper.Deserialize<ObservableCollection<Device>>(JsonHelper.Deserialize<ApiResponse>(devices).data.ToString());

            // new Guid throws FormatException unless ParentGroupId holds GUID text. Devices are
            // then matched to the group whose id is ParentGroupId.
            if (!string.IsNullOrEmpty(ParentGroupId))
            {
                list = new ObservableCollection<DeviceGroup>(list.Where(v => v.Id == new Guid(ParentGroupId)));
                item_kzl_device_list = new ObservableCollection<Device>(device_listcopy.Where(v => v.IsMetric == false & v.GroupId == new Guid(ParentGroupId)));
                item_cjl_device_list = new ObservableCollection<Device>(device_listcopy.Where(v => v.IsMetric == true & v.GroupId == new Guid(ParentGroupId)));
            }
            else
            {
                list = new ObservableCollection<DeviceGroup>(list.Where(v => v.ParentId == null));
                item_kzl_device_list = new ObservableCollection<Device>(device_listcopy.Where(v => v.IsMetric == false & v.GroupId == null));
                item_cjl_device_list = new ObservableCollection<Device>(device_listcopy.Where(v => v.IsMetric == true & v.GroupId == null));
            }
            

            if (ParentGroupId !=null)
            {
                Items = item_kzl_device_list;
                kzl_type.ItemsSource = Items;//开关量设备
                Items = item_cjl_device_list;
                cjl_type.ItemsSource = Items;//传感器设备


                // Setting BindingContext to null and back to the page makes every binding read the
                // page's properties again.
                BindingContext = null;
                BindingContext = this;
            }
            else
            {

                Items = item_kzl_device_list;
                kzl_type.ItemsSource = Items;//开关量设备
                Items = item_cjl_device_list;
                cjl_type.ItemsSource = Items;//传感器设备
                BindingContext = null;
                BindingContext = this;
            }
        }

        /// <summary>
        /// 分组点击箭头事件（进入下一层目录）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>

        protected void GroupNext_Tapped(object sender, EventArgs args)
        {
            // The groups are read from Preferences here too, instead of from device_groups.
            var list = JsonHelper.Deserialize<ObservableCollection<DeviceGroup>>(JsonHelper.Deserialize<ApiResponse>(Preferences.Get("DeviceGroupList", string.Empty)).data.ToString());
            // The tapped arrow column has the row's DeviceGroup as its BindingContext.
            var tapped = (DeviceGroup)((View)sender).BindingContext;
            list = new ObservableCollection<DeviceGroup>(list.Where(v => v.ParentId == tapped.Id.ToString()));//分组集合
            // A group with no child groups shows an alert, and the current level is kept.
            if (list.Count() <= 0)
            {
                DisplayAlert("Message", "此目录下暂无设备分组！", "OK");
                return;
            }//如果为空 提示消息此目录为最低层 不能进入下一级目录
            ParentGroupId = tapped.Id.ToString();
            LoadGroup();//加载目录
        }

        /// <summary>
        /// Moves up one level. The current group is looked up by ParentGroupId, and its own
        /// ParentId decides where to go.
        /// </summary>
        private void BackButton(object sender, EventArgs e)
        {
            // device_groups is filled only by GroupName_Tapped. While ParentGroupId is empty, no
            // filter is applied and the whole group list is used.
            var list = device_groups;
            if (!string.IsNullOrEmpty(ParentGroupId))
                list = new ObservableCollection<DeviceGroup>(list.Where(v => v.Id == new Guid(ParentGroupId)));

            if (list.Count <= 0)
            {
                DisplayAlert("Message", "此目录下暂无设备分组！", "OK");
                return;
            }
            // A current group with no parent returns the page to the top level: the label text is
            // reset and ParentGroupId becomes null, which LoadGroup reads as the top level.
            if (list.FirstOrDefault().ParentId == null)
            {
                lblParentGroup.Text = MyLanguageResource.deviceTabGroup;
                ibtnGroupBack.BackgroundColor = Color.FromHex("#00332c");
                ParentGroupId = null;

            }
            else
            {
                // Example: if the current group C has ParentId B, B is looked up by id,
                // ParentGroupId becomes B, and LoadGroup lists B's children, C and its siblings.
                var parentGuid = new Guid(list.FirstOrDefault().ParentId);
                list= new ObservableCollection<DeviceGroup>(device_groups.Where(v => v.Id == parentGuid));
                if (list.Count <= 0)
                {
                    DisplayAlert("Message", "此目录下暂无设备分组！", "OK");
                    return;
                }
                ParentGroupId = list.FirstOrDefault().Id.ToString();
            }
            LoadGroup();
        }

        /// <summary>
        /// 分组列表项模板（分组名称 + 进入下一级箭头）
        /// </summary>
        private DataTemplate CreateGroupItemTemplate()
        {
            // The factory runs once for each cell, so every row gets its own gesture recognizers.
            return new DataTemplate(() =>
            {
                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 50,
                    Spacing = 0,
                };
                // Tapping the row goes to GroupName_Tapped, while the arrow column has its own
                // recognizer that goes to GroupNext_Tapped.
                var nameTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                nameTap.Tapped += GroupName_Tapped;
                rowStack.GestureRecognizers.Add(nameTap);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start,
                };
                // GroupName_Tapped reads this label's text to find the tapped group.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                rowStack.Children.Add(nameLabel);

                var arrowStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 60,
                };
                var nextTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                nextTap.Tapped += GroupNext_Tapped;
                arrowStack.GestureRecognizers.Add(nextTap);

                arrowStack.Children.Add(new Image
                {
                    Source = "arrow_right.png",
                    WidthRequest = 10,
                    HeightRequest = 10,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                });
                rowStack.Children.Add(arrowStack);

                return new ViewCell { View = rowStack };
            });
        }

        /// <summary>
        /// 分组名称列表项模板
        /// </summary>
        private DataTemplate CreateGroupNameTemplate()
        {
            return new DataTemplate(() =>
            {
                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40,
                };
                var nameTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                nameTap.Tapped += GroupName_Tapped;
                rowStack.GestureRecognizers.Add(nameTap);

                var lbl_groupName = new Label
                {
                    StyleId = "lbl_groupName",
                    FontSize = 14,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                // Textcolor is read from each bound item, so each group can carry its own text
                // color.
                lbl_groupName.SetBinding(Label.TextColorProperty, "Textcolor");
                lbl_groupName.SetBinding(Label.TextProperty, "Name");
                rowStack.Children.Add(lbl_groupName);

                return new ViewCell { View = rowStack };
            });
        }

        #region  辅助变量和函数
        /// <summary>
        /// 判断设备组list是否有子集，如果不为空则添加删除按钮
        /// </summary>
        /// <param name="group_list"></param>
        private void JudgeChild(ObservableCollection<DeviceGroup> group_list)
        {
            // An empty child list shows the delete icon, and one or more children show the edit
            // icon.
            if (group_list.Count <= 0)
            {
                ibtn_EditDel.Source = "delete.png";
            }
            else
            {
                ibtn_EditDel.Source = "edit.png";
            }
        }
        #endregion End_辅助变量和函数

    }
}
