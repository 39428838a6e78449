// The device host of the Android stand-in: prints the screen as text (the top activity, each view
// with an id and its state, list rows, open dialogs, new toasts, notifications and outside intents).
using Android.App;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace DeviceHost
{
    public static class Screen
    {
        private static readonly HashSet<Notification> _seenNotifications = new HashSet<Notification>();
        private static int _seenIntents;

        public static void Print()
        {
            var top = ActivityStack.Top;
            if (top == null)
            {
                Console.WriteLine("=== (no activity)");
            }
            else
            {
                var stack = ActivityStack.Activities.Count > 1 ? "   (stack: " + string.Join(" > ", ActivityStack.Activities.Select(a => a.GetType().Name)) + ")" : "";
                Console.WriteLine($"=== {top.GetType().Name}{(string.IsNullOrEmpty(top.Title) ? "" : " " + Quote(top.Title))}{stack}");
                PrintTree(top.ContentView, 1);
            }
            foreach (var dialog in Popups.Dialogs)
            {
                PrintDialog(dialog);
            }
            lock (Popups.Toasts)
            {
                foreach (var toast in Popups.Toasts)
                {
                    Console.WriteLine("toast: " + Quote(toast.Text));
                }
                Popups.Toasts.Clear();
            }
            foreach (var notification in Popups.Notifications.Values.Where(_seenNotifications.Add).ToList())
            {
                Console.WriteLine($"notification: {Quote(notification.Title)} {Quote(notification.Text)}");
            }
            foreach (var intent in ActivityStack.ExternalIntents.Skip(_seenIntents))
            {
                Console.WriteLine("outside the app: " + intent);
            }
            _seenIntents = ActivityStack.ExternalIntents.Count;
        }

        /// <summary>The view's id name (from its layout, or from the id set in code), or null.</summary>
        public static string Name(View view)
        {
            return view.IdName ?? (view.Id != View.NoId ? Layouts.NameOf(view.Id)?.Name : null);
        }

        /// <summary>True when the view and every view it sits in are visible.</summary>
        public static bool IsShown(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Every view in the tree, in screen order.</summary>
        public static IEnumerable<View> All(View view)
        {
            if (view == null)
            {
                yield break;
            }
            yield return view;
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    foreach (var child in All(group.GetChildAt(i)))
                    {
                        yield return child;
                    }
                }
            }
        }

        public static string Quote(string text)
        {
            return text == null ? "\"\"" : "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";
        }

        private static void PrintTree(View view, int depth)
        {
            if (view == null)
            {
                return;
            }
            var name = Name(view);
            var isList = view is AdapterView || view is RecyclerView;
            if (name != null || isList)
            {
                Console.WriteLine(new string(' ', depth * 2) + (name ?? "(list)") + ": " + Describe(view));
                depth++;
            }
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            if (isList)
            {
                PrintRows(view, depth);
                return;
            }
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    PrintTree(group.GetChildAt(i), depth);
                }
            }
        }

        private static void PrintRows(View list, int depth)
        {
            var group = (ViewGroup)list;
            var adapterView = list as AdapterView;
            var rows = adapterView?.Count ?? group.ChildCount;
            for (var i = 0; i < group.ChildCount; i++)
            {
                var row = group.GetChildAt(i);
                if (i >= rows)
                {
                    PrintTree(row, depth);
                    continue;
                }
                var marked = adapterView is Spinner ? adapterView.SelectedItemPosition == i : (adapterView as AbsListView)?.IsItemChecked(i) == true;
                var cells = new List<string>();
                Cells(row, cells);
                Console.WriteLine($"{new string(' ', depth * 2)}[{i}]{(marked ? "*" : "")} {string.Join(" | ", cells)}{(row is TextView ? "" : States(row, false))}");
            }
        }

        /// <summary>The texts of a list row and its views with ids, in screen order.</summary>
        private static void Cells(View view, List<string> cells)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }
            var name = Name(view);
            var text = (view as TextView)?.Text;
            if (!string.IsNullOrEmpty(text))
            {
                cells.Add((name == null ? "" : name + "=") + Quote(text) + States(view, false));
            }
            else if (name != null && view.Parent is not AdapterView && view.Parent is not RecyclerView)
            {
                cells.Add(name + States(view, false));
            }
            if (view is ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    Cells(group.GetChildAt(i), cells);
                }
            }
        }

        private static string Describe(View view)
        {
            var kind = view.GetType().Name;
            var value = view switch
            {
                EditText edit when string.IsNullOrEmpty(edit.Text) && edit.Hint != null => " \"\" hint " + Quote(edit.Hint),
                TextView text => " " + Quote(text.Text),
                DatePicker date => $" {date.DateTime:yyyy-MM-dd}",
                TimePicker time => $" {(int)time.CurrentHour:00}:{(int)time.CurrentMinute:00}",
                CalendarView calendar => $" {DateTimeOffset.FromUnixTimeMilliseconds(calendar.Date).LocalDateTime:yyyy-MM-dd}",
                AdapterView list => $" {list.Count} rows",
                RecyclerView recycler => $" {recycler.ChildCount} rows",
                _ => ""
            };
            return kind + value + States(view, true);
        }

        private static string States(View view, bool withHidden)
        {
            var states = new List<string>();
            if (withHidden && view.Visibility != ViewStates.Visible)
            {
                states.Add("hidden");
            }
            if (!view.Enabled)
            {
                states.Add("disabled");
            }
            if (view is CompoundButton { Checked: true } || view is CheckedTextView { Checked: true })
            {
                states.Add("checked");
            }
            if (view.Selected)
            {
                states.Add("selected");
            }
            return states.Count == 0 ? "" : " [" + string.Join(", ", states) + "]";
        }

        private static void PrintDialog(Dialog dialog)
        {
            Console.WriteLine($"--- dialog{(dialog is AlertDialog ? "" : " " + dialog.GetType().Name)}{(string.IsNullOrEmpty(dialog.Title) ? "" : " " + Quote(dialog.Title))}");
            if (dialog is AlertDialog alert)
            {
                if (!string.IsNullOrEmpty(alert.Message))
                {
                    Console.WriteLine("  " + Quote(alert.Message));
                }
                for (var i = 0; i < (alert.Items?.Length ?? 0); i++)
                {
                    Console.WriteLine($"  item {i}: {Quote(alert.Items[i])}");
                }
            }
            PrintTree(dialog.Window.Content, 1);
            if (dialog is AlertDialog buttons)
            {
                var texts = new[] { ("positive", DialogButtonType.Positive), ("negative", DialogButtonType.Negative), ("neutral", DialogButtonType.Neutral) }
                    .Select(b => (b.Item1, Button: buttons.GetButton((int)b.Item2)))
                    .Where(b => b.Button != null)
                    .Select(b => $"{b.Item1} {Quote(b.Button.Text)}{States(b.Button, true)}");
                if (texts.Any())
                {
                    Console.WriteLine("  buttons: " + string.Join(", ", texts));
                }
            }
        }
    }
}
