// Stand-in for Xamarin.CommunityToolkit (not served here), under the toolkit's XAML namespace, with
// only what MainPage.xaml sets. TabView shows a strip with one button per item and the content of
// the item whose button was tapped; Expander shows or hides its content when its header is tapped;
// CornerRadiusEffect only holds its value, as there is no renderer to round corners.
using System.Collections.ObjectModel;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement { Top, Bottom }

    public enum ExpandDirection { Down, Up }

    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        readonly Grid contentArea = new Grid();
        readonly StackLayout tabStrip = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly StackLayout layout = new StackLayout { Spacing = 0 };

        public TabView()
        {
            contentArea.VerticalOptions = LayoutOptions.FillAndExpand;
            layout.Children.Add(tabStrip);
            layout.Children.Add(contentArea);
            Content = layout;
            TabItems.CollectionChanged += (sender, e) =>
            {
                foreach (TabViewItem item in e.NewItems)
                {
                    AddTab(item);
                }
            };
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        public TabStripPlacement TabStripPlacement
        {
            get => layout.Children[0] == tabStrip ? TabStripPlacement.Top : TabStripPlacement.Bottom;
            set => layout.RaiseChild(value == TabStripPlacement.Bottom ? (View)tabStrip : contentArea);
        }

        public Color TabStripBackgroundColor { get => tabStrip.BackgroundColor; set => tabStrip.BackgroundColor = value; }

        public double TabStripHeight { get => tabStrip.HeightRequest; set => tabStrip.HeightRequest = value; }

        public Color TabIndicatorColor { get; set; }

        void AddTab(TabViewItem item)
        {
            Button button = new Button { Text = item.Text, ImageSource = item.Icon, FontSize = item.FontSize, BackgroundColor = Color.Transparent };
            button.Clicked += (sender, e) => Select(item);
            tabStrip.Children.Add(button);
            contentArea.Children.Add(item);
            Select(TabItems[0]);
        }

        void Select(TabViewItem selected)
        {
            for (int i = 0; i < TabItems.Count; i++)
            {
                TabViewItem item = TabItems[i];
                Button button = (Button)tabStrip.Children[i];
                item.IsVisible = item == selected;
                button.TextColor = item == selected ? item.TextColorSelected : item.TextColor;
                // The selected tab's button gets a border in TabIndicatorColor; the toolkit's
                // TabView instead draws a separate indicator line for the selected tab.
                button.BorderColor = item == selected ? TabIndicatorColor : Color.Transparent;
            }
        }
    }

    public class TabViewItem : ContentView
    {
        public ImageSource Icon { get; set; }
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public Color TextColorSelected { get; set; }
        public double FontSize { get; set; }
    }

    [ContentProperty(nameof(Content))]
    public class Expander : StackLayout
    {
        /// <summary>
        /// Setting IsExpanded only shows or hides the content at once; the toolkit's Expander
        /// animates it open and shut.
        /// </summary>
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
            propertyChanged: (bindable, oldValue, newValue) => ((Expander)bindable).Content.IsVisible = (bool)newValue);

        View header;
        View content;

        public Expander()
        {
            Spacing = 0;
        }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        public ExpandDirection Direction { get; set; }

        public View Header
        {
            get => header;
            set
            {
                header = value;
                header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) });
                Children.Insert(Direction == ExpandDirection.Up ? Children.Count : 0, header);
            }
        }

        public View Content
        {
            get => content;
            set
            {
                content = value;
                content.IsVisible = IsExpanded;
                Children.Insert(Direction == ExpandDirection.Up ? 0 : Children.Count, content);
            }
        }
    }
}

namespace Xamarin.CommunityToolkit.Effects
{
    public static class CornerRadiusEffect
    {
        /// <summary>
        /// This stub only stores the value. The toolkit's CornerRadiusEffect rounds the view's
        /// corners on each platform, so views keep square corners here.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject view) => (CornerRadius)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, CornerRadius value) => view.SetValue(CornerRadiusProperty, value);
    }
}
