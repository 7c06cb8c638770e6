/*
 * Chooses a menu row template from the entry's action: a thin line, a bold caption, or a caption
 * with a badge. The three templates are built once per selector instance and reused for every row.
 * Rows bind to properties named caption, badge and selectedcolor on their binding context.
 */
using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// Picks the menu row for an entry: action "-" a separator line, "#" a heading, anything else
    /// a command with its badge.
    /// </summary>
    public class MenuTemplateSelector : DataTemplateSelector
    {
        private DataTemplate separator = new DataTemplate(() =>
            new ViewCell { View = new BoxView { HeightRequest = 1, Color = AppColors.MenuText, Margin = new Thickness(10, 5) } });
        private DataTemplate heading = MenuDataTemplate(true);
        private DataTemplate command = MenuDataTemplate(false);

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Anything that is not a MenuItem, including null, gets a null template instead of an
            // exception.
            MenuItem m = item as MenuItem;
            if (m == null) return null;
            // The action must equal "-" or "#" exactly; any other value, null included, falls
            // through to the command row.
            if (m.action == "-") return separator;
            if (m.action == "#") return heading;
            return command;
        }

        static DataTemplate MenuDataTemplate(bool heading)
        {
            return new DataTemplate(() =>
            {
                StackLayout sl = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15, 10) };
                // The row background follows selectedcolor, so the highlight changes whenever the
                // bound item reports that property.
                sl.SetBinding(VisualElement.BackgroundColorProperty, "selectedcolor");

                Label label = new Label { TextColor = AppColors.MenuText, HorizontalOptions = LayoutOptions.FillAndExpand };
                // The same factory serves both kinds of row: a heading differs only by its bold
                // caption and by having no badge.
                label.FontAttributes = heading ? FontAttributes.Bold : FontAttributes.None;
                label.FontSize = Common.GetFontSize(typeof(Label));
                label.SetBinding(Label.TextProperty, "caption");
                Common.SetFont(label);
                sl.Children.Add(label);

                // Only command rows get a badge, bound to the entry's badge text.
                if (!heading)
                {
                    var badge = new Badge(20, 10, AppColors.BadgeColor);
                    badge.SetBinding(Badge.TextProperty, "badge");
                    sl.Children.Add(badge);
                }
                return new ViewCell { View = sl };
            });
        }
    }
}
