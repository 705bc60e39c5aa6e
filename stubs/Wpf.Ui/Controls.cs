// Stand-in for WPF-UI's controls (Wpf.Ui.Controls), which are not served by the registry: plain WPF
// subclasses with the properties the suite's XAML sets.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]

namespace Wpf.Ui.Controls;

/// <summary>
/// An empty subclass, so it behaves as a plain WPF Window; WPF-UI's FluentWindow adds its own
/// backdrop and title-bar handling, which this stub lacks.
/// </summary>
public class FluentWindow : Window
{
}

/// <summary>
/// Only three values exist here; WPF-UI's enum also has others, such as Caption and Subtitle, so
/// XAML that names one of those does not parse against this stub.
/// </summary>
public enum FontTypography
{
    Title,
    Body,
    BodyStrong
}

/// <summary>A TextBlock whose FontTypography sets its size and weight.</summary>
public class TextBlock : System.Windows.Controls.TextBlock
{
    public static readonly DependencyProperty FontTypographyProperty = DependencyProperty.Register(
        nameof(FontTypography), typeof(FontTypography), typeof(TextBlock),
        new PropertyMetadata(FontTypography.Body, OnFontTypographyChanged));

    public FontTypography FontTypography
    {
        get => (FontTypography)GetValue(FontTypographyProperty);
        set => SetValue(FontTypographyProperty, value);
    }

    private static void OnFontTypographyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var textBlock = (TextBlock)d;
        var typography = (FontTypography)e.NewValue;
        textBlock.FontSize = typography == FontTypography.Title ? 28 : 14;
        textBlock.FontWeight = typography == FontTypography.Body ? FontWeights.Normal : FontWeights.SemiBold;
    }
}

/// <summary>An on/off switch: a ToggleButton.</summary>
public class ToggleSwitch : ToggleButton
{
}

/// <summary>A TextBox that shows PlaceholderText, greyed, while it is empty.</summary>
public class TextBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.Register(
        nameof(PlaceholderText), typeof(string), typeof(TextBox),
        new PropertyMetadata("", (d, _) => ((TextBox)d).ShowPlaceholder()));

    public string PlaceholderText
    {
        get => (string)GetValue(PlaceholderTextProperty);
        set => SetValue(PlaceholderTextProperty, value);
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        base.OnTextChanged(e);
        ShowPlaceholder();
    }

    private void ShowPlaceholder()
    {
        if (Text.Length > 0 || PlaceholderText.Length == 0)
        {
            ClearValue(BackgroundProperty);
            return;
        }

        var placeholder = new System.Windows.Controls.TextBlock
        {
            Text = PlaceholderText,
            Foreground = Brushes.Gray,
            Margin = new Thickness(4, 0, 0, 0)
        };
        Background = new VisualBrush(placeholder) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left };
    }
}

/// <summary>The TextBox for a number.</summary>
public class NumberBox : TextBox
{
}

/// <summary>
/// Only Primary and Secondary exist here; WPF-UI's ControlAppearance also has values such as Danger
/// and Transparent.
/// </summary>
public enum ControlAppearance
{
    Primary,
    Secondary
}

/// <summary>
/// A Button drawn as a rounded border (CornerRadius) holding its Icon before its content; the
/// Appearance picks the background.
/// </summary>
public class Button : System.Windows.Controls.Button
{
    public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
        nameof(Icon), typeof(object), typeof(Button), new PropertyMetadata(null));

    public static readonly DependencyProperty AppearanceProperty = DependencyProperty.Register(
        nameof(Appearance), typeof(ControlAppearance), typeof(Button),
        new PropertyMetadata(ControlAppearance.Primary, (d, e) => ((Button)d).Background =
            (ControlAppearance)e.NewValue == ControlAppearance.Primary ? SystemColors.HighlightBrush : SystemColors.ControlBrush));

    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius), typeof(CornerRadius), typeof(Button), new PropertyMetadata(default(CornerRadius)));

    public Button()
    {
        var border = new FrameworkElementFactory(typeof(Border));
        border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
        border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
        border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
        border.SetValue(Border.CornerRadiusProperty, new TemplateBindingExtension(CornerRadiusProperty));
        border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
        var panel = new FrameworkElementFactory(typeof(StackPanel));
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
        panel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
        panel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
        var icon = new FrameworkElementFactory(typeof(ContentPresenter));
        icon.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(IconProperty));
        icon.SetValue(MarginProperty, new Thickness(0, 0, 8, 0));
        panel.AppendChild(icon);
        panel.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
        border.AppendChild(panel);
        Template = new ControlTemplate(typeof(Button)) { VisualTree = border };
        Background = SystemColors.HighlightBrush;
    }

    public object? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public ControlAppearance Appearance
    {
        get => (ControlAppearance)GetValue(AppearanceProperty);
        set => SetValue(AppearanceProperty, value);
    }

    public CornerRadius CornerRadius
    {
        get => (CornerRadius)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
}

/// <summary>An icon drawn from the system's icon font; Glyph is its character.</summary>
public class FontIcon : System.Windows.Controls.TextBlock
{
    public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register(
        nameof(Glyph), typeof(string), typeof(FontIcon),
        new PropertyMetadata("", (d, e) => ((FontIcon)d).Text = (string)e.NewValue));

    public FontIcon() => FontFamily = new FontFamily("Segoe Fluent Icons, Segoe MDL2 Assets");

    public string Glyph
    {
        get => (string)GetValue(GlyphProperty);
        set => SetValue(GlyphProperty, value);
    }
}
