/*
 * Builds a dialog in code and lays it over a host page. The constructor copies a
 * SmartDialogOptions, clamps the size, creates only the buttons that have text and assembles the
 * overlay tree once. Show attaches the overlay to the page's DiagnosticsGrid, fades it in and
 * blurs MainScroll, and Dismiss clears the blur and fades the overlay out. Every button click runs
 * its optional callback and then dismisses. A positive Timeout starts a once-per-second countdown
 * that runs TimeoutAction and dismisses at zero, unless Dismiss or a new Show cuts it short.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Wpf.Ui.Animations;
namespace ModuleDiagnostic.Views.ViewResources.UiElements
{
	public class GenericSmartDialogBox
	{
		/// <summary>
		/// Settings that the constructor copies once, so changing an options object later does not
		/// reach a dialog that is already built.
		/// </summary>
		public class SmartDialogOptions
		{
			public string Title { get; set; } = "Title";

			public string Message { get; set; } = "Message";

			/// <summary>
			/// An empty or null text means that button is never created, so its action is ignored
			/// too.
			/// </summary>
			public string PrimaryButtonText { get; set; } = "";

			public string SecondaryButtonText { get; set; } = "";

			public string NeutralButtonText { get; set; } = "";

			/// <summary>
			/// Seconds before the dialog closes by itself; zero or less turns the countdown off.
			/// </summary>
			public int Timeout { get; set; } = 0;

			/// <summary>
			/// The constructor clamps Width to 450 to 1024 and Height to 250 to 600.
			/// </summary>
			public int Width { get; set; } = 450;

			public int Height { get; set; } = 250;

			public EventHandler<RoutedEventArgs> PrimaryButtonAction { get; set; } = null;

			public EventHandler<RoutedEventArgs> SecondaryButtonAction { get; set; } = null;

			public EventHandler<RoutedEventArgs> NeutralButtonAction { get; set; } = null;

			public Action TimeoutAction { get; set; } = null;
		}

		private string Title;

		private string Message;

		private string PrimaryButtonText;

		private string SecondaryButtonText;

		private string NeutralButtonText;

		private int Timeout;

		/// <summary>
		/// Seconds left in the running countdown. Dismiss sets it to zero, so the pending tick
		/// drives it to -1 and TimeoutAction is skipped.
		/// </summary>
		private int dismissTimer;

		/// <summary>
		/// Generation counter. Each countdown keeps the value it started with and stops once a
		/// newer countdown has taken over.
		/// </summary>
		private int countdownRun;

		private readonly int width;

		private readonly int height;

		private const int maxWidth = 1024;

		private const int maxHeight = 600;

		private Grid MainGrid;

		private ScrollViewer MainScroll;

		private Border SmartDialog;

		private TextBlock titleTextBlock;

		private TextBlock messageTextBlock;

		private Button primaryButton;

		private Button secondaryButton;

		private Button neutralButton;

		/// <summary>
		/// Set in the constructor before any button is created, because CreateButton reads both
		/// values.
		/// </summary>
		private int defaultButtonWidth;

		private int defaultButtonHeight;

		/// <summary>
		/// Sample options with all three buttons and a size inside the clamp range, so nothing gets
		/// adjusted.
		/// </summary>
		public static SmartDialogOptions NewTestOptions()
		{
			return new SmartDialogOptions
			{
				Title = "Título da SmartDialog",
				Message = "Mensagem de Testes",
				PrimaryButtonText = "Ok",
				SecondaryButtonText = "Cancelar",
				NeutralButtonText = "Fechar",
				Width = 540,
				Height = 360
			};
		}

		private EventHandler<RoutedEventArgs> PrimaryButtonAction { get; set; } = null;


		private EventHandler<RoutedEventArgs> SecondaryButtonAction { get; set; } = null;


		private EventHandler<RoutedEventArgs> NeutralButtonAction { get; set; } = null;


		private Action TimeoutAction { get; set; } = null;


		private readonly Brush primaryTextColor = new SolidColorBrush(Colors.Black);

		/// <summary>
		/// Primary and neutral buttons rest on primaryColor and switch to primaryAccentColor on
		/// hover or focus. The secondary button rests on secondaryColor and switches to
		/// panelBgColor.
		/// </summary>
		private readonly Brush primaryColor = (Brush)new BrushConverter().ConvertFromString("#49C5B1");

		private readonly Brush primaryAccentColor = (Brush)new BrushConverter().ConvertFromString("#61D9C7");

		private readonly Brush secondaryTextColor = (Brush)new BrushConverter().ConvertFromString("#636363");

		private readonly Brush secondaryColor = (Brush)new BrushConverter().ConvertFromString("#FDFDFD");

		private readonly Brush panelBgColor = (Brush)new BrushConverter().ConvertFromString("#E3E3E3");

		/// <summary>
		/// The page must contain elements named DiagnosticsGrid and MainScroll and the resources
		/// MontserratExtraBold, Montserrat and NormalTextBlockStyle. FindResource throws when a
		/// resource is missing, and a missing element leaves a null field that fails once a method
		/// uses it.
		/// </summary>
		public GenericSmartDialogBox(Page mainPage, SmartDialogOptions options)
		{
			Title = options.Title;
			Message = options.Message;
			PrimaryButtonText = options.PrimaryButtonText;
			SecondaryButtonText = options.SecondaryButtonText;
			NeutralButtonText = options.NeutralButtonText;
			Timeout = options.Timeout;
			// Clamps into the range 450 to maxWidth: 300 becomes 450, 2000 becomes 1024 and 540
			// stays 540.
			width = ((options.Width <= maxWidth) ? ((options.Width >= 450) ? options.Width : 450) : maxWidth);
			height = ((options.Height <= maxHeight) ? ((options.Height >= 250) ? options.Height : 250) : maxHeight);
			PrimaryButtonAction = options.PrimaryButtonAction;
			SecondaryButtonAction = options.SecondaryButtonAction;
			NeutralButtonAction = options.NeutralButtonAction;
			TimeoutAction = options.TimeoutAction;
			MainGrid = (Grid)mainPage.FindName("DiagnosticsGrid");
			MainScroll = (ScrollViewer)mainPage.FindName("MainScroll");
			titleTextBlock = new TextBlock
			{
				Name = "SmartDialogTitle",
				TextWrapping = TextWrapping.Wrap,
				FontFamily = (FontFamily)mainPage.FindResource("MontserratExtraBold"),
				Style = (Style)mainPage.FindResource("NormalTextBlockStyle"),
				FontSize = 16.0,
				Margin = new Thickness(30.0, 30.0, 30.0, 10.0),
				VerticalAlignment = VerticalAlignment.Top,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Text = Title
			};
			messageTextBlock = new TextBlock
			{
				Name = "SmartDialogMessage",
				TextWrapping = TextWrapping.Wrap,
				FontFamily = (FontFamily)mainPage.FindResource("Montserrat"),
				Style = (Style)mainPage.FindResource("NormalTextBlockStyle"),
				FontSize = 13.0,
				FontWeight = FontWeights.Normal,
				Margin = new Thickness(30.0, 10.0, 30.0, 10.0),
				Text = Message
			};
			// When a neutral button is present, three buttons share the bar, so each one is 120
			// wide instead of 200.
			defaultButtonWidth = (string.IsNullOrEmpty(NeutralButtonText) ? 200 : 120);
			defaultButtonHeight = 40;
			// Buttons are built before CreateBorder, which places only the buttons that exist.
			if (!string.IsNullOrEmpty(SecondaryButtonText))
			{
				secondaryButton = CreateButton("SecondaryButton", SecondaryButtonText, panelBgColor, secondaryColor, secondaryTextColor, SecondaryButtonAction);
			}
			if (!string.IsNullOrEmpty(NeutralButtonText))
			{
				neutralButton = CreateButton("NeutralButton", NeutralButtonText, primaryAccentColor, primaryColor, primaryTextColor, NeutralButtonAction);
			}
			if (!string.IsNullOrEmpty(PrimaryButtonText))
			{
				primaryButton = CreateButton("PrimaryButton", PrimaryButtonText, primaryAccentColor, primaryColor, primaryTextColor, PrimaryButtonAction);
			}
			// Built last because it assembles the text blocks and buttons created above.
			SmartDialog = CreateBorder(mainPage);
		}

		public void UpdateSmartDialogTitle(string title)
		{
			Title = title;
			titleTextBlock.Text = title;
		}

		public void UpdateSmartDialogMessage(string message)
		{
			Message = message;
			messageTextBlock.Text = message;
		}

		/// <summary>
		/// Does nothing when the button was never created because its text was empty.
		/// </summary>
		public void UpdateSecondaryTextFromButton(string text)
		{
			if (secondaryButton != null)
			{
				secondaryButton.Content = text;
			}
		}

		public void UpdateNeutralTextFromButton(string text)
		{
			if (neutralButton != null)
			{
				neutralButton.Content = text;
			}
		}

		public void UpdatePrimaryTextFromButton(string text)
		{
			if (primaryButton != null)
			{
				primaryButton.Content = text;
			}
		}

		/// <summary>
		/// The Contains check keeps the overlay from being added twice, which WPF rejects because
		/// an element can have only one logical parent.
		/// </summary>
		public void AddSmartDialogBox()
		{
			if (!MainGrid.Children.Contains(SmartDialog))
			{
				MainGrid.Children.Add(SmartDialog);
			}
		}

		public void RemoveSmartDialogBox()
		{
			if (MainGrid.Children.Contains(SmartDialog))
			{
				MainGrid.Children.Remove(SmartDialog);
			}
		}

		/// <summary>
		/// With attach set to false, the overlay must already be in MainGrid, for example through
		/// AddSmartDialogBox.
		/// </summary>
		public void Show(bool attach = true)
		{
			if (attach && !MainGrid.Children.Contains(SmartDialog))
			{
				MainGrid.Children.Add(SmartDialog);
			}
			// A 500 ms fade-in with slide, applied on every Show.
			TransitionAnimationProvider.ApplyTransition(SmartDialog, Wpf.Ui.Animations.Transition.FadeInWithSlide, 500);
			// Blurs the page content behind the dialog while it is open; Dismiss clears the blur.
			MainScroll.Effect = new BlurEffect
			{
				Radius = 10.0
			};
			SmartDialog.Visibility = Visibility.Visible;
			// Showing again resets the remaining seconds, and the generation check in
			// StartTimeoutCountdown retires any earlier loop.
			if (Timeout > 0)
			{
				dismissTimer = Timeout;
				StartTimeoutCountdown();
			}
		}

		/// <summary>
		/// Zeroing dismissTimer ends a running countdown without calling TimeoutAction. The blur is
		/// removed at once, not after the fade.
		/// </summary>
		public void Dismiss(bool remove = true)
		{
			dismissTimer = 0;
			MainScroll.Effect = null;
			// The remove flag picks FadeOutRemovingFromGrid, which is given MainGrid, over
			// FadeOut, which gets only the overlay.
			if (remove)
			{
				FadeAnimation.FadeOutRemovingFromGrid(SmartDialog, MainGrid);
			}
			else
			{
				FadeAnimation.FadeOut(SmartDialog);
			}
		}

		private Button CreateButton(string name, string content, Brush acColor, Brush bgColor, Brush fgColor, EventHandler<RoutedEventArgs> callback)
		{
			Button btn = new Button
			{
				Name = name,
				Content = content,
				Background = bgColor,
				Foreground = fgColor,
				Margin = new Thickness(10.0),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Width = defaultButtonWidth,
				Height = defaultButtonHeight
			};
			// The callback runs before Dismiss, so it sees the dialog still shown. Every button
			// closes the dialog whether or not a callback was given.
			btn.Click += delegate(object s, RoutedEventArgs e)
			{
				if (callback != null)
				{
					callback(s, e);
				}
				Dismiss();
			};
			// Focus and hover both set the accent brush, and losing either one restores bgColor.
			btn.GotFocus += delegate(object s, RoutedEventArgs e)
			{
				((Button)s).Background = acColor;
			};
			btn.LostFocus += delegate(object s, RoutedEventArgs e)
			{
				((Button)s).Background = bgColor;
			};
			btn.MouseEnter += delegate(object s, MouseEventArgs e)
			{
				((Button)s).Background = acColor;
			};
			btn.MouseLeave += delegate(object s, MouseEventArgs e)
			{
				((Button)s).Background = bgColor;
			};
			return btn;
		}

		/// <summary>
		/// Builds the overlay, then a shadowed white card, then a three-row grid. The title goes in
		/// row 0, the message in the star row 1 that takes the spare height, and a button bar with
		/// rounded bottom corners in row 2.
		/// </summary>
		private Border CreateBorder(Page mainPage)
		{
			Grid smartDialogContainer = new Grid
			{
				Name = "SmartDialogGrid",
				Margin = new Thickness(0.0)
			};
			smartDialogContainer.RowDefinitions.Add(new RowDefinition
			{
				Height = GridLength.Auto
			});
			smartDialogContainer.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1.0, GridUnitType.Star)
			});
			smartDialogContainer.RowDefinitions.Add(new RowDefinition
			{
				Height = GridLength.Auto
			});
			Grid.SetRow(messageTextBlock, 1);
			Border border = new Border
			{
				Name = "SmartDialogContent",
				Background = panelBgColor,
				CornerRadius = new CornerRadius(0.0, 0.0, 10.0, 10.0),
				Padding = new Thickness(0.0),
				Margin = new Thickness(0.0),
				Width = width,
				MaxWidth = maxWidth,
				BorderBrush = Brushes.LightGray,
				BorderThickness = new Thickness(1.0)
			};
			Grid.SetRow(border, 2);
			Grid grid = new Grid
			{
				Name = "SmartDialogGridButton",
				Width = width,
				HorizontalAlignment = HorizontalAlignment.Stretch
			};
			// The two outer star columns split the leftover width equally around the auto-sized
			// middle column, so secondary sits left, neutral in the centre and primary on the
			// right.
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = GridLength.Auto
			});
			grid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1.0, GridUnitType.Star)
			});
			if (secondaryButton != null)
			{
				Grid.SetColumn(secondaryButton, 0);
				grid.Children.Add(secondaryButton);
			}
			if (neutralButton != null)
			{
				Grid.SetColumn(neutralButton, 1);
				grid.Children.Add(neutralButton);
			}
			if (primaryButton != null)
			{
				Grid.SetColumn(primaryButton, 2);
				grid.Children.Add(primaryButton);
			}
			border.Child = grid;
			smartDialogContainer.Children.Add(titleTextBlock);
			smartDialogContainer.Children.Add(messageTextBlock);
			smartDialogContainer.Children.Add(border);
			Border smartDialogContentBorder = new Border
			{
				Name = $"SmartDialogCont{new Random().Next(99)}",
				Background = Brushes.White,
				CornerRadius = new CornerRadius(10.0),
				Padding = new Thickness(0.0),
				Margin = new Thickness(10.0),
				Width = width,
				MaxWidth = maxWidth,
				Height = height,
				MaxHeight = maxHeight,
				BorderBrush = Brushes.LightGray,
				BorderThickness = new Thickness(1.0),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center
			};
			smartDialogContentBorder.Effect = new DropShadowEffect
			{
				Color = Colors.Black,
				BlurRadius = 10.0,
				ShadowDepth = 3.0,
				Opacity = 0.3
			};
			smartDialogContentBorder.Child = smartDialogContainer;
			// A Transparent background still takes hit tests, unlike a null one. Marking MouseDown
			// as handled stops those clicks from bubbling up to the page underneath.
			Border overlay = new Border
			{
				Name = "SmartDialogOverlay",
				Background = new SolidColorBrush(Colors.Transparent),
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Stretch
			};
			// Starts collapsed; Show makes it visible.
			overlay.Visibility = Visibility.Collapsed;
			overlay.MouseDown += delegate(object s, MouseButtonEventArgs e)
			{
				e.Handled = true;
			};
			overlay.Child = smartDialogContentBorder;
			// ZIndex 2 stacks the overlay above siblings with a lower z-index. Row 4 refers to the
			// rows of the host grid.
			Panel.SetZIndex(overlay, 2);
			Grid.SetRow(overlay, 4);
			return overlay;
		}

		/// <summary>
		/// Runs on the UI thread through the awaited context and counts whole seconds, so a Timeout
		/// of 5 closes after about 5 seconds. Calling Show again during a countdown resets the
		/// counter and starts a new loop; the earlier one ends at its next tick.
		/// </summary>
		private async void StartTimeoutCountdown()
		{
			// Captures this loop's generation before the first await.
			int run = ++countdownRun;
			while (dismissTimer > 0)
			{
				await Task.Delay(1000);
				// A later Show has started a newer loop, so this one exits without touching the
				// shared counter.
				if (run != countdownRun)
				{
					return;
				}
				// With a Timeout of 3, the count goes 3, 2, 1, 0 and the loop ends about three
				// seconds after Show.
				dismissTimer--;
			}
			// The count arrives here as -1 when Dismiss zeroed it during a wait. Only a countdown
			// that ran out on its own fires TimeoutAction and dismisses.
			if (dismissTimer == 0)
			{
				TimeoutAction?.Invoke();
				Dismiss(remove: true);
			}
		}
	}
}
