// Part of the platform stand-in: what a person sees and touches on the phone's screen. It reads the
// texts of the visible labels, buttons and list rows, and taps or types into a view as a finger would.
// List rows are made from the list's item template, as a renderer would make them.
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Host
{
    public static class Screen
    {
        /// <summary>Every tab, the mini-player and any modal page, with their texts.</summary>
        public static string Show(Application app)
        {
            List<string> lines = new List<string>();
            Page mainPage = app.MainPage;
            foreach (TabViewItem tab in Elements(mainPage, true).OfType<TabView>().First().TabItems)
            {
                lines.Add("== " + tab.Text + " ==");
                lines.AddRange(Texts(tab));
            }
            Expander player = Elements(mainPage).OfType<Expander>().First();
            lines.Add("== Mini-player" + (player.IsExpanded ? "" : " (collapsed)") + " ==");
            lines.AddRange(Texts(player.Header).Concat(Texts(player.Content)));
            foreach (Page modal in mainPage.Navigation.ModalStack)
            {
                lines.Add("== Modal page ==");
                lines.AddRange(Texts(modal));
            }
            return string.Join(System.Environment.NewLine, lines);
        }

        /// <summary>The texts below element (itself shown or not); a list row's texts share one line.</summary>
        public static IEnumerable<string> Texts(Element element)
        {
            foreach (Element child in Children(element))
            {
                if (child is ListView || child is ItemsView)
                {
                    foreach (View row in Rows(child))
                    {
                        yield return "  " + string.Join(" | ", Texts(row));
                    }
                    continue;
                }
                if (child is VisualElement visual && !visual.IsVisible)
                {
                    continue;
                }

                switch (child)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        yield return label.Text;
                        break;
                    case Button button:
                        yield return "[" + button.Text + "]";
                        break;
                    case ToolbarItem item:
                        yield return "[" + item.Text + "]";
                        break;
                    case Image image when image.Source is UriImageSource uri:
                        yield return "(" + uri.Uri + ")";
                        break;
                }
                foreach (string text in Texts(child))
                {
                    yield return text;
                }
            }
        }

        /// <summary>The rows of a ListView or CollectionView, made from its item template.</summary>
        public static IEnumerable<View> Rows(Element list)
        {
            if (list is ListView listView)
            {
                return listView.TemplatedItems.Select(cell => ((ViewCell)cell).View);
            }
            ItemsView itemsView = (ItemsView)list;
            return (itemsView.ItemsSource ?? new object[0]).Cast<object>().Select(item =>
            {
                View row = (View)itemsView.ItemTemplate.CreateContent();
                row.BindingContext = item;
                return row;
            }).ToList();
        }

        /// <summary>
        /// The first view on top (the newest modal page, else the main page) whose x:Name, ClassId or
        /// text is key, looked for among the shown views and the rows of shown lists.
        /// </summary>
        public static Element Find(Application app, string key)
        {
            Page top = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            return Elements(top).FirstOrDefault(element => element.StyleId == key || element.ClassId == key
                || (element as Label)?.Text == key || (element as Button)?.Text == key || (element as ToolbarItem)?.Text == key);
        }

        /// <summary>Taps the view as a finger would: a button, a menu item, a list row or a view with a tap gesture.</summary>
        public static void Tap(Element element)
        {
            for (Element target = element; target != null; target = target.Parent)
            {
                switch (target)
                {
                    case IButtonController button:
                        button.SendClicked();
                        return;
                    case ToolbarItem item:
                        ((IMenuItemController)item).Activate();
                        return;
                    case ViewCell cell when cell.Parent is ListView list:
                        list.NotifyRowTapped(list.TemplatedItems.IndexOf(cell), cell);
                        return;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap:
                        tap.Command?.Execute(tap.CommandParameter);
                        return;
                }
            }
        }

        /// <summary>Types text into an Entry or Editor, replacing what it held.</summary>
        public static void Type(Element element, string text) => ((InputView)element).Text = text;

        static IEnumerable<Element> Elements(Element element, bool hiddenToo = false)
        {
            foreach (Element child in Children(element))
            {
                if (child is ListView || child is ItemsView)
                {
                    foreach (Element inRow in Rows(child).SelectMany(row => Elements(row).Prepend(row)))
                    {
                        yield return inRow;
                    }
                }
                else if (hiddenToo || !(child is VisualElement visual) || visual.IsVisible)
                {
                    yield return child;
                    foreach (Element descendant in Elements(child, hiddenToo))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        static IEnumerable<Element> Children(Element element)
        {
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            return element is Page page ? page.ToolbarItems.Concat(children) : children;
        }
    }
}
