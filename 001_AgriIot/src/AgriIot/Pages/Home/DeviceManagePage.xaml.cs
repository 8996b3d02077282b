/*
 * Backs a Xamarin.Forms page that lists device groups and their child groups, keeps track of which
 * group is checked, and opens device details for a tapped group. OnAppearing loads the group list
 * for the current work node and farm. When is_refresh is set, which OnDisappearing does, it also
 * subscribes to MessagingCenter messages that OnDisappearing later drops, so handlers such as
 * deleteDevice and setError edit the cached currentGroupList in place. Row taps go through
 * GroupListView_ItemTapped into setCurrenrtSelectState, which sets CheckStatus and rebinds
 * GroupListView, and the back button and parent label return to the top level using
 * currentParentID. Device type selection and group icon taps both end in DevGroupName_Tapped,
 * which reads a group ID from the control's ClassId and either navigates to DeviceGroupPage or
 * fetches devices and opens them in a CustomTabbedPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgriIot.Common;
using AgriIot.Model;
using AgriIot.Model.ViewModel;
using Plugin.Segmented.Event;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceManagePage : ContentPage
    {
        /// <summary>
        /// 当前选中始终不变的tyep
        /// </summary>
        private Device_TypeModel currentClickType= new Device_TypeModel();
        /// <summary>
        /// 当前分组列表
        /// </summary>
        private List<GroupDeviceModel> currentGroupList = new List<GroupDeviceModel>();

        /// <summary>
        /// 当前子分组列表
        /// </summary>
        private List<GroupDeviceModel> currCidGroupList= new List<GroupDeviceModel>();

        /// <summary>
        /// 级联关系初始id
        /// </summary>
        private int currentParentID=0;

        public DeviceManagePage()
        {
            // Builds the XAML-declared controls, including GroupListView, ibtnGroupBack and
            // lblParentGroup, which the handlers below change directly.
            InitializeComponent();
        }
        /// <summary>
        /// Reloads the group list on every appearance, but adds the message subscriptions only when
        /// is_refresh is true.
        /// </summary>
        protected override void OnAppearing()
        {
            // Any exception is swallowed, so if setGroupListObject throws, base.OnAppearing and
            // the subscriptions are skipped for this appearance.
            try
            {
               
                setGroupListObject(AgriSIOClient.GetCurrayWork().Worknode, AgriSIOClient.GetCurrFarm().ID);
                base.OnAppearing();
                // Only OnDisappearing sets the flag back to true, so each subscribe block here is
                // paired with the unsubscribes there.
                if (is_refresh)
                {
                    is_refresh = false;
                    MessagingCenter.Subscribe<DeviceModel>(this, "savedev", devupdate);
                    MessagingCenter.Subscribe<DeviceGroup>(this, "saveGroup", updateGroup);
                    MessagingCenter.Subscribe<DeviceGroup>(this, "CreateGroup", CreateGroup);
                    MessagingCenter.Subscribe<DeviceGroup>(this, "deleteGroup", deleteGroup);
                    MessagingCenter.Subscribe<DeviceModel>(this, "deleteDevice", deleteDevice);
                    MessagingCenter.Subscribe<DeviceModel>(this, "setError", setError);
                    MessagingCenter.Subscribe<Devgroup_Content>(this, "searchDevice", searchDevice);
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
 

            }
        }
        /// <summary>
        /// Drops every subscription made in OnAppearing and raises is_refresh so the next
        /// appearance subscribes again.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
 
                base.OnDisappearing();
                is_refresh = true;
                MessagingCenter.Unsubscribe<DeviceModel>(this, "savedev");
                MessagingCenter.Unsubscribe<DeviceGroup>(this, "saveGroup");
                MessagingCenter.Unsubscribe<DeviceGroup>(this, "CreateGroup");
                MessagingCenter.Unsubscribe<DeviceGroup>(this, "deleteGroup");
                MessagingCenter.Unsubscribe<DeviceModel>(this, "deleteDevice");
                MessagingCenter.Unsubscribe<DeviceModel>(this, "setError");
                MessagingCenter.Unsubscribe<Devgroup_Content>(this, "searchDevice");
            }
            catch (Exception ex)
            {
  

            }
        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="m"></param>
        void devupdate(DeviceModel m)
        {

        }
        /// <summary>
        /// 删除设备
        /// </summary>
        /// <param name="m"></param> 
        void deleteDevice(DeviceModel m)
        {
            // Removes the deleted device from each top-level group and each child group that holds
            // it, then refreshes the group's DeviceCount.
            foreach (var item in currentGroupList)
            {
                foreach (var item1 in item.Devices)
                {
                    // Matches on device ID only, so a device listed in several groups is removed
                    // from each of them, at most once per group.
                    if (item1.ID == m.ID) {
                        item.Devices.Remove(item1);
                        // Leaving the loop right after Remove avoids continuing to enumerate a
                        // collection that has just changed.
                        break;
                    }
                }
                // Recomputed for every group, whether or not a device was removed from it.
                item.DeviceCount = item.Devices.Count;
                // Child groups are scanned even when the device was already found in the parent,
                // because the same ID may appear at both levels.
                if (item.ChildGroups != null)
                foreach (var item1 in item.ChildGroups)
                {
                    foreach (var item2 in item1.Devices)
                    {
                        if (item2.ID == m.ID)
                        {
                            item1.Devices.Remove(item2);
                            break;
                        }
                    }
                    item1.DeviceCount = item1.Devices.Count;
                }
            }
        }
        /// <summary>
        /// 设置设备故障状态
        /// </summary>
        /// <param name="m"></param>
        void setError(DeviceModel m)
        {
            // Copies the new ErrorState onto every cached device with the same ID, at both group
            // levels.
            foreach (var item in currentGroupList)
            {
                foreach (var item1 in item.Devices)
                {
                    if (item1.ID == m.ID)
                    {
                        item1.ErrorState = m.ErrorState;
                        break;
                    }
                }
   
                if (item.ChildGroups != null)
                foreach (var item1 in item.ChildGroups)
                {
                    foreach (var item2 in item1.Devices)
                    {
                        if (item2.ID == m.ID)
                        {
                            item2.ErrorState = m.ErrorState;
                            break;
                        }
                    }
                     
                }
            }
            // Clearing ItemsSource before setting it back to the same list object makes the
            // ListView rebuild its rows with the new error states.
            GroupListView.ItemsSource = null;
            GroupListView.ItemsSource = currentGroupList;
        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="m"></param>
        void updateGroup(DeviceGroup m)
        {

        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="m"></param>
        void CreateGroup(DeviceGroup m)
        {

        }
        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="m"></param>
        void deleteGroup(DeviceGroup m)
        {

        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        /// <param name="m"></param>
        void searchDevice(Devgroup_Content m)
        {

        }

        private void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    if (e.CurrentSelection != null)
                            {
                                // Only the first selected item is used, and an empty selection
                                // makes this index throw, which the catch below absorbs.
                                Device_TypeModel select = (Device_TypeModel)e.CurrentSelection[0];
                                if (select != null)
                                {
                                    // The looked-up value is passed as the sender, so it has to be
                                    // an Image, Grid or ImageButton whose ClassId holds a group
                                    // ID; a missing key throws and is absorbed by the catch.
                                    DevGroupName_Tapped(dic_deviceType[select.DeviceTypeId], null);
                                }
                            }
                }
            }
            catch (Exception ex)
            {


            }
        }

        /// <summary>
        /// Turns a row tap into a selection update, with behaviour chosen by the device type in
        /// currentClickType.
        /// </summary>
        private void GroupListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {

            // DeviceGroup_Child is tested first, so a child row is routed with the current child
            // list and a plain group row with none.
            if (e.Item is DeviceGroup_Child childitem)
            {
             
                // Only the five listed type IDs act; any other value leaves the selection
                // unchanged.
                switch (currentClickType.DeviceTypeId)
                {
                    case "DRANORO":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.DRANORO, childitem.ID);
                        break;
                    case "WG":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.WG, childitem.ID);
                        break;
                    case "PLC":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.PLC, childitem.ID);
                        break;
                    case "KZL":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.KZL, childitem.ID);
                        break;
                    case "CJL":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.CJL, childitem.ID);
                        break;
                }
            }
            else if (e.Item is DeviceGroup item)
            {
                switch (currentClickType.DeviceTypeId)
                {
                    case "DRANORO":
                        setCurrenrtSelectState(currentGroupList, null, Device_TypeModel.DeviceType.DRANORO, item.ID);
                        break;
                    case "WG":
                        setCurrenrtSelectState(currentGroupList, null, Device_TypeModel.DeviceType.WG, item.ID);
                        break;
                    case "PLC":
                        setCurrenrtSelectState(currentGroupList, null, Device_TypeModel.DeviceType.PLC, item.ID);
                        break;
                    case "KZL":
                        setCurrenrtSelectState(currentGroupList, null, Device_TypeModel.DeviceType.KZL, item.ID);
                        break;
                    case "CJL":
                        setCurrenrtSelectState(currentGroupList, null, Device_TypeModel.DeviceType.CJL, item.ID);
                        break;
                }
            }
        }

        /// <summary>
        /// 设置当前点击设备的分组信息
        /// </summary>
        /// <param name="content"></param>
        /// <param name="childItems"></param>
        private async void setCurrenrtSelectState(List<GroupDeviceModel> content, List<GroupDeviceModel> childItems, Device_TypeModel.DeviceType type, int selectID)
        {
            try
            {
                // Stores both lists so later back navigation and message handlers work on the same
                // objects.
                currentGroupList = content;
                currCidGroupList = childItems;
                // For example, with groups 3 and 7 and selectID 7, group 7 is checked and group 3
                // cleared, and every child group is also compared with 7, so a child whose ID is 7
                // would be checked too.
                if (childItems == null)
                {
                    foreach (var item in content)
                    {
                        if (item.ID == selectID)
                        {
                            item.CheckStatus = true;
                        }
                        else
                        {
                            item.CheckStatus = false;
                        }
                        if (item.ChildGroups != null && item.ChildGroups.Count > 0)
                        {
                            foreach (var child in item.ChildGroups)
                            {
                                if (child.ID == selectID)
                                {
                                    child.CheckStatus = true;
                                }
                                else
                                {
                                    child.CheckStatus = false;
                                }
                            }
                        }
                    }
                    GroupListView.ItemsSource = null;
                    GroupListView.ItemsSource = currentGroupList;
                }
                else
                {

                    // A non-null child list, even an empty one, takes this branch: only these
                    // items change, and the top-level CheckStatus values stay as they were.
                    foreach (var item in childItems)
                    {
                        if (item.ID == selectID)
                        {
                            item.CheckStatus = true;
                        }
                        else
                        {
                            item.CheckStatus = false;
                        }
                    }
                    GroupListView.ItemsSource = null;
                    // Rebinds the top-level list and shows the back controls so the user can
                    // return from the child level.
                    GroupListView.ItemsSource = currentGroupList;
                    ibtnGroupBack.IsVisible = true;
                    lblParentGroup.IsVisible = true;
                }
                // Runs after both branches, once the CheckStatus values are final.
                setItemDisplayProperty(selectID);
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// 设置item显示属性
        /// </summary> 
        private async void setItemDisplayProperty(int selectID)
        {
            try
            {
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Resolves a group ID from the sender, then either opens the group's "more" page or
        /// fetches that group's devices for the current area, farm and work node.
        /// </summary>
        async void DevGroupName_Tapped(object sender, EventArgs e)
        {
            try
            {
                    // Stays 0 when the sender is none of the handled control types, which the
                    // groupID > 0 check below turns into doing nothing.
                    int groupID = 0;
                    Image img = null;
                    ImageSource imgSource = null;
                    if (sender is Image tmpImg)
                    {
                        // Convert.ToInt32 turns a null ClassId into 0, and non-numeric text throws
                        // FormatException, which the catch absorbs.
                        groupID = Convert.ToInt32(tmpImg.ClassId);
                        img = tmpImg;
                        imgSource = tmpImg.Source;
                    }
                    else if (sender is Grid tmpGrid)
                    {
                        // Takes the group ID and image from the first Image child of the grid and
                        // ignores any later ones.
                        foreach (var item in tmpGrid.Children)
                        {
                            if (item is Image)
                            {
                                Image cimg = ((Image)item);
                                groupID = Convert.ToInt32(cimg.ClassId);
                                img = cimg;
                                imgSource = cimg.Source;
                                break;
                            }
                        }
                    }
                    else if (sender is ImageButton btn)
                    {
                        // An ImageButton leaves img null, so on the "more" path is_more receives
                        // null.
                        groupID = Convert.ToInt32(btn.ClassId);
                        imgSource = btn.Source;
                    }
                    if (groupID > 0)
                    {
                        int gid =groupID;
                        // A source whose text contains "more" means the icon opens DeviceGroupPage
                        // for the group and skips any device lookup.
                        if (imgSource != null && imgSource.ToString().Contains("more"))
                        {
                            is_more = img;
                            // The push is not awaited and the method returns at once.
                            Navigation.PushAsync(new DeviceGroupPage(groupID));
                            return;
                        }
                        else
                        {
                            // DRANORO is tested before the other types, and the Contains checks
                            // also match IDs that only include these codes.
                            if (currentClickType.DeviceTypeId.ToUpper().Contains("DRANORO"))
                            {
                                var url = ApiPaths.Api_Worknode_Map_Url_Devices_Search(AgriSIOClient.GetCurrArea().ID, AgriSIOClient.GetCurrFarm().ID,
                                              AgriSIOClient.GetCurrayWork().Worknode, gid);
                                // Errors are shown by HandleAndShowError; a null result makes the
                                // next line throw, which the catch absorbs.
                                var result = await AgriSIOClient.SendGet<List<GroupDeviceModel>>(url, false).HandleAndShowError();
                                new CustomTabbedPage().openDevicePage(result.Data, "设备详情", false, null);
                            }
                            else if (currentClickType.DeviceTypeId.ToUpper().Contains("WG")
                                || currentClickType.DeviceTypeId.ToUpper().Contains("PLC") || currentClickType.DeviceTypeId.ToUpper().Contains("KZL")
                                || currentClickType.DeviceTypeId.ToUpper().Contains("CJL"))
                            {
                                // Same search as above with MID_CONTROL as an extra argument, so
                                // these types fetch their intermediate devices.
                                var url = ApiPaths.Api_Worknode_Map_Url_Devices_Search(AgriSIOClient.GetCurrArea().ID, AgriSIOClient.GetCurrFarm().ID,
                                              AgriSIOClient.GetCurrayWork().Worknode, gid, Device_TypeModel.DeviceType.MID_CONTROL);
                                var result = await AgriSIOClient.SendGet<List<GroupDeviceModel>>(url, false).HandleAndShowError();
                                //弹出中间设备，没数据就直接弹出应用了
                                if (result != null && result.Out == 0 && result.Data != null && result.Data.Count > 0)
                                {
                                    new CustomTabbedPage().openDevicePage(result.Data, "设备详情", false, null);
                                }
                                else
                                {
                                    new CustomTabbedPage().openDevicePage(null, "设备详情", false, null);
                                }
                            }

                        }
                    }
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Returns from a child group view to the top-level list and re-checks the group stored in
        /// currentParentID.
        /// </summary>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            try
            {
                GroupListView.ItemsSource = currentGroupList;
                ibtnGroupBack.IsVisible = false;
                lblParentGroup.IsVisible = false;
                // When the type is null, the controls are reset but the check marks are left
                // untouched.
                if (currentClickType == null)
                {
                    return;
                }
                // While currentParentID is still 0, only a group whose ID is 0 ends up checked
                // here.
                foreach (var item in currentGroupList)
                {
                    if (item.ID == currentParentID)
                    {
                        item.CheckStatus = true;
                    }
                    else
                    {
                        item.CheckStatus = false;
                    }
                }
                // Clearing the child list routes the call below into the top-level branch, which
                // also sets the child groups' flags and rebinds the list.
                currCidGroupList = null;
                switch (currentClickType.DeviceTypeId)
                {
                    case "DRANORO":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.DRANORO, currentParentID);
                        break;
                    case "WG":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.WG, currentParentID);
                        break;
                    case "PLC":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.PLC, currentParentID);
                        break;
                    case "KZL":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.KZL, currentParentID);
                        break;
                    case "CJL":
                        setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.CJL, currentParentID);
                        break;
                    // An unknown type keeps the marks set above but skips the rebind done by
                    // setCurrenrtSelectState.
                    default:
                        break;
                }

            }
            catch (Exception ex)
            {
 
            }
        }

        /// <summary>
        /// Does the same as IbtnGroupBack_Click, so the parent label and the back button lead to
        /// the same top-level state; a change to one needs the same change in the other.
        /// </summary>
        private void ParentGroup_Tapped(object sender, EventArgs e)
        {
            GroupListView.ItemsSource = currentGroupList;
            ibtnGroupBack.IsVisible = false;
            lblParentGroup.IsVisible = false;
            if (currentClickType == null)
            {
                return;
            }
            foreach (var item in currentGroupList)
            {
                if (item.ID == currentParentID)
                {
                    item.CheckStatus = true;
                }
                else
                {
                    item.CheckStatus = false;
                }
            }
            // Clearing the child list makes setCurrenrtSelectState take its top-level branch for
            // currentParentID.
            currCidGroupList = null;
            switch (currentClickType.DeviceTypeId)
            {
                case "DRANORO":
                    setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.DRANORO, currentParentID);
                    break;
                case "WG":
                    setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.WG, currentParentID);
                    break;
                case "PLC":
                    setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.PLC, currentParentID);
                    break;
                case "KZL":
                    setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.KZL, currentParentID);
                    break;
                case "CJL":
                    setCurrenrtSelectState(currentGroupList, currCidGroupList, Device_TypeModel.DeviceType.CJL, currentParentID);
                    break;
                // Other type IDs keep the marks above without a rebind.
                default:
                    break;
            }
        }
    }
}
