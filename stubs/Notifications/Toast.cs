// Stand-in for Windows toast notifications on a non-Windows host: a toast is printed on standard
// output at its delivery time (header, texts, numbered buttons with their arguments), and a line on
// standard input holding a button's number clicks it until the toast expires.
namespace Microsoft.Toolkit.Uwp.Notifications;

public enum ToastDuration
{
    Short,
    Long
}

public enum ToastActivationType
{
    Foreground,
    Background,
    Protocol
}

public class ScheduledToastNotification
{
    internal ScheduledToastNotification(DateTimeOffset deliveryTime)
    {
        DeliveryTime = deliveryTime;
    }

    public DateTimeOffset DeliveryTime { get; }
    public DateTimeOffset? ExpirationTime { get; set; }
    internal string Title = "";
    internal readonly List<string> Texts = new();
    internal readonly List<(string Content, string Arguments)> Buttons = new();
}

public class ToastContentBuilder
{
    private string _title = "";
    private readonly List<string> _texts = new();
    private readonly List<(string Content, string Arguments)> _buttons = new();

    /// <summary>
    /// Only the title is kept; the id and arguments are ignored, whereas the toolkit uses the id to
    /// group toasts under one header.
    /// </summary>
    public ToastContentBuilder AddHeader(string id, string title, string arguments)
    {
        _title = title;
        return this;
    }

    /// <summary>
    /// Ignores the key, unlike the toolkit, which adds it to the toast's launch arguments.
    /// </summary>
    public ToastContentBuilder AddArgument(string key) => this;

    /// <summary>
    /// Ignores the duration, which in the toolkit sets how long the toast stays on screen.
    /// </summary>
    public ToastContentBuilder SetToastDuration(ToastDuration duration) => this;

    /// <summary>
    /// Drops the activation type, so every button here is handled alike.
    /// </summary>
    public ToastContentBuilder AddButton(string content, ToastActivationType activationType, string arguments)
    {
        _buttons.Add((content, arguments));
        return this;
    }

    public ToastContentBuilder AddText(string text)
    {
        _texts.Add(text);
        return this;
    }

    /// <summary>The customization runs now; the toast is shown at deliveryTime.</summary>
    public void Schedule(DateTimeOffset deliveryTime, Action<ScheduledToastNotification>? customize = null)
    {
        var toast = new ScheduledToastNotification(deliveryTime) { Title = _title };
        toast.Texts.AddRange(_texts);
        toast.Buttons.AddRange(_buttons);
        customize?.Invoke(toast);
        ToastNotificationManagerCompat.ScheduleToast(toast);
    }
}

public class ToastNotificationActivatedEventArgsCompat
{
    internal ToastNotificationActivatedEventArgsCompat(string argument)
    {
        Argument = argument;
    }

    public string Argument { get; }
}

public class ToastNotificationHistoryCompat
{
    /// <summary>Forgets every shown toast, so none can be clicked any more.</summary>
    public void Clear()
    {
        lock (ToastNotificationManagerCompat.Shown)
        {
            ToastNotificationManagerCompat.Shown.Clear();
        }
    }
}

public static class ToastNotificationManagerCompat
{
    internal static readonly List<ScheduledToastNotification> Shown = new();
    private static Thread? _inputReader;

    public static event Action<ToastNotificationActivatedEventArgsCompat>? OnActivated;

    public static ToastNotificationHistoryCompat History { get; } = new();

    internal static void ScheduleToast(ScheduledToastNotification toast)
    {
        var delay = toast.DeliveryTime - DateTimeOffset.Now;
        var timer = new Thread(() =>
        {
            if (delay > TimeSpan.Zero)
                Thread.Sleep(delay);
            Show(toast);
        }) { IsBackground = true };
        timer.Start();
    }

    private static void Show(ScheduledToastNotification toast)
    {
        lock (Shown)
        {
            Shown.Add(toast);
            var lines = new List<string> { "[toast] " + toast.Title };
            lines.AddRange(toast.Texts.Select(text => "  " + text));
            lines.AddRange(toast.Buttons.Select((button, i) => $"  [{i + 1}] {button.Content} -> {button.Arguments}"));
            Console.Out.WriteLine(string.Join(Environment.NewLine, lines));
            Console.Out.Flush();
            if (_inputReader == null)
            {
                _inputReader = new Thread(ReadInput) { IsBackground = true };
                _inputReader.Start();
            }
        }
    }

    /// <summary>A number clicks that button of the newest shown toast that has not expired.</summary>
    private static void ReadInput()
    {
        string? line;
        while ((line = Console.In.ReadLine()) != null)
        {
            if (!int.TryParse(line.Trim(), out var number))
                continue;
            string? arguments = null;
            lock (Shown)
            {
                var toast = Shown.LastOrDefault(t => t.ExpirationTime == null || t.ExpirationTime > DateTimeOffset.Now);
                if (toast != null && number >= 1 && number <= toast.Buttons.Count)
                    arguments = toast.Buttons[number - 1].Arguments;
            }

            if (arguments != null)
                OnActivated?.Invoke(new ToastNotificationActivatedEventArgsCompat(arguments));
        }
    }
}
