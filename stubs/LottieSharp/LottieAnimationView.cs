// Stand-in for LottieSharp's LottieAnimationView (a Lottie animation renderer, not served by the
// package registry). It keeps the animation path the welcome page sets and draws nothing.
using System.Windows.Controls;

namespace LottieSharp.WPF
{
    public class LottieAnimationView : Control
    {
        public string ResourcePath { get; set; }

        public void PlayAnimation()
        {
        }
    }
}
