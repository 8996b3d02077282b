/*
 * Clears a ListView's selection after each tap, so the same row can be tapped again and its
 * highlight does not stay on.
 */
using Xamarin.Forms;

namespace AgriIot.Behaviors
{
    /// <summary>
    /// 列表点击行为：点击某行后取消其选中状态，便于再次点选同一行
    /// </summary>
    public class ItemTappedBehavior : Behavior<ListView>
    {
        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ItemTapped += OnItemTapped;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            // Unsubscribing on detach stops the list from keeping the handler after the behavior
            // is removed.
            bindable.ItemTapped -= OnItemTapped;
            base.OnDetachingFrom(bindable);
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
        }
    }
}
