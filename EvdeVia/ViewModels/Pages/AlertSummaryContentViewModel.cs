/*
 * Holds a text string and a display flag; both are set by the constructor and can change
 * afterwards, and the flag defaults to false.
 */
namespace EvdeVia.ViewModels.Pages
{
    public class AlertSummaryContentViewModel
    {
        public AlertSummaryContentViewModel(string content, bool isShowIcon = false)
        {
            Content = content;
            IsShowIcon = isShowIcon;
        }

        public string Content { get; set; }
        public bool IsShowIcon { get; set; }
    }

}
