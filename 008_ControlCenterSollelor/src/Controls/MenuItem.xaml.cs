using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlCenterSollelor.Controls;

/// <summary>
///   Interação lógica para MenuItem.xam
/// </summary>
internal partial class MenuItem
{
    /// <summary>
    ///   The icon dependency property.
    /// </summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(nameof(Icon), typeof(PathGeometry), typeof(MenuItem));

    /// <summary>
    ///   The image menu dependency property.
    /// </summary>
    public static readonly DependencyProperty ImageMenuProperty =
        DependencyProperty.Register(nameof(ImageMenu), typeof(BitmapImage), typeof(MenuItem));

    /// <summary>
    ///   The icon width dependency property.
    /// </summary>
    public static readonly DependencyProperty IconWidthProperty =
        DependencyProperty.Register(nameof(IconWidth), typeof(int), typeof(MenuItem));

    /// <summary>
    ///   The icon height dependency property.
    /// </summary>
    public static readonly DependencyProperty IconHeightProperty =
        DependencyProperty.Register(nameof(IconHeight), typeof(int), typeof(MenuItem));

    /// <summary>
    ///   The indicator brush dependency property.
    /// </summary>
    public static readonly DependencyProperty IndicatorBrushProperty =
        DependencyProperty.Register(nameof(IndicatorBrush), typeof(SolidColorBrush), typeof(MenuItem));

    /// <summary>
    ///   The text dependency property.
    /// </summary>
    public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
        typeof(MenuItem));

    /// <summary>
    ///   The is selected dependency property.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(nameof(IsSelected),
        typeof(bool), typeof(MenuItem));

    /// <summary>
    ///   The group name dependency property.
    /// </summary>
    public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(nameof(GroupName),
        typeof(string), typeof(MenuItem));

    /// <summary>
    /// Set only from the Text initializer. It marks the item that should start checked once its
    /// radio button loads.
    /// </summary>
    private bool IsChecked { get; init; }

    public MenuItem()
    {
        InitializeComponent();
    }

    /// <summary>
    ///   Gets or sets the icon.
    /// </summary>
    /// <value>The icon.</value>
    public PathGeometry Icon
    {
        // Unset reference-type properties have no default metadata, so their getters return null
        // until a value is assigned.
        get => (PathGeometry)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    /// <summary>
    ///   Gets or sets the Logotipo do item do menu.
    /// </summary>
    /// <value>The Logotipo.</value>
    public BitmapImage ImageMenu
    {
        get => (BitmapImage)GetValue(ImageMenuProperty);
        set => SetValue(ImageMenuProperty, value);
    }

    /// <summary>
    ///   Gets or sets the width of the icon.
    /// </summary>
    /// <value>The width of the icon.</value>
    public int IconWidth
    {
        // Registered without metadata, so this reads 0 until set. IconHeight works the same way.
        get => (int)GetValue(IconWidthProperty);
        set => SetValue(IconWidthProperty, value);
    }

    /// <summary>
    ///   Gets or sets the height of the icon.
    /// </summary>
    /// <value>The height of the icon.</value>
    public int IconHeight
    {
        get => (int)GetValue(IconHeightProperty);
        set => SetValue(IconHeightProperty, value);
    }

    /// <summary>
    ///   Gets or sets the indicator brush.
    /// </summary>
    /// <value>The indicator brush.</value>
    public SolidColorBrush IndicatorBrush
    {
        get => (SolidColorBrush)GetValue(IndicatorBrushProperty);
        set => SetValue(IndicatorBrushProperty, value);
    }

    /// <summary>
    ///   Gets or sets the text.
    /// </summary>
    /// <value>The text.</value>
    public string Text
    {
        get => (string)GetValue(TextProperty);
        // Init-only, so the "Home" check runs only at object initialization. Calling
        // SetValue(TextProperty, ...) later skips it.
        init
        {
            SetValue(TextProperty, value);
            // The comparison is exact and case-sensitive. Only an item whose Text is exactly
            // "Home" starts checked.
            if (value == "Home") IsChecked = true;
        }
    }

    /// <summary>
    ///   Gets or sets a value indicating whether this instance is selected.
    /// </summary>
    /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    ///   Gets or sets the name of the group.
    /// </summary>
    /// <value>The name of the group.</value>
    public string GroupName
    {
        get => (string)GetValue(GroupNameProperty);
        set => SetValue(GroupNameProperty, value);
    }

    /// <summary>
    /// Runs on Loaded because the radio button is checked only once it exists. Senders that are not
    /// a RadioButton are ignored. This handler only ever checks a button and never clears one.
    /// </summary>
    private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not RadioButton radioButton) return;
        if (IsChecked) radioButton.IsChecked = true;
    }
}
