/*
 * A title bar button whose tooltip can be switched on and given a show delay through two
 * dependency properties. The change callback of each property pushes its value into
 * ToolTipService. While the custom tooltip is on, the button also answers the window's non-client
 * hit test when the pointer is over it. It then raises its own hover instead of leaving the
 * message to the base handling.
 */
using System.Windows;
using System.Windows.Controls;
using EvdeVia.Ui.Extensions;
using EvdeVia.Ui.Interop;

namespace EvdeVia.Ui.Controls
{

    public class CustomTitleBarButton : TitleBarButton
    {
        /// <summary>
        /// 使用自定义 ToolTip 的依赖项
        /// </summary>
        public static readonly DependencyProperty UseCustomToolTipProperty =
            DependencyProperty.Register(
                nameof(UseCustomToolTip),
                typeof(bool),
                typeof(CustomTitleBarButton),
                new PropertyMetadata(false, OnUseCustomToolTipChanged)
            );

        /// <summary>
        /// 自定义 ToolTip 初始显示延迟的依赖项（单位：毫秒）
        /// </summary>
        public static readonly DependencyProperty CustomToolTipInitialShowDelayProperty =
            DependencyProperty.Register(
                nameof(CustomToolTipInitialShowDelay),
                typeof(int),
                typeof(CustomTitleBarButton),
                new PropertyMetadata(500, OnCustomToolTipInitialShowDelayChanged)
            );

        /// <summary>
        /// 是否使用自定义 ToolTip
        /// </summary>
        public bool UseCustomToolTip
        {
            get => (bool)GetValue(UseCustomToolTipProperty);
            set => SetValue(UseCustomToolTipProperty, value);
        }

        /// <summary>
        /// 自定义 ToolTip 初始显示延迟时间（单位：毫秒）
        /// </summary>
        public int CustomToolTipInitialShowDelay
        {
            get => (int)GetValue(CustomToolTipInitialShowDelayProperty);
            set => SetValue(CustomToolTipInitialShowDelayProperty, value);
        }

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static CustomTitleBarButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomTitleBarButton),
                new FrameworkPropertyMetadata(typeof(CustomTitleBarButton))
            );
        }

        /// <summary>
        /// 当 UseCustomToolTip 发生变化时的回调
        /// </summary>
        private void OnUseCustomToolTipChanged()
        {
            // Change callbacks run only when the value changes, so the default false never reaches
            // SetIsEnabled. ToolTipService keeps its own setting until UseCustomToolTip is set at
            // least once.
            ToolTipService.SetIsEnabled(this, UseCustomToolTip);
        }

        /// <summary>
        /// 当 UseCustomToolTip 发生变化时的回调（依赖属性的委托称呼）
        /// </summary>
        private static void OnUseCustomToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Called only for instances of this type, because the property is registered with this
            // owner. The cast keeps the instance logic in the method above.
            if (d is not CustomTitleBarButton button) return;

            button.OnUseCustomToolTipChanged();
        }

        /// <summary>
        /// 当 CustomToolTipInitialShowDelay 发生变化时的回调
        /// </summary>
        private void OnCustomToolTipInitialShowDelayChanged()
        {
            // The value is passed through as milliseconds with no range check. As with the other
            // callback, the default 500 is only written once the property changes.
            ToolTipService.SetInitialShowDelay(this, CustomToolTipInitialShowDelay);
        }

        /// <summary>
        /// 当 CustomToolTipInitialShowDelay 发生变化时的回调（依赖属性的委托称呼）
        /// </summary>
        private static void OnCustomToolTipInitialShowDelayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not CustomTitleBarButton button) return;

            button.OnCustomToolTipInitialShowDelayChanged();
        }

        /// <summary>
        /// 处理窗口消息，判断鼠标是否悬停在按钮上<br/>
        /// 使用自定义 ToolTip 且鼠标悬停在按钮上时，触发悬停并标记消息已处理
        /// </summary>
        internal override bool ReactToHwndHook(User32.WM msg, nint lParam, out nint returnIntPtr)
        {
            // Only WM_NCHITTEST is intercepted. Its lParam carries the pointer's screen
            // coordinates, which are tested against this element. Every other message, and any hit
            // test while the custom tooltip is off, falls through to the base.
            if (UseCustomToolTip && msg == User32.WM.NCHITTEST && this.IsMouseOverElement(lParam))
            {
                Hover();
                // A hit-test result of 1 is HTCLIENT, so the window treats the point as ordinary
                // client area. Returning true marks the message as handled.
                returnIntPtr = 1;
                return true;
            }
            return base.ReactToHwndHook(msg, lParam, out returnIntPtr);
        }
    }
}
