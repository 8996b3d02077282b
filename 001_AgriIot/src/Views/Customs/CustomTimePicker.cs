/*
 * Carries a time picker's settings (an initial time, a returned time and a display format) between
 * page code and whatever observes the picker. Two bindable flags, IsShowTimePicker and
 * IsInitTimePicker, are the change signals. InitTime, ReciveTime and Format are plain properties
 * that raise no notification, so set them before changing the flag that makes an observer read
 * them.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.Views
{
    /// <summary>
    ///     时间选择器
    /// </summary>
    public class CustomTimePicker : View
    {
        private TimeSpan m_reciveTime;
        private TimeSpan m_initTime;

        public static readonly BindableProperty IsShowProperty = BindableProperty.Create(
            propertyName: "IsShowTimePicker",
            returnType: typeof(bool),
            declaringType: typeof(CustomTimePicker),
            defaultValueCreator: (bindable) => false);
        public bool IsShowTimePicker
        {
            get => (bool)GetValue(IsShowProperty);
            set => SetValue(IsShowProperty, value);
        }

        /// <summary>
        /// Its change notifications carry the name IsReciveTimePicker, not IsInitTimePicker.
        /// </summary>
        public static readonly BindableProperty IsInitTimeProperty = BindableProperty.Create(
            propertyName: "IsReciveTimePicker",
            returnType: typeof(bool),
            declaringType: typeof(CustomTimePicker),
            defaultValueCreator: (bindable) => false);
        /// <summary>
        ///     在UI线程中更新当前控件时间
        /// </summary>
        public bool IsInitTimePicker
        {
            get => (bool)GetValue(IsInitTimeProperty);
            set => SetValue(IsInitTimeProperty, value);
        }

        /// <summary>
        ///     控件初始化时间
        /// </summary>
        public TimeSpan InitTime
        {
            get => m_initTime;
            set => m_initTime = value;
        }

        /// <summary>
        ///     选时控件返回或者设置时间
        /// </summary>
        public TimeSpan ReciveTime
        {
            get => m_reciveTime;
            set => m_reciveTime = value;
        }

        /// <summary>
        ///     时间显示格式(如 HH:mm)
        /// </summary>
        public string Format { get; set; }

    }
}
