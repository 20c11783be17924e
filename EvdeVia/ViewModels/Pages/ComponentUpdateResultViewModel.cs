/*
 * Turns an UpdateNowResult into what the result view shows: an image, a localized summary and
 * whether retry is offered. The values are set once in the constructor and are not changed again.
 */
using log4net;
using UiBridge;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Reflection;


#nullable disable
namespace EvdeVia.ViewModels.Pages
{
    public partial class ComponentUpdateResultViewModel : ObservableObject
    {
        //log
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pack URIs that point to images built into the application's resources.
        /// </summary>
        private const string _actionResultSuccessImgUri = "pack://application:,,,/Assets/action_result_success.png";
        private const string _actionResultErrorImgUri = "pack://application:,,,/Assets/action_result_error.png";

        #region ViewProperty
        /// <summary>
        /// Starts as the success image; the constructor then sets it to match the actual result.
        /// </summary>
        [ObservableProperty]
        private string _resultImageUri = _actionResultSuccessImgUri;

        [ObservableProperty]
        private string _resultSummary = "";

        [ObservableProperty]
        private bool _isRetryAvailable;
        #endregion


        public ComponentUpdateResultViewModel(UpdateNowResult updateResult)
        {
            UpdateViewProperties(updateResult);
        }

        private void UpdateViewProperties(UpdateNowResult updateResult)
        {
            // Only UpdateSuccess counts as success. Any other value, including results added to
            // the enum later, shows the error image and offers a retry.
            if (updateResult == UpdateNowResult.UpdateSuccess)
            {
                ResultImageUri = _actionResultSuccessImgUri;
                ResultSummary = L10N.Resources.UpdateResultSummarySuccess;
                IsRetryAvailable = false;
            }
            else
            {
                ResultImageUri = _actionResultErrorImgUri;
                ResultSummary = L10N.Resources.UpdateResultSummaryFail;
                IsRetryAvailable = true;
            }
        }
    }
}
