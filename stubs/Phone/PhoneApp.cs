// Stand-in for the phone's screen: starts the real App on the UI thread, shows the current page as
// text, acts on its entries, buttons, check boxes, switches and tappable views, and shows alerts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mint.Phone
{
    public class PhoneApp : IDisposable
    {
        readonly ConcurrentQueue<AlertArguments> pending = new ConcurrentQueue<AlertArguments>();
        List<(Element Element, string Label)> targets = new List<(Element, string)>();

        public PhoneApp(string dataFolder, string apiUrl)
        {
            Ui = new UiThread();
            PhonePlatform.Init(Ui, dataFolder, apiUrl);
            Ui.Invoke(() => MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => pending.Enqueue(alert)));
        }

        public UiThread Ui { get; }

        /// <summary>Stops showing this phone's alerts, so that another phone can take over.</summary>
        public void Dispose() => Ui.Invoke(() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName));

        /// <summary>Every alert shown, as "Title: Message".</summary>
        public List<string> Alerts { get; } = new List<string>();

        /// <summary>Answers an alert with two buttons: true for its accept button.</summary>
        public Func<AlertArguments, bool> Answer { get; set; } = alert => true;

        public Page CurrentPage => Ui.Invoke(() => Top(Application.Current?.MainPage));

        public void Start()
        {
            Ui.Invoke(() => new App());
            Settle();
        }

        static Page Top(Page page) => page is NavigationPage navigation ? navigation.CurrentPage : page;

        /// <summary>Waits until the app is idle, showing and answering the alerts that come up.</summary>
        public void Settle()
        {
            while (true)
            {
                Ui.WaitIdle();
                Ui.Invoke(() =>
                {
                    // Pages the phone shows are platform-enabled, so DisplayAlert reaches it.
                    var main = Application.Current?.MainPage;
                    if (main != null)
                        main.IsPlatformEnabled = Top(main).IsPlatformEnabled = true;
                });
                if (pending.IsEmpty)
                    return;
                while (pending.TryDequeue(out var alert))
                {
                    var text = $"{alert.Title}: {alert.Message}";
                    Alerts.Add(text);
                    // An alert with one button has only its cancel button.
                    var twoButtons = alert.Accept != null && alert.Cancel != null;
                    Console.WriteLine($"[alert] {text} " + (twoButtons ? $"[{alert.Accept}] [{alert.Cancel}]" : $"[{alert.Cancel ?? alert.Accept}]"));
                    var answer = twoButtons && Answer(alert);
                    Ui.Invoke(() => alert.SetResult(answer));
                }
            }
        }

        #region Screen
        /// <summary>The current page as text, the elements one can act on numbered.</summary>
        public string Show()
        {
            return Ui.Invoke(() =>
            {
                targets = new List<(Element, string)>();
                var page = Top(Application.Current.MainPage);
                var lines = new List<string> { $"=== {page.Title} ===" };
                if (page is ContentPage content && content.Content != null)
                    lines.AddRange(Render(content.Content, true));
                return string.Join(Environment.NewLine, lines);
            });
        }

        List<string> Render(Element element, bool numbered)
        {
            var lines = new List<string>();
            if (element is VisualElement visual && !visual.IsVisible)
                return lines;
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            var leaf = Leaf(element);
            if (element is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                var inner = leaf ?? string.Join(" ", Children(view).SelectMany(child => Render(child, false)));
                lines.Add($"{Number(view, inner, numbered)}tap: {inner}{disabled}");
            }
            else if (element is Label)
            {
                if (leaf != null)
                    lines.Add(leaf);
            }
            else if (leaf != null)
                lines.Add($"{Number(element, element is Entry entry ? entry.Placeholder : (element as Button)?.Text ?? "", numbered)}{leaf}{(numbered ? disabled : "")}");
            else
            {
                var parts = Children(element).Select(child => Render(child, numbered)).Where(part => part.Count > 0).ToList();
                if (element is StackLayout stack && stack.Orientation == StackOrientation.Horizontal)
                {
                    // A row shows on one line; a row of columns shows a line per column.
                    if (parts.All(part => part.Count == 1))
                        lines.Add(string.Join("  ", parts.Select(part => part[0])));
                    else
                        lines.AddRange(parts.Select(part => string.Join("  ", part)));
                }
                else
                    lines.AddRange(parts.SelectMany(part => part));
            }
            return lines;
        }

        static string Leaf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return string.IsNullOrWhiteSpace(label.Text) ? null : label.Text;
                case Entry entry:
                    var text = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    return $"{entry.Placeholder}: {text}_";
                case Button button:
                    return $"({button.Text})";
                case CheckBox checkBox:
                    return $"[{(checkBox.IsChecked ? "x" : " ")}]";
                case Switch toggle:
                    return $"<{(toggle.IsToggled ? "on" : "off")}>";
            }
            return null;
        }

        static IEnumerable<Element> Children(Element element) => ((IElementController)element).LogicalChildren;

        string Number(Element element, string label, bool numbered)
        {
            if (!numbered)
                return "";
            targets.Add((element, label));
            return $"[{targets.Count}] ";
        }

        /// <summary>
        /// Acts on an input line: "N text" types into entry N, "N" taps element N, "back" goes back.
        /// </summary>
        public void Input(string line)
        {
            line = line.Trim();
            if (line == "back")
            {
                if (!Ui.Invoke(() => Application.Current.MainPage.SendBackButtonPressed()))
                    Console.WriteLine("[phone] nothing to go back to");
            }
            else
            {
                var space = line.IndexOf(' ');
                if (!int.TryParse(space < 0 ? line : line.Substring(0, space), out var number) || number < 1 || number > targets.Count)
                    Console.WriteLine("[phone] type N to tap element N, N text to type into entry N, back or quit");
                else
                    Act(targets[number - 1].Element, space < 0 ? "" : line.Substring(space + 1));
            }
            Settle();
        }

        /// <summary>Types into the entry with that placeholder on the current page.</summary>
        public void Type(string placeholder, string text)
        {
            Show();
            Act(targets.First(t => t.Element is Entry && t.Label == placeholder).Element, text);
            Settle();
        }

        /// <summary>
        /// Taps the n-th button or tappable view on the current page whose text is the label, or
        /// else holds it.
        /// </summary>
        public void Press(string label, int nth = 0)
        {
            Show();
            var found = targets.Where(t => !(t.Element is Entry) && t.Label == label).ToList();
            if (found.Count == 0)
                found = targets.Where(t => !(t.Element is Entry) && t.Label != null && t.Label.Contains(label)).ToList();
            Act(found[nth].Element, null);
            Settle();
        }

        void Act(Element element, string text)
        {
            Ui.Invoke(() =>
            {
                if (element is VisualElement visual && !visual.IsEnabled)
                    Console.WriteLine("[phone] that one is disabled");
                else if (element is Xamarin.Forms.View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(tap => tap.SendTapped(view));
                else if (element is Entry entry)
                    entry.Text = text;
                else if (element is Button button)
                    ((IButtonController)button).SendClicked();
                else if (element is CheckBox checkBox)
                    checkBox.IsChecked = !checkBox.IsChecked;
                else if (element is Switch toggle)
                    toggle.IsToggled = !toggle.IsToggled;
            });
        }
        #endregion
    }
}
