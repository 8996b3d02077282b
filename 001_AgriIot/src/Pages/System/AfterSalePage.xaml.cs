/*
 * Shows the after-sale contact list bound to a view model, returns to the previous page when back
 * is pressed, and places a phone call when a listed item with a number is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Lib.Phone;
using AgriIot.DataLogic;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AfterSalePage : ContentPage
    {
        //-------------------------------------------------变量
        private Boolean m_disposed = false;

        //-------------------------------------------------构造

        /// <summary>
        /// 构造方法
        /// </summary>
        public AfterSalePage()
        {

            InitializeComponent();

            AfterSaleViewModel afterSaleViewModel = new AfterSaleViewModel();

            // The new view model becomes the binding source the XAML bindings resolve against.
            BindingContext = afterSaleViewModel;



        }

        /// <summary>返回
        /// 返回
        /// 按钮点击事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and m_disposed flag let repeated back taps pop the page once; later clicks
            // do nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync(true);
                    m_disposed = true;
                }
            }
        }

        /// <summary>售后项目选中事件
        /// 售后项目选中事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件参数</param>
        private void LvwAfterSale_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises this event again with a null item, which
            // the null check skips.
            AfterSaleModel afterSaleModel = e.SelectedItem as AfterSaleModel;
            if (afterSaleModel != null)
            {
                String phone = afterSaleModel.Phone;
                //判断是否存在电话号码
                if (!string.IsNullOrEmpty(phone))
                {
                    // Items without a number skip the call, but their highlight is still cleared.
                    CallPhone.PlacePhoneCall(phone);
                }
                //清除项高亮
                lvwAfterSale.SelectedItem = null;
            }
        }
    }
}
