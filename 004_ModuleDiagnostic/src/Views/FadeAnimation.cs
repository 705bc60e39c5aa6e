/*
 * Static helpers that fade WPF elements in or out by animating Opacity over half a second. The
 * fade-out variants collapse the element once the animation completes, and two of them also detach
 * it from its parent panel.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;

namespace ModuleDiagnostic.Views
{
    class FadeAnimation
    {
        public static void FadeIn(Control control)
        {
            DoubleAnimation fadeInAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(0.5)
            };
            // BeginAnimation replaces any opacity animation already running on the control. The
            // fade always restarts from 0, whatever the current opacity is.
            control.BeginAnimation(Control.OpacityProperty, fadeInAnimation);
        }

        public static void FadeOut(UIElement control)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.5)
            };

            // Completed fires only after the full half second. Collapsing the element then drops
            // it from layout, so surrounding content does not shift while it is still fading.
            fadeOutAnimation.Completed += (s, e) =>
            {
                control.Visibility = Visibility.Collapsed;
            };

            control.BeginAnimation(Control.OpacityProperty, fadeOutAnimation);
        }
        public static void FadeOutRemovingFromGrid(UIElement control, Grid parent)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.5)
            };

            // The element is removed from the Grid in the completion handler, not up front, so it
            // stays on screen while its opacity drops.
            fadeOutAnimation.Completed += (s, e) =>
            {
                control.Visibility = Visibility.Collapsed;
                parent.Children.Remove(control);
            };

            control.BeginAnimation(Control.OpacityProperty, fadeOutAnimation);
        }
        /// <summary>
        /// This is the same sequence as the Grid variant, but it accepts any Panel, such as a
        /// StackPanel or Canvas.
        /// </summary>
        public static void FadeOutRemovingFromPanel(UIElement control, Panel parent)
        {
            DoubleAnimation fadeOutAnimation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = TimeSpan.FromSeconds(0.5)
            };

            fadeOutAnimation.Completed += (s, e) =>
            {
                control.Visibility = Visibility.Collapsed;
                parent.Children.Remove(control);
            };

            control.BeginAnimation(Control.OpacityProperty, fadeOutAnimation);
        }

    }
}
