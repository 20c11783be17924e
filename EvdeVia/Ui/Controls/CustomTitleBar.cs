/*
 * Extends the title bar so that a collection of per-button config objects sets the tooltip
 * behaviour of the buttons in its template. Setting the collection subscribes to its structural
 * changes. It also uses property descriptors to watch three properties of each config. Any such
 * change copies config values onto the matching template part. A list of watched configs stops a
 * config from being subscribed twice and lets a Reset or an unload drop every subscription. Values
 * are applied again whenever the template is applied, because the parts do not exist before that.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using Wpf.Ui.Abstractions.Controls;

namespace EvdeVia.Ui.Controls
{
    /// <summary>
    /// 自定义标题栏
    /// </summary>
    public class CustomTitleBar : TitleBar
    {
        /// <summary>
        /// 对标题栏按钮设置集合进行依赖项
        /// </summary>
        public static readonly DependencyProperty CustomTitleBarButtonConfigsProperty =
            DependencyProperty.Register(
                nameof(CustomTitleBarButtonConfigs),
                typeof(ObservableCollection<CustomTitleBarButtonConfig>),
                typeof(CustomTitleBar),
                new PropertyMetadata(null, OnTitleBarButtonConfigsChanged)
            );

        /// <summary>
        /// 标题栏按钮设置集合
        /// </summary>
        public ObservableCollection<CustomTitleBarButtonConfig> CustomTitleBarButtonConfigs
        {
            get => (ObservableCollection<CustomTitleBarButtonConfig>)GetValue(CustomTitleBarButtonConfigsProperty);
            set => SetValue(CustomTitleBarButtonConfigsProperty, value);
        }

        /// <summary>
        /// Configs whose property changes this bar watches; a Reset lists no old items.
        /// </summary>
        private readonly List<CustomTitleBarButtonConfig> _registeredConfigs = new();

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static CustomTitleBar()
        {
            // Points the default style lookup at this type rather than the base title bar, so a
            // style keyed on CustomTitleBar supplies the template with the named button parts.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CustomTitleBar),
                new FrameworkPropertyMetadata(typeof(CustomTitleBar))
            );
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomTitleBar()
        {
            // 确保集合始终有实例，避免空引用
            CustomTitleBarButtonConfigs = new ObservableCollection<CustomTitleBarButtonConfig>();
            // The descriptors keep a watched config's bar alive, so the bar stops watching while unloaded.
            Loaded += (_, _) => { foreach (var config in CustomTitleBarButtonConfigs ?? []) RegisterButtonConfigPropertyChanges(config); };
            // ToList takes a copy because each unregister removes the config from
            // _registeredConfigs, and changing the list while enumerating it would throw. A later
            // Loaded registers the configs again, and any config still watched is skipped by the
            // guard in ManageButtonConfigPropertyChanges.
            Unloaded += (_, _) => { foreach (var config in _registeredConfigs.ToList()) UnregisterButtonConfigPropertyChanges(config); };
        }

        /// <summary>
        /// 当标题栏按钮设置集合属性值发生变化时的回调
        /// </summary>
        private static void OnTitleBarButtonConfigsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static callback receives the owner as a DependencyObject, so it must be cast
            // back before the instance handlers can be reached.
            if (d is not CustomTitleBar titleBar) return;

            // 旧集合：取消订阅（集合 + 每个配置的属性变化）
            if (e.OldValue is ObservableCollection<CustomTitleBarButtonConfig> oldCollection)
            {
                // Detaching first means an old collection that is still modified elsewhere no
                // longer reapplies settings on this bar.
                oldCollection.CollectionChanged -= titleBar.ButtonConfigs_CollectionChanged;
                foreach (var config in oldCollection)
                {
                    titleBar.UnregisterButtonConfigPropertyChanges(config);
                }
            }

            // 新集合：订阅（集合 + 每个配置的属性变化）
            if (e.NewValue is ObservableCollection<CustomTitleBarButtonConfig> newCollection)
            {
                // The constructor's assignment also runs this path with a null OldValue. At that
                // point no template exists yet, so the ApplyAllButtonConfigs below finds no parts
                // and OnApplyTemplate applies the values later.
                newCollection.CollectionChanged += titleBar.ButtonConfigs_CollectionChanged;
                foreach (var config in newCollection)
                {
                    titleBar.RegisterButtonConfigPropertyChanges(config);
                }
                // 初始应用所有配置（外部可能已预置）
                titleBar.ApplyAllButtonConfigs();
            }
        }

        /// <summary>
        /// 当标题栏按钮设置集合发生变化时的回调
        /// </summary>
        private void ButtonConfigs_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // 移除项：取消订阅其属性变化
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Copied with ToList for the same reason as in Unloaded, because
                // UnregisterButtonConfigPropertyChanges removes entries from _registeredConfigs.
                foreach (var config in _registeredConfigs.ToList())
                {
                    UnregisterButtonConfigPropertyChanges(config);
                }
            }
            // Remove and Replace fill OldItems. A Replace also fills NewItems, so the outgoing
            // config is unwatched and the incoming one watched. A Move lists the same item in
            // both, so it ends up watched again.
            if (e.OldItems != null)
            {
                foreach (CustomTitleBarButtonConfig config in e.OldItems)
                {
                    UnregisterButtonConfigPropertyChanges(config);
                }
            }

            if (e.NewItems != null)
            {
                foreach (CustomTitleBarButtonConfig config in e.NewItems)
                {
                    RegisterButtonConfigPropertyChanges(config);
                }
            }

            // 任意结构变化后，重新应用一次所有配置，保证模板与配置同步
            ApplyAllButtonConfigs();
        }

        /// <summary>
        /// 配置按钮属性变化的监听
        /// </summary>
        private void ManageButtonConfigPropertyChanges(CustomTitleBarButtonConfig config, bool register)
        {
            // Returns when there is nothing to change. For example, registering an already watched
            // config gives Contains true, which equals register true, so the handlers are not
            // added a second time. Unregistering a config that was never watched likewise does
            // nothing.
            if (config == null || register == _registeredConfigs.Contains(config)) return;

            // 可能会变化的属性们
            var useCustomToolTipDescriptor = DependencyPropertyDescriptor.FromProperty(CustomTitleBarButtonConfig.UseCustomToolTipProperty, typeof(CustomTitleBarButtonConfig));
            var customToolTipDescriptor = DependencyPropertyDescriptor.FromProperty(CustomTitleBarButtonConfig.CustomToolTipProperty, typeof(CustomTitleBarButtonConfig));
            var customToolTipInitialShowDelayDescriptor = DependencyPropertyDescriptor.FromProperty(CustomTitleBarButtonConfig.CustomToolTipInitialShowDelayProperty, typeof(CustomTitleBarButtonConfig));

            // ButtonType is not among the watched properties, so a changed ButtonType only takes
            // effect on the next full apply: a collection change, a new collection or a new
            // template.
            if (register)
            {
                _registeredConfigs.Add(config);
                useCustomToolTipDescriptor.AddValueChanged(config, OnButtonConfigPropertyChanged);
                customToolTipDescriptor.AddValueChanged(config, OnButtonConfigPropertyChanged);
                customToolTipInitialShowDelayDescriptor.AddValueChanged(config, OnButtonConfigPropertyChanged);
            }
            else
            {
                _registeredConfigs.Remove(config);
                useCustomToolTipDescriptor.RemoveValueChanged(config, OnButtonConfigPropertyChanged);
                customToolTipDescriptor.RemoveValueChanged(config, OnButtonConfigPropertyChanged);
                customToolTipInitialShowDelayDescriptor.RemoveValueChanged(config, OnButtonConfigPropertyChanged);
            }
        }

        /// <summary>
        /// 订阅新增按钮设置属性变化事件
        /// </summary>
        private void RegisterButtonConfigPropertyChanges(CustomTitleBarButtonConfig config)
        {
            ManageButtonConfigPropertyChanges(config, true);
        }

        /// <summary>
        /// 取消订阅按钮设置属性变化事件
        /// </summary>
        private void UnregisterButtonConfigPropertyChanges(CustomTitleBarButtonConfig config)
        {
            ManageButtonConfigPropertyChanges(config, false);
        }

        /// <summary>
        /// 当按钮设置属性发生变化时应用相应配置
        /// </summary>
        private void OnButtonConfigPropertyChanged(object? sender, EventArgs e)
        {
            // The descriptors pass the changed config as sender, so only that one button is
            // updated instead of every button.
            if (sender is not CustomTitleBarButtonConfig config) return;

            ApplyButtonConfig(config);
        }

        /// <summary>
        /// 应用所有按钮设置
        /// </summary>
        private void ApplyAllButtonConfigs()
        {
            // The property can be set to null from outside, even though the constructor assigns an
            // empty collection.
            if (CustomTitleBarButtonConfigs == null) return;
            
            foreach (var config in CustomTitleBarButtonConfigs)
            {
                ApplyButtonConfig(config);
            }
        }

        /// <summary>
        /// 应用按钮设置
        /// </summary>
        private void ApplyButtonConfig(CustomTitleBarButtonConfig config)
        {
            if (config == null) return;

            try
            {
                // 根据 ButtonType 确定模板中部件的名称
                string partName = GetButtonPartName(config.ButtonType);
                // Yields nothing before the template is applied, when the part is absent or when
                // the part is not a CustomTitleBarButton. In those cases the config has no effect
                // until a later apply finds a matching part.
                if (GetTemplateChild(partName) is CustomTitleBarButton button)
                {
                    // 同步设置
                    button.UseCustomToolTip = config.UseCustomToolTip;
                    // The content is assigned even when UseCustomToolTip is false. Whether it
                    // appears depends on the button's UseCustomToolTip, which enables or disables
                    // ToolTipService.
                    button.ToolTip = config.CustomToolTip;
                    button.CustomToolTipInitialShowDelay = config.CustomToolTipInitialShowDelay;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // 如果 ButtonType 是 Unknown 或其他不受支持的类型，则会抛出异常，可以安全地忽略
            }
        }

        /// <summary>
        /// 根据 TitleBarButtonType 返回对应的模板部件名
        /// </summary>
        private static string GetButtonPartName(TitleBarButtonType buttonType)
        {
            // Maximize and Restore map to separate parts. Unknown, the config's default, and any
            // other value throw, and ApplyButtonConfig catches the exception.
            return buttonType switch
            {
                TitleBarButtonType.Help => "PART_HelpButton",
                TitleBarButtonType.Minimize => "PART_MinimizeButton",
                TitleBarButtonType.Maximize => "PART_MaximizeButton",
                TitleBarButtonType.Restore => "PART_RestoreButton",
                TitleBarButtonType.Close => "PART_CloseButton",
                _ => throw new ArgumentOutOfRangeException(nameof(buttonType))
            };
        }

        /// <summary>
        /// 每次应用模板时也要重新应用按钮设置
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs after the base has built the template, so GetTemplateChild can now find the
            // parts that earlier applies missed.
            ApplyAllButtonConfigs();
        }
    }
}
