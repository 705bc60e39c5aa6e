// Stand-in for WPF-UI's transitions (Wpf.Ui.Animations), which are not served by the registry.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Wpf.Ui.Animations;

public enum Transition
{
    FadeInWithSlide
}

public static class TransitionAnimationProvider
{
    /// <summary>
    /// Fades the element in while it slides up into place, over <paramref name="duration"/>
    /// milliseconds. False when the element is not a UIElement.
    /// </summary>
    public static bool ApplyTransition(object element, Transition type, int duration)
    {
        if (element is not UIElement uiElement) return false;

        var time = new Duration(TimeSpan.FromMilliseconds(duration));
        var easing = new CubicEase { EasingMode = EasingMode.EaseOut };
        var slide = new TranslateTransform();
        uiElement.RenderTransform = slide;
        uiElement.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, time) { EasingFunction = easing });
        slide.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(30, 0, time) { EasingFunction = easing });
        return true;
    }
}
