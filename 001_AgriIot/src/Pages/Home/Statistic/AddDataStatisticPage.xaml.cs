/*
 * A Xamarin.Forms page for adding a statistics strategy. It loads the network list and all groups
 * from MessageTreeAPI when it is built. When the device field gets focus, the page broadcasts a
 * type list through MessagingCenter. When the user adds points, the page fetches them lazily from
 * the first group's first device and broadcasts them, with the points already chosen marked as
 * selected. Tapping points in the multi-select list appends them to devpoints up to maxPoints, and
 * tapping the background hides the overlay stacks.
 */
using AgriIot.Common;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Entitys;
using AgriIot.RequestUrl;
using System.Net.Http;

namespace AgriIot.Pages.Home.Statistic
{
    /// <summary>
    /// 添加统计策略页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDataStatisticPage : ContentPage
    {
        private List<MessageTreeEntity> listNetwork = new List<MessageTreeEntity>();//网络列表
        private List<MessageTreeEntity> listGroup = new List<MessageTreeEntity>();//网络列表
        private List<MessageTreeEntity> groupData = new List<MessageTreeEntity>();
        private List<MessageTreeEntity> pointData = new List<MessageTreeEntity>();
        private List<DevPoitListInfo> devpoints = new List<DevPoitListInfo>();//设备点集合
        private List<ConditionList> conditions = new List<ConditionList>();//检测方式集合
        private List<ConditionList> conditions1 = new List<ConditionList>();//值类型
        private List<ConditionList> conditions2 = new List<ConditionList>();//时间
        private List<ConditionList> conditions3 = new List<ConditionList>();//等级
        /// <summary>
        /// Limit on the number of points in devpoints; both SackMassage() and
        /// more_point_listview_ItemTapped compare against it with ==.
        /// </summary>
        private int maxPoints = 10;

        public AddDataStatisticPage()
        {
            InitializeComponent();

            Init();
        }
        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            listNetwork = MessageTreeAPI.GetNetworkList();
            // AddPoint_Click reads groupData[0], so an empty result here makes adding points show
            // the "no gateway" alert.
            groupData = MessageTreeAPI.GetAllGroups();
        }
        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="isSave"></param>
        private void Save(bool isSave)
        {
        }

        /// <summary>
        /// 退回
        /// </summary>
        public async void IbtnBack_Click(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // The network switch state is passed through as the isSave flag.
            Save(swNetwork.IsToggled);
        }

        #region 设备

        private void Device_Focused(object sender, FocusEventArgs e)
        {
            //目前只有一种类型
            conditions = ConditionList.GetDevDataType();
            // Type 1 tags this payload as the detection-type list; the point picker sends type 3
            // under a different message name.
            SackMassage(conditions, 1);
        }
        /// <summary>
        /// 添加数据点
        /// </summary>
        private void AddPoint_Click(object sender, EventArgs e)
        {
            // Points are fetched only while pointData is empty, so later clicks reuse the cached
            // list.
            if (pointData.Count == 0)
            {
                if (groupData.Count == 0)
                {
                    App.Current.MainPage.DisplayAlert("提示", "暂无网关信息", "确定");
                    return;
                }

                // The first group's child nodes are devices, and the first device's child nodes
                // are points. If that device has no points, pointData stays empty and the next
                // click fetches again.
                pointData = MessageTreeAPI.FindChildNodesBypId(groupData[0].Id.ToInt());
                if (pointData.Count == 0)
                {
                    App.Current.MainPage.DisplayAlert("提示", "暂无设备信息", "确定");
                    return;
                }
                //根据设备id获取点
                pointData = MessageTreeAPI.FindChildNodesBypId(pointData[0].Id.ToInt());
            }

            SackMassage();
        }
        #endregion

        #region 设置百色框
        /// <summary>
        /// Wraps any list and a type code in a ConditionModel and broadcasts it under
        /// "SackMassage", with this page as the sender.
        /// </summary>
        public void SackMassage(object list, int type)
        {
            ConditionModel cm = new ConditionModel
            {
                Types = type,
                Lists = list
            };
            MessagingCenter.Send(this, "SackMassage", cm);
        }
        /// <summary>
        /// 弹框初始化
        /// </summary>
        public void SackMassage()
        {
            maxPoints = 10;
            // With 10 points already chosen, the alert shows and no picker list is sent.
            if (devpoints.Count == maxPoints)
            {
                App.Current.MainPage.DisplayAlert("提示", "最多只能选择10个点", "确定");
                return;
            }

            List<ConditionList> cls = new List<ConditionList>();

            for (int i = 0; i < pointData.Count; i++)
            {
                ConditionList cl = new ConditionList
                {
                    Lid = pointData[i].Id.ToInt(),
                    Lvalue = pointData[i].Text,
                    IsSelect = false
                };

                if (devpoints.Count > 0)
                {
                    for (int j = 0; j < devpoints.Count; j++)
                    {
                        // Ids are compared after ToInt, so a point already in devpoints is shown
                        // as selected when the picker reopens.
                        if (pointData[i].Id.ToInt() == devpoints[j].PointId)
                        {
                            cl.IsSelect = true;
                            break;
                        }
                    }
                }
                cls.Add(cl);
            }

            ConditionModel cm = new ConditionModel
            {
                Types = 3,
                Lists = cls
            };
            // Sent under "SackMassage1", separate from the single-select message, so the
            // multi-select picker can be handled on its own.
            MessagingCenter.Send(this, "SackMassage1", cm);
        }
        #endregion

        #region 弹框
        //设备列表选择
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The item is read from dev_listview rather than from e. It is null when the selection
            // is cleared, and the method ignores that case.
            ConditionList liSelect = dev_listview.SelectedItem as ConditionList;
            if (liSelect == null)
                return;
            statis_type.Text = liSelect.Lvalue;
            // The display text and Tag keep the chosen item's name and id together on the control.
            statis_type.Tag = liSelect.Lid;
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
        }
        /// <summary>
        /// 多选数据
        /// </summary>
        private void more_point_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ConditionList liSelect = e.Item as ConditionList;
            if (liSelect == null)
                return;

            // A point that is already selected is ignored without any message.
            if (devpoints.Exists(p => p.PointId == liSelect.Lid))
                return;

            if (devpoints.Count == maxPoints)
            {
                App.Current.MainPage.DisplayAlert("提示", "最多只能选择" + maxPoints + "个点", "确定");
                return;
            }

            devpoints.Add(new DevPoitListInfo
            {
                PointId = liSelect.Lid,
                PointName = liSelect.Lvalue
            });
            liSelect.IsSelect = true;
            // Each name is appended with a trailing comma, for example "A," and then "A,B,".
            one_entry_ld2.Text += liSelect.Lvalue + ",";
        }
        /// <summary>
        /// 公用选择
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // All three overlay stacks are hidden, whichever one was open.
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            pointStack.IsVisible = false;
        }
        #endregion
    }
}
