// The device host of the Android stand-in: the commands (tap, type, enter, pick, check, dialog, back,
// scan, wait) acting on the screen as a user's finger would; a wand scan goes to the app's EID decoder.
using System.Reflection;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.Services;
using TinyIoC;

namespace DeviceHost
{
    public static class Commands
    {
        public const string Help = "commands: tap ID | type ID TEXT | enter ID | pick ID ROW | check ID | dialog positive|negative|neutral | dialog item N\n"
            + "          back | scan EID | wait [SECONDS] | help | quit   (ID is a resource id name; ID[N] is its N-th view on the screen)";

        private const string BluetoothServiceType = "DORVIREN.MINDAMobile.Android.Services.AndroidBluetoothService";

        public static bool Crashed { get; private set; }

        /// <summary>Runs one command line; false (after printing an error line) when it could not be done.</summary>
        public static bool Run(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).TrimStart();
            space = rest.IndexOf(' ');
            var argument = rest.Length == 0 ? null : space < 0 ? rest : rest.Substring(0, space);
            var tail = space < 0 ? null : rest.Substring(space + 1);
            try
            {
                var settle = true;
                switch (command)
                {
                    case "tap":
                        Tap(Find(argument));
                        break;
                    case "type":
                        TypeText(Find(argument), tail ?? "");
                        break;
                    case "enter":
                        var field = Editable(Find(argument));
                        // A phone keyboard sends the field's own IME action, such as Search or Go;
                        // here any action other than Next is sent as Done.
                        field.OnEditorAction(field.ImeOptions == ImeAction.Next ? ImeAction.Next : ImeAction.Done);
                        break;
                    case "pick":
                        Pick(Find(argument), tail);
                        break;
                    case "check":
                        var view = Find(argument);
                        if (!(view is CompoundButton || view is CheckedTextView))
                        {
                            throw new CommandException($"'{argument}' is not a check box, switch or radio button");
                        }
                        Tap(view);
                        break;
                    case "dialog":
                        Dialog(argument, tail);
                        break;
                    case "back":
                        ActivityStack.Back();
                        break;
                    case "scan":
                        // The whole remainder of the line is passed on, not just the first word,
                        // so "scan 982 000012345678" still reaches the fifteen-digit pattern.
                        Scan(argument == null ? throw new CommandException("scan takes an EID") : rest);
                        break;
                    case "wait":
                        // A bare "wait" settles for up to 30 seconds, and it skips the shorter
                        // settle that every other command gets afterwards.
                        var seconds = 30;
                        if (argument != null && !int.TryParse(argument, out seconds))
                        {
                            throw new CommandException("wait takes a number of seconds");
                        }
                        Settling.Settle(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(seconds), true);
                        settle = false;
                        break;
                    default:
                        throw new CommandException("unknown command (help lists them)");
                }
                if (settle)
                {
                    Settling.Settle(Settling.Quiet, Settling.CommandBound, false);
                }
                return true;
            }
            catch (CommandException e)
            {
                Console.WriteLine("error: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Crash(e);
                Settling.Settle(Settling.Quiet, Settling.CommandBound, false);
                return true;
            }
        }

        /// <summary>An exception the app did not catch: on a phone the app would close; here it is shown and the run goes on.</summary>
        public static void Crash(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Crashed = true;
            Console.WriteLine($"!! the app crashed: {e.GetType().FullName}: {e.Message}");
            Console.Error.WriteLine(e);
        }

        /// <summary>
        /// The view named ID (or ID[N], its N-th view) on the screen: in the open dialog when one is
        /// showing (the screen behind it takes no taps), else in the top activity.
        /// </summary>
        private static View Find(string spec)
        {
            if (spec == null)
            {
                throw new CommandException("which view? give its id");
            }
            var match = Regex.Match(spec, @"^(\w+)(?:\[(\d+)\])?$");
            if (!match.Success)
            {
                throw new CommandException($"'{spec}' is not an id (NAME or NAME[N])");
            }
            var name = match.Groups[1].Value;
            if (Layouts.IdOf(name) == View.NoId)
            {
                throw new CommandException($"the app has no id '{name}'");
            }
            var dialog = Popups.Current;
            var root = dialog != null ? dialog.Window.Content : ActivityStack.Top?.ContentView;
            var views = Screen.All(root).Where(v => Screen.Name(v) == name).ToList();
            if (views.Count == 0)
            {
                var behind = dialog != null && Screen.All(ActivityStack.Top?.ContentView).Any(v => Screen.Name(v) == name);
                throw new CommandException(behind ? $"'{name}' is behind the open dialog" : $"'{name}' is not on the screen");
            }
            var shown = views.Where(Screen.IsShown).ToList();
            var index = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : 0;
            if (shown.Count == 0)
            {
                throw new CommandException($"'{name}' is hidden");
            }
            if (index >= shown.Count)
            {
                throw new CommandException($"there are {shown.Count} '{name}' views showing");
            }
            return shown[index];
        }

        /// <summary>A tap: the view, or the nearest clickable view it sits in that handles taps (a list row's tap is an item click).</summary>
        private static void Tap(View view)
        {
            // On a phone a tap on a disabled view silently does nothing; here it is reported as a
            // failed command, so the run ends with exit code 1.
            if (!view.Enabled)
            {
                throw new CommandException($"'{Screen.Name(view)}' is disabled");
            }
            for (var v = view; v != null && v.Enabled; v = v.Parent as View)
            {
                if (v.Parent is AdapterView list && !(list is Spinner))
                {
                    var row = IndexOf(list, v);
                    if (row < list.Count)
                    {
                        ItemClick(list, row);
                        return;
                    }
                }
                if (v.Clickable && v.PerformClick())
                {
                    return;
                }
            }
            Console.WriteLine("(nothing happens)");
        }

        private static void TypeText(View view, string text)
        {
            switch (view)
            {
                case DatePicker date:
                    date.DateTime = ParseDate(text);
                    return;
                case CalendarView calendar:
                    calendar.Date = new DateTimeOffset(ParseDate(text)).ToUnixTimeMilliseconds();
                    return;
                case TimePicker time:
                    if (!TimeSpan.TryParse(text, out var at) || at.Days > 0)
                    {
                        throw new CommandException("a time is HH:MM");
                    }
                    time.SetTime(at.Hours, at.Minutes);
                    return;
            }
            var field = Editable(view);
            field.RequestFocus();
            // The whole text replaces the field's content in one assignment, not keystroke by
            // keystroke, so the app sees a single change rather than one per character.
            field.Text = text;
        }

        private static EditText Editable(View view)
        {
            if (view is not EditText field || field.KeyListener == null)
            {
                throw new CommandException($"'{Screen.Name(view)}' is not a text box");
            }
            if (!field.Enabled)
            {
                throw new CommandException($"'{Screen.Name(view)}' is disabled");
            }
            return field;
        }

        private static DateTime ParseDate(string text)
        {
            if (!DateTime.TryParseExact(text, "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var date))
            {
                throw new CommandException("a date is YYYY-MM-DD");
            }
            return date;
        }

        private static void Pick(View view, string rowText)
        {
            var name = Screen.Name(view);
            if (!(view is AdapterView || view is RecyclerView))
            {
                throw new CommandException($"'{name}' is not a list");
            }
            if (!view.Enabled)
            {
                throw new CommandException($"'{name}' is disabled");
            }
            // A RecyclerView's rows are counted by its children. This matches the adapter only
            // because the RecyclerView stub lays out and keeps every item as a child with no
            // recycling. On a device only the visible rows are children, so a child index and an
            // adapter position differ once the list is scrolled.
            var count = (view as AdapterView)?.Count ?? ((ViewGroup)view).ChildCount;
            if (!int.TryParse(rowText, out var row) || row < 0 || row >= count)
            {
                throw new CommandException($"'{name}' has rows 0 to {count - 1}");
            }
            switch (view)
            {
                case Spinner spinner:
                    spinner.SetSelection(row);
                    break;
                case AdapterView list:
                    ItemClick(list, row);
                    break;
                default:
                    // Child index row is the item at adapter position row only because the
                    // RecyclerView stub adds one child per item in adapter order.
                    Tap(((ViewGroup)view).GetChildAt(row));
                    break;
            }
        }

        /// <summary>A tap on a row of a list: the row's own Click when the app hooked one, else its check state changes (in a choice mode), then ItemClick.</summary>
        private static void ItemClick(AdapterView list, int row)
        {
            var rowView = list.GetChildAt(row);
            if (rowView?.Enabled == false)
            {
                throw new CommandException($"row {row} is disabled");
            }
            if (rowView?.HasOnClickListeners == true)
            {
                rowView.PerformClick();
                return;
            }
            if (list is AbsListView choices && choices.ChoiceMode != ChoiceMode.None)
            {
                choices.SetItemChecked(row, choices.ChoiceMode != ChoiceMode.Multiple || !choices.IsItemChecked(row));
            }
            var adapter = (IAdapter)(list as AdapterView<IListAdapter>)?.Adapter ?? (list as AdapterView<ISpinnerAdapter>)?.Adapter;
            if (!list.PerformItemClick(rowView, row, adapter?.GetItemId(row) ?? row))
            {
                Console.WriteLine("(nothing happens)");
            }
        }

        private static int IndexOf(ViewGroup group, View child)
        {
            var i = 0;
            while (i < group.ChildCount && group.GetChildAt(i) != child)
            {
                i++;
            }
            return i;
        }

        private static void Dialog(string what, string number)
        {
            var dialog = Popups.Current ?? throw new CommandException("no dialog is open");
            if (dialog is not AlertDialog alert)
            {
                throw new CommandException("the open dialog has no dialog buttons: tap its views by id");
            }
            if (what == "item")
            {
                if (!int.TryParse(number, out var item) || item < 0 || item >= (alert.Items?.Length ?? 0))
                {
                    throw new CommandException(alert.Items == null ? "the dialog has no items" : $"the dialog has items 0 to {alert.Items.Length - 1}");
                }
                alert.ClickItem(item);
                return;
            }
            DialogButtonType type;
            switch (what)
            {
                case "positive":
                    type = DialogButtonType.Positive;
                    break;
                case "negative":
                    type = DialogButtonType.Negative;
                    break;
                case "neutral":
                    type = DialogButtonType.Neutral;
                    break;
                default:
                    throw new CommandException("dialog positive|negative|neutral, or dialog item N");
            }
            var button = alert.GetButton((int)type) ?? throw new CommandException($"the dialog has no {what} button");
            if (!button.Enabled)
            {
                throw new CommandException($"the {what} button is disabled");
            }
            button.PerformClick();
        }

        /// <summary>
        /// A wand scan. There is no radio: the line the wand would send ("LA 0982 000012345678\r\n")
        /// goes where the app's Bluetooth read loop puts what it reads, the EidDecoderService of the
        /// AndroidBluetoothService registered in the app's IoC container, on a background thread.
        /// An EID of 15 digits (or "982 000012345678") becomes that line; anything else is sent as it is.
        /// </summary>
        private static void Scan(string eid)
        {
            var digits = Regex.Match(eid, @"^(\d{3}) ?(\d{12})$");
            var wandLine = (digits.Success ? $"LA 0{digits.Groups[1].Value} {digits.Groups[2].Value}" : eid) + "\r\n";
            var serviceType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(BluetoothServiceType)).FirstOrDefault(t => t != null)
                ?? throw new CommandException("scan: the app's AndroidBluetoothService is not compiled yet (left out of the build), so no wand data can reach the app");
            if (!TinyIoCContainer.Current.CanResolve(serviceType, ResolveOptions.FailUnregisteredAndNameNotFound))
            {
                throw new CommandException("scan: AndroidBluetoothService is not registered in the app's IoC container (the app's bootstrapper has not run)");
            }
            var service = typeof(TinyIoCContainer).GetMethod(nameof(TinyIoCContainer.Resolve), Type.EmptyTypes).MakeGenericMethod(serviceType).Invoke(TinyIoCContainer.Current, null);
            var decoder = serviceType.GetField("_eidDecoderService", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(service) as EidDecoderService
                ?? throw new CommandException("scan: AndroidBluetoothService has no _eidDecoderService to read wand data into");
            Task.Run(() => decoder.ParseBytes(wandLine.ToCharArray())).Wait();
        }

        private sealed class CommandException : Exception
        {
            public CommandException(string message) : base(message)
            {
            }
        }
    }
}
