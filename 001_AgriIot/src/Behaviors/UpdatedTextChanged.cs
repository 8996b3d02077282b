/*
 * Relays a Slider's ValueChanged as a plain TextChanged event, so a page can refresh its text on
 * every change of value.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.Behaviors
{
    /// <summary>
    /// 滑块数值变化行为：数值改变时通知页面更新显示的文字
    /// </summary>
    public class UpdatedTextChanged : Behavior<Slider>
    {
        /// <summary>
        /// 滑块数值已改变，需要更新文字
        /// </summary>
        public event EventHandler TextChanged;

        protected override void OnAttachedTo(Slider bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.ValueChanged += OnValueChanged;
        }

        protected override void OnDetachingFrom(Slider bindable)
        {
            bindable.ValueChanged -= OnValueChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnValueChanged(object sender, ValueChangedEventArgs e)
        {
            // The old and new values are not passed on. Handlers read the current value from the
            // sender Slider.
            TextChanged?.Invoke(sender, EventArgs.Empty);
        }
    }
}
