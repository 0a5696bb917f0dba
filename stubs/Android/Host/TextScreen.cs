// Part of the Android stand-in's renderer: draws the visible element tree as text and numbers what can be tapped or typed into.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace Android
{
    /// <summary>
    /// Walks from the page down through page content, layouts, content views, scroll views and
    /// list items, skipping what is hidden (IsVisible false, Opacity 0, and in an AbsoluteLayout
    /// children before a full-size page or dialog overlay and children laid out off its edges). Layout-only containers print
    /// nothing, so their content is not indented; pages print a "# Name" header and tappable
    /// containers a numbered line, and their content is indented beneath.
    /// </summary>
    internal sealed class TextScreen
    {
        private static readonly FieldInfo TappedField = typeof(TapGestureRecognizer).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);

        private readonly StringBuilder _text = new StringBuilder();
        private readonly List<ScreenTarget> _targets = new List<ScreenTarget>();
        private readonly List<ScrollView> _scrollViews = new List<ScrollView>();
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// The numbered things of the last render; number N is index N - 1.
        /// </summary>
        public IReadOnlyList<ScreenTarget> Targets => _targets;

        /// <summary>
        /// The vertical scroll views shown in the last render.
        /// </summary>
        public IReadOnlyList<ScrollView> ScrollViews => _scrollViews;

        public string Render(Page page, Popup popup)
        {
            _text.Clear();
            _targets.Clear();
            _scrollViews.Clear();
            if (popup != null)
                RenderPopup(popup);
            else if (page == null)
                _text.AppendLine("(no page)");
            else
                WalkPage(page, 0, true, true);
            return _text.ToString();
        }

        private void RenderPopup(Popup popup)
        {
            Line(0, "# " + popup.Kind);
            if (!string.IsNullOrEmpty(popup.Title)) Line(1, "Label " + Quote(popup.Title));
            if (!string.IsNullOrEmpty(popup.Message)) Line(1, "Label " + Quote(popup.Message));
            if (popup.HasEntry)
                Line(1, "Entry " + ValueOrPlaceholder(popup.Value, popup.Placeholder), new ScreenTarget(true, null, text => popup.Value = text));
            foreach (var button in popup.Buttons)
                Line(1, "Button " + Quote(button.Text), new ScreenTarget(true, button.Choose));
        }

        private void WalkPage(Page page, int depth, bool input, bool isRoot)
        {
            var childDepth = depth;
            if (!isRoot || !string.IsNullOrEmpty(page.Title))
            {
                Line(depth, "# " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? string.Empty : " " + Quote(page.Title)));
                childDepth = depth + 1;
            }
            switch (page)
            {
                case ContentPage contentPage:
                    Walk(contentPage.Content, childDepth, input);
                    break;
                case Xamarin.Forms.NavigationPage navigationPage:
                    Walk(navigationPage.CurrentPage, childDepth, input);
                    break;
                case TabbedPage tabbedPage:
                    Walk(tabbedPage.CurrentPage, childDepth, input);
                    break;
                case CarouselPage carouselPage:
                    Walk(carouselPage.CurrentPage, childDepth, input);
                    break;
                case FlyoutPage flyoutPage:
                    Walk(flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail, childDepth, input);
                    break;
            }
        }

        private void Walk(Element element, int depth, bool input)
        {
            if (element == null) return;
            var visual = element as VisualElement;
            if (visual != null && (!visual.IsVisible || visual.Opacity <= 0)) return;

            var transparent = visual != null && visual.InputTransparent;
            var selfInput = input && !transparent;
            var childInput = input && !(transparent && (!(element is Layout layout) || layout.CascadeInputTransparent));

            switch (element)
            {
                case Page page:
                    WalkPage(page, depth, childInput, false);
                    return;
                case ListView listView:
                    WalkListView(listView, depth, selfInput);
                    return;
                case ItemsView itemsView:
                    WalkItemsView(itemsView, depth, selfInput);
                    return;
            }

            if (element is ScrollView scrollView && scrollView.Orientation != ScrollOrientation.Horizontal) _scrollViews.Add(scrollView);
            var line = Describe(element, selfInput, out var target, out var walkChildren);
            var childDepth = depth;
            if (line != null)
            {
                Line(depth, line, target);
                childDepth = depth + 1;
            }
            if (element is Label label) WalkSpans(label, childDepth, selfInput);
            if (walkChildren && element is Layout container)
            {
                foreach (var child in VisibleChildren(container))
                    Walk(child, childDepth, childInput);
            }
        }

        /// <summary>
        /// The line for one element, or null when it shows nothing of its own.
        /// </summary>
        private string Describe(Element element, bool input, out ScreenTarget target, out bool walkChildren)
        {
            target = null;
            walkChildren = true;
            var view = element as View;
            var enabled = view == null || view.IsEnabled;
            string line;
            switch (element)
            {
                case Label label:
                    target = GestureTarget(label, input);
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrWhiteSpace(text) && target == null) return null;
                    line = "Label " + Quote(Transform(text, label.TextTransform));
                    break;
                case Button button:
                    target = Target(input, enabled, () =>
                    {
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                    });
                    line = "Button " + (string.IsNullOrEmpty(button.Text) ? SourceName(button.ImageSource) : Quote(Transform(button.Text, button.TextTransform)));
                    break;
                case ImageButton imageButton:
                    target = Target(input, enabled, () =>
                    {
                        imageButton.SendPressed();
                        imageButton.SendReleased();
                        imageButton.SendClicked();
                    });
                    line = "ImageButton " + SourceName(imageButton.Source);
                    break;
                case Entry entry:
                    target = TypeTarget(input, enabled && !entry.IsReadOnly, value => TypeInto(entry, value, entry.SendCompleted));
                    line = "Entry " + (entry.IsPassword ? "(password) " : string.Empty)
                        + ValueOrPlaceholder(entry.IsPassword ? new string('•', entry.Text?.Length ?? 0) : entry.Text, entry.Placeholder);
                    break;
                case Editor editor:
                    target = TypeTarget(input, enabled && !editor.IsReadOnly, value => TypeInto(editor, value, editor.SendCompleted));
                    line = "Editor " + ValueOrPlaceholder(editor.Text, editor.Placeholder);
                    break;
                case SearchBar searchBar:
                    target = TypeTarget(input, enabled && !searchBar.IsReadOnly, value => TypeInto(searchBar, value, searchBar.OnSearchButtonPressed));
                    line = "SearchBar " + ValueOrPlaceholder(searchBar.Text, searchBar.Placeholder);
                    break;
                case Switch toggle:
                    target = Target(input, enabled, () => toggle.IsToggled = !toggle.IsToggled);
                    line = "Switch " + OnOff(toggle.IsToggled);
                    break;
                case CheckBox checkBox:
                    target = Target(input, enabled, () => checkBox.IsChecked = !checkBox.IsChecked);
                    line = "CheckBox " + OnOff(checkBox.IsChecked);
                    break;
                case RadioButton radioButton:
                    walkChildren = false;
                    target = Target(input, enabled, () => radioButton.IsChecked = true);
                    line = "RadioButton " + Quote(radioButton.Content?.ToString()) + " " + OnOff(radioButton.IsChecked);
                    break;
                case Picker picker:
                    target = TypeTarget(input, enabled, value => Select(picker, value));
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : "[" + picker.Title + "]";
                    line = "Picker " + selected + " (" + string.Join(" | ", picker.Items.Select((item, i) => i + ": " + item)) + ")";
                    break;
                case DatePicker datePicker:
                    target = TypeTarget(input, enabled, value => datePicker.Date = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : throw new InputRejectedException($"not a date: {value}"));
                    line = "DatePicker " + datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case TimePicker timePicker:
                    target = TypeTarget(input, enabled, value => timePicker.Time = TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out var time) ? time : throw new InputRejectedException($"not a time: {value}"));
                    line = "TimePicker " + timePicker.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
                    break;
                case Image image:
                    target = GestureTarget(image, input);
                    var source = SourceName(image.Source);
                    if (source == null && target == null) return null;
                    line = "Image " + (source ?? "(none)");
                    break;
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy)" : null;
                case WebView webView:
                    line = "WebView " + (webView.Source is UrlWebViewSource url ? url.Url : "(html)");
                    break;
                default:
                    target = GestureTarget(view, input) ?? StateTarget(element, input, enabled) ?? CommandTarget(element, input, enabled);
                    if (IsPageLike(element.GetType()) && !element.GetType().Name.EndsWith("NavigationPage", StringComparison.Ordinal))
                        return "# " + element.GetType().Name;
                    if (target == null) return null;
                    line = element.GetType().Name == "DialogOverlay" ? "(outside the dialog)" : element.GetType().Name;
                    var isChecked = element.GetType().GetProperty("IsChecked", typeof(bool));
                    if (isChecked != null && (bool)isChecked.GetValue(element)) line += " (checked)";
                    break;
            }
            if (!enabled) line += " (disabled)";
            return line;
        }

        private void WalkSpans(Label label, int depth, bool input)
        {
            if (label.FormattedText == null) return;
            foreach (var span in label.FormattedText.Spans)
            {
                var recognizers = span.GestureRecognizers.OfType<TapGestureRecognizer>().Where(HasHandler).ToList();
                if (recognizers.Count == 0 || !input) continue;
                Line(depth, "Span " + Quote(span.Text), new ScreenTarget(label.IsEnabled, () =>
                {
                    foreach (var recognizer in recognizers) recognizer.SendTapped(label);
                }));
            }
        }

        private void WalkListView(ListView listView, int depth, bool input)
        {
            var items = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            if (listView.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    WalkCell(group.HeaderContent, depth, false, null);
                    for (int i = 0; i < group.Count; i++)
                    {
                        var cell = group[i];
                        int groupIndex = g, index = i;
                        WalkCell(cell, depth, input && listView.IsEnabled, () => listView.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                // Every row of the list is printed, whether it is scrolled into view or not. A
                // device screen shows only the rows that fit in the list's height, so the scroll
                // command never changes which rows appear here.
                for (int i = 0; i < items.Count; i++)
                {
                    var cell = items[i];
                    int index = i;
                    WalkCell(cell, depth, input && listView.IsEnabled, () => listView.NotifyRowTapped(index, cell));
                }
            }
        }

        private void WalkCell(Cell cell, int depth, bool input, Action tap)
        {
            if (cell == null) return;
            var target = tap == null || !input ? null : new ScreenTarget(cell.IsEnabled, tap);
            switch (cell)
            {
                case ViewCell viewCell:
                    Line(depth, "Row", target);
                    Walk(viewCell.View, depth + 1, input);
                    break;
                case SwitchCell switchCell:
                    Line(depth, "Switch " + Quote(switchCell.Text) + " " + OnOff(switchCell.On), input ? new ScreenTarget(cell.IsEnabled, () => switchCell.On = !switchCell.On) : null);
                    break;
                case EntryCell entryCell:
                    Line(depth, "Entry " + Quote(entryCell.Label) + " " + ValueOrPlaceholder(entryCell.Text, entryCell.Placeholder),
                        input ? new ScreenTarget(cell.IsEnabled, null, value => { entryCell.Text = value; entryCell.SendCompleted(); }) : null);
                    break;
                case ImageCell imageCell:
                    Line(depth, "Row " + Quote(imageCell.Text) + (string.IsNullOrEmpty(imageCell.Detail) ? string.Empty : " " + Quote(imageCell.Detail)) + " Image " + SourceName(imageCell.ImageSource), target);
                    break;
                case TextCell textCell:
                    Line(depth, "Row " + Quote(textCell.Text) + (string.IsNullOrEmpty(textCell.Detail) ? string.Empty : " " + Quote(textCell.Detail)), target);
                    break;
                default:
                    Line(depth, "Row", target);
                    break;
            }
        }

        /// <summary>
        /// Item views are made from the template once per item and kept, as a renderer does; a
        /// carousel shows only the item at its position.
        /// </summary>
        private void WalkItemsView(ItemsView itemsView, int depth, bool input)
        {
            var items = itemsView.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            WalkHeaderOrFooter(itemsView, (itemsView as StructuredItemsView)?.Header, depth, input);
            if (items.Count == 0)
            {
                if (itemsView.EmptyView is View emptyView) Walk(emptyView, depth, input);
                else if (itemsView.EmptyView != null) Line(depth, "Label " + Quote(itemsView.EmptyView.ToString()));
            }
            else if (itemsView is CarouselView carousel)
            {
                var position = Math.Max(0, Math.Min(items.Count - 1, carousel.Position));
                Line(depth, $"Carousel {position + 1}/{items.Count}", TypeTarget(input, carousel.IsEnabled, value => carousel.Position = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) && number >= 1 && number <= items.Count ? number - 1 : throw new InputRejectedException($"no item {value} in the carousel")));
                Walk(ItemView(itemsView, items[position]), depth + 1, input);
            }
            else
            {
                var selectable = itemsView as SelectableItemsView;
                // As with the list view, every item is printed whatever the view's scroll
                // position. On a device only the items inside the visible area appear.
                foreach (var item in items)
                {
                    if (selectable != null && selectable.SelectionMode != SelectionMode.None)
                    {
                        var isSelected = selectable.SelectionMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item) : selectable.SelectedItems.Contains(item);
                        Line(depth, "Item" + (isSelected ? " (selected)" : string.Empty), Target(input, selectable.IsEnabled, () => SelectItem(selectable, item)));
                        Walk(ItemView(itemsView, item), depth + 1, input);
                    }
                    else
                    {
                        Walk(ItemView(itemsView, item), depth, input);
                    }
                }
            }
            WalkHeaderOrFooter(itemsView, (itemsView as StructuredItemsView)?.Footer, depth, input);
        }

        private void WalkHeaderOrFooter(ItemsView itemsView, object content, int depth, bool input)
        {
            if (content is View view)
            {
                if (view.Parent == null) itemsView.AddLogicalChild(view);
                Walk(view, depth, input);
            }
            else if (content != null)
            {
                Line(depth, "Label " + Quote(content.ToString()));
            }
        }

        private View ItemView(ItemsView itemsView, object item)
        {
            // One view is built per item and kept for as long as the ItemsView lives.
            // Xamarin.Forms' Android CollectionView renderer instead recycles item views through
            // RecyclerView and rebinds them as items scroll past. So here, any state left in an
            // item's view stays with that item across renders.
            var views = _itemViews.GetOrCreateValue(itemsView);
            var key = item ?? string.Empty;
            if (views.TryGetValue(key, out var view)) return view;
            var template = itemsView.ItemTemplate;
            if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, itemsView);
            var content = template?.CreateContent();
            view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            itemsView.AddLogicalChild(view);
            views[key] = view;
            return view;
        }

        private static void SelectItem(SelectableItemsView view, object item)
        {
            if (view.SelectionMode == SelectionMode.Single)
            {
                view.SelectedItem = item;
            }
            else if (view.SelectedItems.Contains(item))
            {
                view.SelectedItems.Remove(item);
            }
            else
            {
                view.SelectedItems.Add(item);
            }
        }

        /// <summary>
        /// In an AbsoluteLayout a later child that is a page or the dialog overlay and fills the
        /// layout hides every child before it.
        /// </summary>
        private static IEnumerable<Element> VisibleChildren(Layout layout)
        {
            var children = layout.Children;
            if (!(layout is AbsoluteLayout)) return children;
            var start = 0;
            for (int i = children.Count - 1; i > 0; i--)
            {
                if (Covers(layout, children[i]))
                {
                    start = i;
                    break;
                }
            }
            return children.Skip(start).Where(child => !Outside(layout, child));
        }

        /// <summary>
        /// A child laid out entirely beyond its layout's edges (a page slid off screen) is clipped away.
        /// </summary>
        private static bool Outside(Layout layout, Element child)
        {
            if (!(child is VisualElement visual) || layout.Width <= 0 || visual.Width <= 0) return false;
            var bounds = visual.Bounds;
            return bounds.X >= layout.Width || bounds.Y >= layout.Height || bounds.Right <= 0 || bounds.Bottom <= 0;
        }

        private static bool Covers(Layout layout, Element child)
        {
            if (!(child is VisualElement visual) || !visual.IsVisible || visual.Opacity <= 0) return false;
            if (!IsPageLike(child.GetType()) && child.GetType().Name != "DialogOverlay") return false;
            var proportional = AbsoluteLayout.GetLayoutFlags(visual) == AbsoluteLayoutFlags.All && AbsoluteLayout.GetLayoutBounds(visual) == new Rectangle(0, 0, 1, 1);
            var bounds = visual.Bounds;
            var fills = layout.Width > 0 && bounds.X <= 0.5 && bounds.Y <= 0.5 && bounds.Right >= layout.Width - 0.5 && bounds.Bottom >= layout.Height - 0.5;
            return proportional || fills;
        }

        /// <summary>
        /// A Xamarin.Forms page, or a page built as a layout on a base class named PageBase.
        /// </summary>
        private static bool IsPageLike(Type type)
        {
            if (typeof(Page).IsAssignableFrom(type)) return true;
            for (var t = type; t != null; t = t.BaseType)
                if (t.Name == "PageBase") return true;
            return false;
        }

        private static bool HasHandler(TapGestureRecognizer recognizer)
        {
            return recognizer.Command != null || TappedField?.GetValue(recognizer) != null;
        }

        private static ScreenTarget GestureTarget(View view, bool input)
        {
            if (view == null || !input) return null;
            var recognizers = view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(HasHandler).ToList();
            if (recognizers.Count == 0) return null;
            var single = recognizers.Where(r => r.NumberOfTapsRequired == 1).ToList();
            return new ScreenTarget(view.IsEnabled, () =>
            {
                // When no recognizer needs a single tap, one tap fires the recognizers that need
                // two or more taps. On a device those fire only after their required number of
                // taps.
                foreach (var recognizer in single.Count > 0 ? single : recognizers) recognizer.SendTapped(view);
            });
        }

        /// <summary>
        /// A control with a public RaiseTapped(bool) method is tapped the way its renderer does it:
        /// AutoCheck checks it (a member of a CheckGroup) or toggles it, then RaiseTapped(false).
        /// </summary>
        private static ScreenTarget StateTarget(Element element, bool input, bool enabled)
        {
            var raiseTapped = element.GetType().GetMethod("RaiseTapped", new[] { typeof(bool) });
            if (raiseTapped == null || !input) return null;
            return new ScreenTarget(enabled, () =>
            {
                var type = element.GetType();
                var isChecked = type.GetProperty("IsChecked", typeof(bool));
                if (isChecked != null && type.GetProperty("AutoCheck")?.GetValue(element) is bool autoCheck && autoCheck)
                {
                    var inGroup = !string.IsNullOrWhiteSpace(type.GetProperty("CheckGroup")?.GetValue(element) as string);
                    isChecked.SetValue(element, inGroup || !(bool)isChecked.GetValue(element));
                }
                raiseTapped.Invoke(element, new object[] { false });
            });
        }

        /// <summary>
        /// Any other view with a bindable Command runs it with its CommandParameter.
        /// </summary>
        private static ScreenTarget CommandTarget(Element element, bool input, bool enabled)
        {
            var type = element.GetType();
            var commandProperty = type.GetField("CommandProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
            if (commandProperty == null || !input || !(element.GetValue(commandProperty) is ICommand command)) return null;
            var parameterProperty = type.GetField("CommandParameterProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
            return new ScreenTarget(enabled, () =>
            {
                var parameter = parameterProperty == null ? null : element.GetValue(parameterProperty);
                if (command.CanExecute(parameter)) command.Execute(parameter);
            });
        }

        private static ScreenTarget Target(bool input, bool enabled, Action tap)
        {
            return input ? new ScreenTarget(enabled, tap) : null;
        }

        private static ScreenTarget TypeTarget(bool input, bool enabled, Action<string> type)
        {
            return input ? new ScreenTarget(enabled, null, type) : null;
        }

        /// <summary>
        /// Typing focuses the field, replaces its text, presses the keyboard's done key, and leaves it.
        /// </summary>
        private static void TypeInto(InputView input, string value, Action done)
        {
            input.SetValue(IsFocusedKey, true);
            // The typed text replaces the field's text in one assignment, so TextChanged fires
            // once, from the old text to the new. Android's entry renderers instead add to the
            // existing text and set Text at each keystroke, raising TextChanged once per
            // character.
            input.Text = value;
            done();
            input.SetValue(IsFocusedKey, false);
        }

        /// <summary>
        /// Selects by item text (ignoring case), else by index from 0.
        /// </summary>
        private static void Select(Picker picker, string value)
        {
            var index = picker.Items.ToList().FindIndex(item => string.Equals(item?.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) index = number;
            if (index < 0 || index >= picker.Items.Count) throw new InputRejectedException($"no item \"{value}\" in the picker");
            picker.SelectedIndex = index;
        }

        private void Line(int depth, string text, ScreenTarget target = null)
        {
            _text.Append(' ', depth * 2);
            if (target != null)
            {
                _targets.Add(target);
                _text.Append('[').Append(_targets.Count).Append("] ");
            }
            _text.AppendLine(text);
        }

        private static string SourceName(ImageSource source)
        {
            switch (source)
            {
                case null:
                    return null;
                case FileImageSource file:
                    return string.IsNullOrEmpty(file.File) ? null : file.File;
                case UriImageSource uri:
                    return uri.Uri == null ? null : Path.GetFileName(uri.Uri.AbsolutePath) is string name && name.Length > 0 ? name : uri.Uri.ToString();
                case FontImageSource font:
                    return "glyph " + Quote(font.Glyph);
                default:
                    return "(" + source.GetType().Name + ")";
            }
        }

        private static string Transform(string text, TextTransform transform)
        {
            switch (transform)
            {
                case TextTransform.Uppercase:
                    return text?.ToUpperInvariant();
                case TextTransform.Lowercase:
                    return text?.ToLowerInvariant();
                default:
                    return text;
            }
        }

        private static string ValueOrPlaceholder(string value, string placeholder)
        {
            return string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(placeholder) ? "[" + placeholder + "]" : Quote(value);
        }

        private static string OnOff(bool on) => on ? "on" : "off";

        private static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\r", string.Empty).Replace("\n", "\\n") + "\"";
        }
    }
}
