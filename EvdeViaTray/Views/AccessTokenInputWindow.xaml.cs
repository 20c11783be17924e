/*
 * Reads an access token from a password box and asks UiBridgeClient to unload the agent with it.
 * On an OK reply the window closes; otherwise it shows a localized error and re-enables its
 * buttons. The window binds to itself and is placed as a notification before and after rendering.
 * Cancel closes the window without sending any request.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using log4net;
using UiBridge;
using Utility;
using EvdeViaTray.L10N;

namespace EvdeViaTray.Views;


/// <summary>
/// AccessTokenInputWindow.xaml に対する相互作用ロジック
/// </summary>
public partial class AccessTokenInputWindow : Wpf.Ui.Controls.FluentWindow
{
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public AccessTokenInputWindow()
    {
        this.DataContext = this;

        WindowManipulation.AdjustInitialNotificationPosition(this);

        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        this.boxAccessToken.Focus();
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
        WindowManipulation.AdjustNotificationPosition(this);
    }

    private async void BtnSubmit_Click(object sender, RoutedEventArgs e)
    {
        _logger.Info("[Enter] BtnSubmit_Click...");

        // Both buttons stay disabled while the request is pending, so a second submit or a Cancel
        // cannot interleave. Any error from an earlier attempt is also hidden.
        this.SubmitButton.IsEnabled = false;
        this.CancelButton.IsEnabled = false;
        this.textBlockErrorMessage.Visibility = Visibility.Hidden;

        // Starts as Busy, so a timeout or exception, which leave it unassigned, takes the same
        // error path as a non-OK reply.
        UnloadRequestResult result = UnloadRequestResult.Busy;
        using CancellationTokenSource? cts = new(TimeSpan.FromMinutes(3));
        try 
        {
            string accessToken = this.boxAccessToken.Password;
            Mouse.OverrideCursor = Cursors.Wait;
            result = await UiBridgeClient.UnloadAgentAsync(accessToken, cts.Token);
        }
        catch (OperationCanceledException ex)
        {
            _logger.Error($"Timeout in UnloadAgentAsync: [{ex.Message}]");
        }
        catch (Exception ex)
        {
            _logger.Error($"Exception in UnloadAgentAsync: [{ex.Message}]");
        }
        finally
        {
            // Clearing the cursor in finally restores it after success, timeout or exception.
            Mouse.OverrideCursor = null;
        }

        if (result == UnloadRequestResult.OK)
        {
            Close();
            return;
        }

        this.textBlockErrorMessage.Text = L10N.Resources.ErrorUnloadAgent;
        this.textBlockErrorMessage.Visibility = Visibility.Visible;
        this.CancelButton.IsEnabled = true;
        this.SubmitButton.IsEnabled = true;

        // Reached only on failure, because the success path returns before this point.
        _logger.Info("[Leave] BtnSubmit_Click...");
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        _logger.Info("[Enter] BtnCancel_Click...");

        Close();

        _logger.Info("[Leave] BtnCancel_Click...");
    }
}
