/*
 * Forwards each ListView tap to subscribers through PointTapped and then clears the list's
 * selection, so the same point can be tapped again.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.Behaviors
{
    /// <summary>
    /// 点位列表点击行为：点击某个点位时通知页面（选中/取消该点位），并取消列表的选中状态
    /// </summary>
    public class ItemTappedPointBehavior : Behavior<ListView>
    {
        /// <summary>
        /// 点击了某个点位
        /// </summary>
        public event EventHandler<ItemTappedEventArgs> PointTapped;

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemTapped += OnItemTapped;
        }

        /// <summary>
        /// Removes the handler that OnAttachedTo added, so a detached list no longer raises
        /// PointTapped.
        /// </summary>
        protected override void OnDetachingFrom(ListView bindable)
        {
            bindable.ItemTapped -= OnItemTapped;
            base.OnDetachingFrom(bindable);
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Handlers get the ListView as sender and the tapped row in e.Item. The selection is
            // cleared only after they return.
            PointTapped?.Invoke(sender, e);
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
        }
    }
}
