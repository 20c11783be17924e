// Stand-in for the LottieSharp package (not served by the registry here). No animation file is
// shipped, so it shows an indeterminate progress bar that runs while the animation plays.
using System.Windows.Controls;

namespace LottieSharp.WPF
{
    public class LottieAnimationView : ContentControl
    {
        private readonly ProgressBar _bar = new() { Height = 4, IsIndeterminate = true };

        public LottieAnimationView()
        {
            Content = _bar;
        }

        public void PlayAnimation() => _bar.IsIndeterminate = true;

        public void StopAnimation() => _bar.IsIndeterminate = false;
    }
}
