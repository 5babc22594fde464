// The phone stand-in: its text screen (the page on top, printed element by element, actionable ones
// numbered) and the commands a user gives it, one a line.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    /// <summary>
    /// Turns the topmost shown page into indented text and drives the app from typed commands.
    /// Render walks the page tree, writing one line per visible element and recording each
    /// actionable element in _targets, so the numbers, names and texts that Find resolves always
    /// refer to the most recent print. Loop reads one command per line, and Do runs it, waits until
    /// the platform is idle, then renders again. Device commands (sms, push, scan, location, photo,
    /// network, fingerprint) go straight to Stubs.Phone, while page commands are refused while a
    /// dialog is open. Realised and Scrolled keep item views and carousel positions between prints,
    /// so templates are not re-created on every render.
    /// </summary>
    public static class Screen
    {
        /// <summary>Delivers an SMS to the app (set by the app's start file).</summary>
        public static Action<string> Sms;

        /// <summary>Extension point for views the screen does not know (CalteZa's map and scanner): the lines that
        /// describe the view, or null. A described view is numbered, so are the lines with a tap (a pin, a cluster),
        /// and the map commands reach the view through MapTap/MapPan.</summary>
        public static Func<View, IEnumerable<(string Text, Action Tap)>> Describe;

        /// <summary>`map N LAT LON`: the user taps the map at a point; false when the view is no map.</summary>
        public static Func<View, double, double, bool> MapTap;

        /// <summary>`pan N LAT LON KM`: the user moves the map by hand to a centre and radius; false when the view is no map.</summary>
        public static Func<View, double, double, double, bool> MapPan;

        public const string Commands = "tap N|name|text, type N|name TEXT, back, tab N|title, menu, answer BUTTON, swipe left|right [N], "
            + "pick N VALUE, slide N VALUE, check N, map N LAT LON, pan N LAT LON KM, wait MS, show, quit; "
            + "phone: sms TEXT, push KEY=VALUE ..., scan TEXT, location LAT LON, photo FILE, network on|off, fingerprint on|off|ok|fail";

        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> Realised = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static readonly ConditionalWeakTable<CarouselView, Tuple<int, object>> Scrolled = new ConditionalWeakTable<CarouselView, Tuple<int, object>>();
        static List<(object Thing, string Text)> _targets = new List<(object, string)>();
        static StringBuilder _text;

        /// <summary>A row of a ListView as the screen numbered it.</summary>
        sealed class Row { public ListView List; public Cell Cell; public int Group, Index; }

        /// <summary>An item of a CollectionView as the screen numbered it.</summary>
        sealed class Item { public SelectableItemsView View; public object Value; }

        #region Command loop

        static readonly ConcurrentQueue<string> Heard = new ConcurrentQueue<string>();

        /// <summary>Keeps a line the phone shows for the next print (subscribe it to Stubs.Phone.Output before the app starts).</summary>
        public static void Hear(string line) => Heard.Enqueue(line);

        /// <summary>Reads commands until the input ends, `quit` or the app closes; prints the screen after each.</summary>
        public static int Loop(TextReader input, TextWriter output)
        {
            void Print(string text)
            {
                while (Heard.TryDequeue(out var line)) output.WriteLine("» " + line);
                if (text != null) output.Write(text);
                output.Flush();
            }
            Platform.WaitIdle();
            Print(Render());
            string command;
            while (!Platform.Closed && (command = input.ReadLine()) != null)
            {
                if (command.Trim().Length == 0 || command.TrimStart().StartsWith("#")) continue;
                output.WriteLine("> " + command.Trim());
                if (command.Trim() == "quit") break;
                Print(Do(command));
            }
            Platform.Stop();
            Print(Platform.Closed ? "[app closed]\n" : null);
            return 0;
        }

        /// <summary>Runs one command, waits until the phone is idle and returns what the screen then shows
        /// (after a line saying why, when the command could not be done).</summary>
        public static string Do(string command)
        {
            string problem;
            try { problem = Execute(command.Trim()); }
            catch (Exception e) when (!(e is TimeoutException)) { problem = e.GetType().Name + ": " + e.Message; }
            Platform.WaitIdle();
            return (problem == null ? "" : "! " + problem + "\n") + (Platform.Closed ? "" : Render());
        }

        static string Execute(string line)
        {
            var parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var args = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            switch (verb)
            {
                case "show": return null;
                case "back": Platform.Back(); return null;
                case "answer": return Platform.Answer(rest) ? null : "nothing takes the answer " + rest;
                case "wait": System.Threading.Thread.Sleep(int.Parse(rest, Invariant)); return null;
                case "location": Stubs.Phone.Position = (Number(args[0]), Number(args[1])); return null;
                case "network": Stubs.Phone.NetworkOn = rest == "on"; return null;
                case "photo": return Stubs.Phone.Pending != null && Platform.Run(() => Stubs.Phone.Answer(Path.GetFullPath(rest))) ? null : "no photo is asked for";
                case "fingerprint":
                    if (rest == "on" || rest == "off") Stubs.Phone.FingerprintAvailable = rest == "on";
                    else if (!Platform.Run(() => Stubs.Phone.Answer(rest))) return "no sensor prompt is open";
                    return null;
                case "sms":
                    if (Sms == null) return "this app reads no SMS";
                    Platform.Run(() => Sms(rest));
                    return null;
                case "push":
                    // KEY=VALUE pairs; a word without '=' continues the value before it.
                    var data = new Dictionary<string, string>();
                    var key = "";
                    foreach (var word in args)
                        if (word.Contains("=")) data[key = word.Substring(0, word.IndexOf('='))] = word.Substring(word.IndexOf('=') + 1);
                        else data[key] = (data.TryGetValue(key, out var value) ? value + " " : "") + word;
                    Platform.Run(() => Stubs.Phone.Push(data));
                    return null;
                case "scan": Platform.Run(() => Stubs.Phone.Scan(rest)); return null;
            }
            if (Platform.Dialog != null) return "a dialog is open: answer it (or back)";
            return Platform.Run(() =>
            {
                switch (verb)
                {
                    case "tap": return Tap(Find(rest));
                    case "type": return Type(Find(args.FirstOrDefault()), rest.Substring(Math.Min(rest.Length, args.FirstOrDefault()?.Length ?? 0)).TrimStart());
                    case "tab": return Tab(rest);
                    case "menu":
                        var flyout = Platform.ShownPages().OfType<FlyoutPage>().LastOrDefault();
                        if (flyout == null) return "there is no side menu";
                        flyout.IsPresented = !flyout.IsPresented;
                        return null;
                    case "swipe": return Swipe(args[0], args.Length > 1 ? Find(args[1]) : _targets.Select(t => t.Thing).OfType<CarouselView>().FirstOrDefault());
                    case "pick": return Pick(Find(args[0]), string.Join(" ", args.Skip(1)));
                    case "slide":
                        var value = Number(args[1]);
                        switch (Find(args[0]))
                        {
                            case Slider slider: slider.Value = value; return null;
                            case Stepper stepper: stepper.Value = value; return null;
                            default: return "not a slider";
                        }
                    case "check": return Check(Find(args[0]));
                    case "map":
                        return Find(args[0]) is View map && MapTap?.Invoke(map, Number(args[1]), Number(args[2])) == true ? null : "not a map";
                    case "pan":
                        return Find(args[0]) is View panned && MapPan?.Invoke(panned, Number(args[1]), Number(args[2]), Number(args[3])) == true ? null : "not a map";
                    default: return "unknown command; commands: " + Commands;
                }
            });
        }

        static double Number(string text) => double.Parse(text, Invariant);

        /// <summary>A numbered element of the last screen: by number, else by name (x:Name/AutomationId), else by its text.</summary>
        static object Find(string key)
        {
            if (string.IsNullOrEmpty(key)) throw new ArgumentException("which one?");
            if (int.TryParse(key, out var n))
                return n >= 1 && n <= _targets.Count ? _targets[n - 1].Thing : throw new ArgumentException("no element " + n);
            bool Named(object thing) => thing is Element e && (string.Equals(e.StyleId, key, StringComparison.OrdinalIgnoreCase) || string.Equals(e.AutomationId, key, StringComparison.OrdinalIgnoreCase));
            var found = _targets.Where(t => Named(t.Thing)).ToList();
            if (found.Count == 0) found = _targets.Where(t => string.Equals(t.Text?.Trim(), key, StringComparison.CurrentCultureIgnoreCase)).ToList();
            if (found.Count == 0) found = _targets.Where(t => t.Text != null && t.Text.IndexOf(key, StringComparison.CurrentCultureIgnoreCase) >= 0).ToList();
            if (found.Count == 1) return found[0].Thing;
            throw new ArgumentException(found.Count == 0 ? "nothing called " + key : key + " is ambiguous: use its number");
        }

        static string Tap(object target)
        {
            switch (target)
            {
                case VisualElement disabled when !disabled.IsEnabled: return "it is disabled";
                case Action action: action(); return null;
                case Button button: button.SendClicked(); return null;
                case ImageButton imageButton: imageButton.SendClicked(); return null;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); return null;
                case Row row:
                    if (row.List.IsGroupingEnabled) row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
                    else row.List.NotifyRowTapped(row.Index, row.Cell);
                    return null;
                case Item item:
                    if (item.View.SelectionMode == SelectionMode.Multiple)
                    {
                        var selected = item.View.SelectedItems.ToList();
                        if (!selected.Remove(item.Value)) selected.Add(item.Value);
                        item.View.UpdateSelectedItems(selected);
                    }
                    else item.View.SelectedItem = item.Value;
                    return null;
                case Switch _:
                case CheckBox _:
                    return Check(target);
                case SearchBar search: search.OnSearchButtonPressed(); return null;
                case InputView input: Focus(input); return null;
                case View view when Tappable(view):
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(view);
                    return null;
                default: return "nothing happens on a tap there";
            }
        }

        static string Check(object target)
        {
            switch (target)
            {
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return null;
                case CheckBox box: box.IsChecked = !box.IsChecked; return null;
                case Row row when row.Cell is SwitchCell cell: cell.On = !cell.On; return null;
                default: return "not a switch or check box";
            }
        }

        static string Type(object target, string text)
        {
            if (!(target is InputView input)) return "not a text field";
            if (!input.IsEnabled || input.IsReadOnly) return "the field takes no input";
            Focus(input);
            input.Text = text.Length > input.MaxLength ? text.Substring(0, input.MaxLength) : text;
            return null;
        }

        /// <summary>The keyboard moves to a field as a tap on it would.</summary>
        static void Focus(VisualElement field)
        {
            foreach (var other in Descendants(Platform.TopPage).OfType<VisualElement>().Where(e => e.IsFocused && e != field).ToList())
                other.SetValue(VisualElement.IsFocusedPropertyKey, false);
            field.SetValue(VisualElement.IsFocusedPropertyKey, true);
        }

        static IEnumerable<Element> Descendants(Element element) =>
            element == null ? Enumerable.Empty<Element>()
                : new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        static string Tab(string key)
        {
            var tabs = Platform.ShownPages().OfType<TabbedPage>().LastOrDefault();
            if (tabs == null) return "there are no tabs";
            var page = int.TryParse(key, out var n) && n >= 1 && n <= tabs.Children.Count ? tabs.Children[n - 1]
                : tabs.Children.FirstOrDefault(p => string.Equals(p.Title, key, StringComparison.CurrentCultureIgnoreCase));
            if (page == null) return "no tab " + key;
            tabs.CurrentPage = page;
            return null;
        }

        static string Swipe(string direction, object target)
        {
            var forward = direction == "left" ? 1 : direction == "right" ? -1 : throw new ArgumentException("swipe left or right");
            if (target is CarouselView carousel)
            {
                if (RightToLeft(carousel)) forward = -forward;
                var items = Items(carousel.ItemsSource);
                var position = carousel.Position + forward;
                if (carousel.Loop && items.Count > 0) position = (position + items.Count) % items.Count;
                if (!carousel.IsSwipeEnabled || position < 0 || position >= items.Count) return "it goes no further";
                carousel.Position = position;
                carousel.CurrentItem = items[position];
                return null;
            }
            var pages = Platform.ShownPages().OfType<CarouselPage>().LastOrDefault();
            if (pages == null) return "nothing to swipe";
            if (RightToLeft(pages)) forward = -forward;
            var index = pages.Children.IndexOf(pages.CurrentPage) + forward;
            if (index < 0 || index >= pages.Children.Count) return "it goes no further";
            pages.CurrentPage = pages.Children[index];
            return null;
        }

        static string Pick(object target, string value)
        {
            switch (target)
            {
                case Picker picker:
                    var index = int.TryParse(value, out var n) && n >= 1 && n <= picker.Items.Count ? n - 1
                        : picker.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.CurrentCultureIgnoreCase));
                    if (index < 0) return "no choice " + value;
                    picker.SelectedIndex = index;
                    return null;
                case DatePicker date: date.Date = DateTime.Parse(value, Invariant); return null;
                case TimePicker time: time.Time = TimeSpan.Parse(value, Invariant); return null;
                default: return "not a picker";
            }
        }

        #endregion

        #region Printing

        /// <summary>The screen as text: header (title, direction, containers), toolbar, the page's elements,
        /// the pending dialog or device prompt. Numbers the actionable elements for the commands.</summary>
        public static string Render() => Platform.Run(() =>
        {
            _targets = new List<(object, string)>();
            _text = new StringBuilder();
            var pages = Platform.ShownPages();
            var page = pages.LastOrDefault();
            if (page == null) return "(no page)\n";
            var header = new List<string>();
            if (RightToLeft(page)) header.Add("[RTL]");
            if (pages.Any(p => p.IsBusy)) header.Add("[busy]");
            _text.Append("=== ").Append(Title(page)).Append(header.Count > 0 ? " " + string.Join(" ", header) : "").Append(" ===\n");
            var path = new List<string>();
            if (Platform.ModalStack.Count > 0) path.Add("modal " + Platform.ModalStack.Count);
            foreach (var container in pages)
                switch (container)
                {
                    case NavigationPage nav when nav.StackDepth > 1: path.Add("back to: " + Title(nav.Navigation.NavigationStack[nav.StackDepth - 2])); break;
                    case FlyoutPage flyout: path.Add("side menu " + (flyout.IsPresented ? "shown" : "hidden")); break;
                    case TabbedPage tabs: path.Add("tabs: " + string.Join(" | ", tabs.Children.Select((p, i) => (p == tabs.CurrentPage ? "*" : "") + (i + 1) + " " + Title(p)))); break;
                    case CarouselPage carousel: path.Add("page " + (carousel.Children.IndexOf(carousel.CurrentPage) + 1) + "/" + carousel.Children.Count); break;
                }
            if (path.Count > 0) _text.Append("  (").Append(string.Join("; ", path)).Append(")\n");
            var toolbar = pages.TakeWhile(p => !(p is FlyoutPage f && f.IsPresented)).Concat(new[] { page }).Distinct()
                .SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled).ToList();
            if (toolbar.Count > 0)
                _text.Append("  toolbar: ").Append(string.Join("  ", toolbar.Select(t => Numbered(t, t.Text ?? Source(t.IconImageSource)) + (t.Text ?? Source(t.IconImageSource))))).Append('\n');
            Platform.Enable(page);
            Visit(page, 0);
            if (Platform.Dialog is object dialog)
            {
                var (title, message) = dialog is AlertArguments a ? (a.Title, a.Message)
                    : dialog is PromptArguments p ? (p.Title, p.Message + (p.Placeholder != null ? " [" + p.Placeholder + "]" : ""))
                    : (((ActionSheetArguments)dialog).Title, null);
                _text.Append("  +-- dialog: ").Append(title).Append('\n');
                if (!string.IsNullOrEmpty(message)) _text.Append("  | ").Append(message.Replace("\n", "\n  | ")).Append('\n');
                _text.Append("  +-- answer: ").Append(string.Join(" | ", Platform.DialogButtons(dialog))).Append(dialog is PromptArguments ? " (or the text)" : "").Append('\n');
            }
            if (Stubs.Phone.Pending != null) _text.Append("  +-- the phone asks: ").Append(Stubs.Phone.Prompt).Append('\n');
            return _text.ToString();
        });

        static string Title(Page page) => string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title;

        static bool RightToLeft(VisualElement element) => ((IVisualElementController)element).EffectiveFlowDirection.IsRightToLeft();

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string Numbered(object thing, string text)
        {
            _targets.Add((thing, text));
            return "[" + _targets.Count + "] ";
        }

        /// <summary>One line of the screen; a target gets the next number, found later by its text (or by the
        /// texts it holds, when given).</summary>
        static void Line(int depth, string text, object target = null, string holds = null)
        {
            _text.Append(' ', 2 + 2 * depth).Append(target == null ? "" : Numbered(target, holds ?? text)).Append(text).Append('\n');
        }

        static string Texts(Element element) =>
            string.Join(" ", Descendants(element).Select(e => e is Label l ? LabelText(l) : (e as Button)?.Text).Where(t => !string.IsNullOrEmpty(t)));

        static string Quote(string text) => "\"" + text + "\"";

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                case FontImageSource font: return font.Glyph;
                case null: return null;
                default: return source.GetType().Name;
            }
        }

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static void Visit(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            var lines = element is View described && Describe != null ? Describe(described)?.ToList() : null;
            if (lines != null)
            {
                Line(depth, lines.FirstOrDefault().Text ?? element.GetType().Name, element);
                foreach (var (text, tap) in lines.Skip(1)) Line(depth + 1, text, tap);
                return;
            }
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    // An icon font's star (a rating) is shown by its colour: coloured full, grey empty.
                    if (text == "\uF005" && label.FontFamily?.Contains("Awesome") == true) text = label.TextColor.Saturation > 0.2 ? "★" : "☆";
                    // Stars side by side (not tappable) share one line.
                    if ((text == "★" || text == "☆") && !Tappable(label) && _text.Length > 1 && "★☆".IndexOf(_text[_text.Length - 2]) >= 0)
                    {
                        _text.Insert(_text.Length - 1, text);
                        return;
                    }
                    if (!string.IsNullOrEmpty(text) || Tappable(label)) Line(depth, text, Tappable(label) ? label : null);
                    return;
                case Button button:
                    Line(depth, "button " + Quote(button.Text ?? Source(button.ImageSource)) + disabled, button);
                    return;
                case ImageButton imageButton:
                    Line(depth, "image button " + Quote(Source(imageButton.Source)) + disabled, imageButton);
                    return;
                case Image image:
                    if (!string.IsNullOrEmpty(Source(image.Source)) || Tappable(image))
                        Line(depth, "image " + Quote(Source(image.Source)), Tappable(image) ? image : null);
                    return;
                case SearchBar search:
                    Line(depth, "search " + Quote(search.Placeholder) + " = " + Quote(search.Text) + disabled, search);
                    return;
                case InputView input:
                    var kind = input is Editor ? "editor " : "entry ";
                    var name = string.IsNullOrEmpty(input.StyleId) ? "" : input.StyleId + " ";
                    var value = input is Entry entry && entry.IsPassword ? new string('•', input.Text?.Length ?? 0) : input.Text;
                    Line(depth, kind + name + Quote(input.Placeholder) + " = " + Quote(value) + disabled, input);
                    return;
                case Switch toggle:
                    Line(depth, "switch " + (toggle.IsToggled ? "on" : "off") + disabled, toggle);
                    return;
                case CheckBox box:
                    Line(depth, "check box " + (box.IsChecked ? "[x]" : "[ ]") + disabled, box);
                    return;
                case Picker picker:
                    Line(depth, "picker " + Quote(picker.Title) + " = " + Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")
                                + " (" + string.Join(" | ", picker.Items) + ")" + disabled, picker);
                    return;
                case DatePicker date:
                    Line(depth, "date = " + date.Date.ToString("yyyy-MM-dd", Invariant) + disabled, date);
                    return;
                case TimePicker time:
                    Line(depth, "time = " + time.Time.ToString(@"hh\:mm", Invariant) + disabled, time);
                    return;
                case Slider slider:
                    Line(depth, "slider " + slider.Minimum.ToString(Invariant) + ".." + slider.Maximum.ToString(Invariant) + " = " + slider.Value.ToString(Invariant) + disabled, slider);
                    return;
                case Stepper stepper:
                    Line(depth, "stepper " + stepper.Minimum.ToString(Invariant) + ".." + stepper.Maximum.ToString(Invariant) + " = " + stepper.Value.ToString(Invariant) + disabled, stepper);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Line(depth, "(working...)");
                    return;
                case ProgressBar progress:
                    Line(depth, "progress " + Math.Round(progress.Progress * 100) + "%");
                    return;
                case WebView web:
                    Line(depth, "web: " + ((web.Source as UrlWebViewSource)?.Url ?? (web.Source is HtmlWebViewSource ? "(html page)" : "")));
                    return;
                case ListView list:
                    VisitList(list, depth);
                    return;
                case CarouselView carousel:
                    VisitCarousel(carousel, depth);
                    return;
                case ItemsView items:
                    VisitItems(items, depth);
                    return;
                case View tapped when Tappable(tapped):
                    Line(depth, "tap:" + disabled, tapped, Texts(tapped));
                    depth++;
                    break;
            }
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is Grid)
                children = children.OfType<View>().OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
            foreach (var child in children.Where(c => !(c is Page)).ToList())
                Visit(child, depth);
        }

        static void VisitList(ListView list, int depth)
        {
            if (list.HeaderElement != null) Visit(list.HeaderElement, depth);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsRefreshing) Line(depth, "(refreshing...)");
            if (list.IsGroupingEnabled)
                for (var g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    VisitCell(group.HeaderContent, depth, null);
                    for (var i = 0; i < group.Count; i++)
                        VisitCell(group[i], depth + 1, new Row { List = list, Cell = group[i], Group = g, Index = i });
                }
            else
                for (var i = 0; i < templated.Count; i++)
                    VisitCell(templated[i], depth, new Row { List = list, Cell = templated[i], Index = i });
            if (list.FooterElement != null) Visit(list.FooterElement, depth);
        }

        static void VisitCell(Cell cell, int depth, Row row)
        {
            if (cell == null) return;
            var prefix = row == null ? "" : "row ";
            switch (cell)
            {
                case ViewCell viewCell:
                    if (row != null) Line(depth, "row:", row, Texts(viewCell.View));
                    if (viewCell.View != null)
                    {
                        Platform.Enable(viewCell.View);
                        Visit(viewCell.View, depth + 1);
                    }
                    return;
                case TextCell text:
                    Line(depth, prefix + text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " / " + text.Detail), row);
                    return;
                case SwitchCell toggle:
                    Line(depth, prefix + toggle.Text + " = " + (toggle.On ? "on" : "off"), row);
                    return;
                case EntryCell entry:
                    Line(depth, prefix + entry.Label + " = " + Quote(entry.Text), row);
                    return;
                default:
                    Line(depth, prefix + cell.GetType().Name, row);
                    return;
            }
        }

        static List<object> Items(IEnumerable source) => source?.Cast<object>().ToList() ?? new List<object>();

        /// <summary>The view an item shows, made from the item template as a renderer would and kept while the
        /// item stays in the list and the list keeps that template.</summary>
        static View Realise(ItemsView owner, object item, DataTemplate template, Dictionary<object, View> fresh)
        {
            var views = Realised.GetOrCreateValue(owner);
            var key = (item ?? owner, template);
            if (!views.TryGetValue(key, out var view))
            {
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, owner);
                var content = template?.CreateContent();
                view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                owner.AddLogicalChild(view);
            }
            fresh[key] = view;
            Platform.Enable(view);
            return view;
        }

        static void Forget(ItemsView owner, Dictionary<object, View> fresh)
        {
            var views = Realised.GetOrCreateValue(owner);
            foreach (var gone in views.Where(kv => !fresh.ContainsKey(kv.Key)).ToList())
                owner.RemoveLogicalChild(gone.Value);
            Realised.AddOrUpdate(owner, fresh);
        }

        static void VisitEmpty(ItemsView items, int depth, Dictionary<object, View> fresh)
        {
            if (items.EmptyView is View emptyView) Visit(emptyView, depth);
            else if (items.EmptyViewTemplate != null) Visit(Realise(items, items.EmptyView, items.EmptyViewTemplate, fresh), depth);
            else if (items.EmptyView != null) Line(depth, items.EmptyView.ToString());
        }

        static void VisitCarousel(CarouselView carousel, int depth)
        {
            var items = Items(carousel.ItemsSource);
            var fresh = new Dictionary<object, View>();
            if (items.Count == 0) VisitEmpty(carousel, depth, fresh);
            else
            {
                // As a renderer: it scrolls to the CurrentItem the app sets (at first, or since the last print
                // while Position stayed), else to Position, and keeps the two in step.
                var position = Math.Max(0, Math.Min(carousel.Position, items.Count - 1));
                var seen = Scrolled.TryGetValue(carousel, out var last);
                if (items.Contains(carousel.CurrentItem) && (!seen || (last.Item1 == carousel.Position && !Equals(last.Item2, carousel.CurrentItem))))
                    position = items.IndexOf(carousel.CurrentItem);
                carousel.Position = position;
                if (!Equals(carousel.CurrentItem, items[position])) carousel.CurrentItem = items[position];
                Scrolled.AddOrUpdate(carousel, Tuple.Create(position, items[position]));
                Line(depth, "carousel " + (position + 1) + "/" + items.Count + " (swipe left|right)", carousel);
                Visit(Realise(carousel, items[position], carousel.ItemTemplate, fresh), depth + 1);
            }
            Forget(carousel, fresh);
        }

        static void VisitItems(ItemsView items, int depth)
        {
            var fresh = new Dictionary<object, View>();
            var selectable = items as SelectableItemsView;
            var structured = items as StructuredItemsView;
            if (structured?.Header is View header) Visit(header, depth);
            else if (structured?.Header != null) Line(depth, structured.Header.ToString());
            var groups = items is GroupableItemsView groupable && groupable.IsGrouped
                ? Items(items.ItemsSource).Select(g => (Header: g, Items: Items(g as IEnumerable))).ToList()
                : new List<(object Header, List<object> Items)> { (null, Items(items.ItemsSource)) };
            if (groups.Sum(g => g.Items.Count) == 0) VisitEmpty(items, depth, fresh);
            foreach (var (group, members) in groups)
            {
                if (group != null)
                    Visit(Realise(items, group, ((GroupableItemsView)items).GroupHeaderTemplate, fresh), depth);
                foreach (var item in members)
                {
                    var selected = selectable != null && (Equals(selectable.SelectedItem, item) || selectable.SelectedItems?.Contains(item) == true);
                    var view = Realise(items, item, items.ItemTemplate, fresh);
                    var itemDepth = depth;
                    if (selectable != null && selectable.SelectionMode != SelectionMode.None)
                    {
                        Line(depth, "item" + (selected ? " (selected)" : "") + ":", new Item { View = selectable, Value = item }, Texts(view));
                        itemDepth++;
                    }
                    Visit(view, itemDepth);
                }
            }
            if (structured?.Footer is View footer) Visit(footer, depth);
            else if (structured?.Footer != null) Line(depth, structured.Footer.ToString());
            Forget(items, fresh);
        }

        #endregion
    }
}
