/*
 * Shows an About window bound to itself and positions it as a notification, both before and after
 * its content renders. It focuses the close button on load and closes when that button is clicked.
 */
using System;
using System.Windows;
using log4net;
using Utility;

namespace EvdeViaTray.Views;

/// <summary>
/// AboutWindow.xaml に対する相互作用ロジック
/// </summary>
public partial class AboutWindow : Wpf.Ui.Controls.FluentWindow
{
    public AboutWindow()
    {
        this.DataContext = this;

        WindowManipulation.AdjustInitialNotificationPosition(this);

        InitializeComponent();
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
        WindowManipulation.AdjustNotificationPosition(this);
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        this.CloseButton.Focus();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
