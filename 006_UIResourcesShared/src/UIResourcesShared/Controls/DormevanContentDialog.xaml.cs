/*
 * Wraps a dialog's title, message and two button captions in dependency properties, and each CLR
 * setter raises PropertyChanged after storing its value. The secondary button starts Hidden in the
 * constructor. SecondaryButtonText turns it Visible the first time non-blank text arrives, unless
 * a caller has already set its visibility. Clicks on the two buttons are forwarded to the
 * PrimaryButtonAction and SecondaryButtonAction delegates, which the host assigns to decide what
 * each button does.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace UIResourcesShared.Controls
{
    /// <summary>
    /// Interaction logic for DormevanContentDialog.xaml
    /// </summary>
    public sealed partial class DormevanContentDialog : INotifyPropertyChanged
    {
        #region External
        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set
            {
                SetValue(MessageProperty, value);
                OnPropertyChanged();
            }
        }

         public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public string? PrimaryButtonText
        {
            get => (string)GetValue(PrimaryButtonTextProperty);
            set
            {
                SetValue(PrimaryButtonTextProperty, value);
                OnPropertyChanged();
            }
        }

        public string? SecondaryButtonText
        {
            get => (string)GetValue(SecondaryButtonTextProperty);
            set
            {
                // Only non-empty text is trimmed: "  Cancel " is stored as "Cancel", and
                // whitespace-only input becomes an empty string, which below leaves the button
                // hidden. Null passes through unchanged.
                if (value?.Length > 0)
                    value = value.Trim();

                // A visibility set by the caller takes precedence over the text. Visibility is
                // derived from the text only while the constructor's Hidden stands, and text never
                // hides the button.
                if (IsVisibleSecondaryButton != Visibility.Hidden)
                {
                    // Reassigns the value already held, so visibility does not change; the only
                    // effect is a PropertyChanged notification for IsVisibleSecondaryButton.
                    IsVisibleSecondaryButton = (Visibility)GetValue(VisibleSecondaryButton);
                }
                else if (!string.IsNullOrEmpty(value))
                {
                    IsVisibleSecondaryButton = Visibility.Visible;
                }

                SetValue(SecondaryButtonTextProperty, value);
                OnPropertyChanged();
            }
        }

        public Visibility IsVisibleSecondaryButton
        {
            get => (Visibility)GetValue(VisibleSecondaryButton);
            set
            {
                SetValue(VisibleSecondaryButton, value);
                OnPropertyChanged();
            }
        }

        #endregion External


        /// <summary>
        /// The registered names end in "Property" rather than matching the CLR wrappers, but the
        /// wrappers go through these static fields, so they do not rely on the registered name.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("MessageProperty",
                typeof(string), typeof(DormevanContentDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("TitleProperty",
                typeof(string), typeof(DormevanContentDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyProperty.Register("PrimaryButtonTextProperty", typeof(string),
                typeof(DormevanContentDialog), new PropertyMetadata(null));

        public static readonly DependencyProperty SecondaryButtonTextProperty =
            DependencyProperty.Register("SecondaryButtonTextProperty", typeof(string),
                typeof(DormevanContentDialog), new PropertyMetadata(null));

        /// <summary>
        /// default(Visibility) is Visible, so without the constructor the button would show. The
        /// constructor's Hidden is the state that SecondaryButtonText tests for.
        /// </summary>
        public static readonly DependencyProperty VisibleSecondaryButton =
            DependencyProperty.Register("VisibleSecondaryButton", typeof(Visibility),
                typeof(DormevanContentDialog), new PropertyMetadata(default(Visibility)));

        /// <summary>
        /// These are public delegate fields, not events: assigning one replaces any earlier
        /// handler, and a null field makes the matching click do nothing.
        /// </summary>
        public EventHandler<RoutedEventArgs>? PrimaryButtonAction;
        public EventHandler<RoutedEventArgs>? SecondaryButtonAction;


        public DormevanContentDialog()
        {
            InitializeComponent();
            // Runs before any object-initializer or later assignment of SecondaryButtonText, which
            // only derives visibility while this Hidden value stands.
            IsVisibleSecondaryButton = Visibility.Hidden;
        }

        private void PrimaryButton_OnClick(object sender, RoutedEventArgs e)
        {
            PrimaryButtonAction?.Invoke(sender, e);
        }

        private void SecondaryButton_OnClick(object sender, RoutedEventArgs e)
        {
            SecondaryButtonAction?.Invoke(sender, e);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // Returns false without notifying when the new value equals the stored one under the
            // type's default equality. Otherwise it stores the value, raises PropertyChanged for
            // the calling member and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
