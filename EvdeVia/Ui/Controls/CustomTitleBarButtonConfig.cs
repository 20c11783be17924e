/*
 * Holds one title bar button's tooltip settings as dependency properties, so they can be set or
 * bound in XAML and watched through property descriptors. CustomTitleBar reads all four values
 * when it applies a config. It watches every property except ButtonType for changes, and
 * ButtonType chooses which template part receives the other three values.
 */
using System.Windows;

namespace EvdeVia.Ui.Controls
{
    /// <summary>
    /// 自定义标题栏按钮设置类
    /// </summary>
    public class CustomTitleBarButtonConfig : DependencyObject
    {
        /// <summary>
        /// 按钮类型
        /// </summary>
        public static readonly DependencyProperty ButtonTypeProperty =
            DependencyProperty.Register(
                nameof(ButtonType),
                typeof(TitleBarButtonType),
                typeof(CustomTitleBarButtonConfig),
                new PropertyMetadata(TitleBarButtonType.Unknown)
            );

        /// <summary>
        /// 获取或设置按钮类型
        /// </summary>
        public TitleBarButtonType ButtonType
        {
            // The default Unknown matches no template part, so a config that never sets this
            // property has no effect on any button.
            get => (TitleBarButtonType)GetValue(ButtonTypeProperty);
            set => SetValue(ButtonTypeProperty, value);
        }

        /// <summary>
        /// 自定义 ToolTip
        /// </summary>
        public static readonly DependencyProperty CustomToolTipProperty =
            DependencyProperty.Register(
                nameof(CustomToolTip),
                typeof(object),
                typeof(CustomTitleBarButtonConfig),
                new PropertyMetadata((PropertyChangedCallback?)null)
            );

        /// <summary>
        /// 获取或设置自定义 ToolTip
        /// </summary>
        public object? CustomToolTip
        {
            // Any object is accepted and copied unchanged into the button's ToolTip. A null value
            // removes any tooltip content set earlier.
            get => GetValue(CustomToolTipProperty);
            set => SetValue(CustomToolTipProperty, value);
        }

        /// <summary>
        /// 是否使用自定义 ToolTip 的依赖属性
        /// </summary>
        public static readonly DependencyProperty UseCustomToolTipProperty =
            DependencyProperty.Register(
                nameof(UseCustomToolTip),
                typeof(bool),
                typeof(CustomTitleBarButtonConfig),
                new PropertyMetadata(false)
            );

        /// <summary>
        /// 是否使用自定义 ToolTip
        /// </summary>
        public bool UseCustomToolTip
        {
            // Copied to the button's UseCustomToolTip, which enables or disables ToolTipService
            // for it and decides whether the button answers the hit test itself.
            get => (bool)GetValue(UseCustomToolTipProperty);
            set => SetValue(UseCustomToolTipProperty, value);
        }

        /// <summary>
        /// 自定义 ToolTip 初始显示延迟时间（单位：毫秒）
        /// </summary>
        public static readonly DependencyProperty CustomToolTipInitialShowDelayProperty =
            DependencyProperty.Register(
                nameof(CustomToolTipInitialShowDelay),
                typeof(int),
                typeof(CustomTitleBarButtonConfig),
                new PropertyMetadata(500)
            );

        /// <summary>
        /// 获取或设置自定义 ToolTip 初始显示延迟时间（单位：毫秒）
        /// </summary>
        public int CustomToolTipInitialShowDelay
        {
            // Milliseconds. The default of 500 equals the button's own default, so an untouched
            // config leaves the delay the same.
            get => (int)GetValue(CustomToolTipInitialShowDelayProperty);
            set => SetValue(CustomToolTipInitialShowDelayProperty, value);
        }
    }
}
