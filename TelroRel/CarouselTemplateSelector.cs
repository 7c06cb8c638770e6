/*
 * Supplies carousel item views from a list of ListItem objects, choosing one of five layouts per
 * item. The constructor builds every DataTemplate once, capturing the shared tap command and card
 * height; each template's factory lambda then builds a fresh view tree per item. OnSelectTemplate
 * picks the layout from the item's caption, extra2, details and icon values. Every layout binds
 * its tap recognizer's parameter to the item's "id", so the shared command can tell which item was
 * tapped.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TelroRel
{
    public class CarouselTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Cached templates, built once in the constructor and returned by reference from
        /// OnSelectTemplate for every matching item.
        /// </summary>
        private DataTemplate std;
        private DataTemplate icon;
        private DataTemplate bild;
        private DataTemplate bildtext;
        private DataTemplate image;

        public CarouselTemplateSelector(ICommand command, int height)
        {
            std = StdCarouselDataTemplate(command, height);
            icon = IconCarouselDataTemplate(command, height);
            bild = BildCarouselDataTemplate(command, height);
            // Same builder as bild, but with detailsFlag set, so the picture shrinks by 30 units
            // to make room for a details label under it.
            bildtext = BildCarouselDataTemplate(command, height, true);
            image = ImageCarouselDataTemplate(command, height);
        }
        /// <summary>
        /// Checks run in a fixed order, so earlier cases win: an item whose caption or extra2 is
        /// "IMAGE" gets the image layout even if it also has an icon. A "BILD" caption gets
        /// bildtext only when details is non-empty, otherwise bild. Any other item with a non-empty
        /// icon gets the icon layout, and everything else the text-only std layout.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            ListItem l = item as ListItem;
            // An item that is null or not a ListItem gets no template.
            if (l == null) return null;
            if (l.caption  == "IMAGE" || l.extra2 == "IMAGE")
            {
                return image;
            }
            else if (l.caption == "BILD" && !string.IsNullOrEmpty(l.details))
            {
                return bildtext;
            }
            else if (l.caption == "BILD")
            {
                return bild;
            }
            else if (!string.IsNullOrEmpty(l.icon))
            {
                return icon;
            }
            else
                return std;
        }
        
        /// <summary>
        /// Text-only card: caption in the top row and details in the bottom row of a single-column
        /// grid. The grid sits in a ScrollView inside a rounded white Frame whose height is fixed
        /// to the constructor's height, so long details scroll inside the card instead of growing
        /// it.
        /// </summary>
        DataTemplate StdCarouselDataTemplate(ICommand command,int height)
        {

            return new DataTemplate(() =>
            {
                Grid grid = new Grid();

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                Label caption = new Label();
                // The caption is bolded only when Config.Font is empty; otherwise it is left to
                // Common.SetFont below.
                if (Config.Font == "")
                {
                    caption.FontAttributes = FontAttributes.Bold;
                }
                caption.VerticalOptions = LayoutOptions.Start;
                caption.Margin = new Thickness(0, 6, 0, 0);
                caption.SetBinding(Label.TextProperty, "caption");
                caption.SetBinding(Label.TextColorProperty, "captioncolor");
                Common.SetFont(caption);

                Label description = new Label { FontSize = 12 };
                description.VerticalOptions = LayoutOptions.StartAndExpand;
                description.Margin = new Thickness(0, 0, 0, 6);
                description.SetBinding(Label.TextProperty, "details");
                description.SetBinding(Label.TextColorProperty, "detailscolor");
                Common.SetFont(description);
                grid.Children.Add(caption, 0, 0);
                grid.Children.Add(description, 0, 1);

                // The item's "selectedcolor" is bound to the grid, not the frame, so it paints
                // over the frame's white background inside the padding.
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("selectedcolor"));
                ScrollView sv = new ScrollView();
                sv.Content = grid;
                Frame f = new Frame
                {
                    BorderColor = Color.Gray,
                    BackgroundColor = Color.White,
                    Padding = 10,
                    Margin = 8,
                    HasShadow = true,
                    CornerRadius = 20,
                    HeightRequest = height,
                    Content = sv,
                    
                };

                // The tap recognizer sits on the inner grid, so only taps on the grid's area
                // inside the frame padding raise the command, with the item's id as its parameter.
                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                grid.GestureRecognizers.Add(tgr);

                // The frame is wrapped in a StackLayout, which is the root view the template
                // returns.
                StackLayout sl = new StackLayout();
                sl.Children.Add(f);
                return sl;
            });
        }
        /// <summary>
        /// Same card as the std layout, plus a 100-unit-wide first column holding a tinted icon
        /// that spans both rows beside the caption and details.
        /// </summary>
        DataTemplate IconCarouselDataTemplate(ICommand command,int height)
        {

            return new DataTemplate(() =>
            {
                Grid grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                Label caption = new Label();
                if (Config.Font == "")
                {
                    caption.FontAttributes = FontAttributes.Bold;
                }
                caption.VerticalOptions = LayoutOptions.Start;
                caption.Margin = new Thickness(0, 6,  0, 0);
                caption.SetBinding(Label.TextProperty, "caption");
                caption.SetBinding(Label.TextColorProperty, "captioncolor");
                Common.SetFont(caption);

                Label description = new Label { FontSize = 12 };
                description.VerticalOptions = LayoutOptions.StartAndExpand;
                description.Margin = new Thickness(0, 0, 0, 6);
                description.SetBinding(Label.TextProperty, "details");
                description.SetBinding(Label.TextColorProperty, "detailscolor");
                Common.SetFont(description);

                TintedImage icon = new TintedImage();
                icon.Margin = new Thickness(7, 6, 15, 6);
                icon.Aspect = Aspect.AspectFit;
                icon.MinimumWidthRequest = 30;
                icon.WidthRequest = 30;
                icon.MinimumHeightRequest = 40;
                icon.HeightRequest = 50;
                icon.VerticalOptions = LayoutOptions.Start;
                // The icon's source and tint come from the item's "icon" and "tintcolor" values.
                icon.SetBinding(Image.SourceProperty, "icon");
                icon.SetBinding(TintedImage.TintColorProperty, "tintcolor");

                grid.Children.Add(icon, 0, 0);
                grid.Children.Add(caption, 1, 0);
                grid.Children.Add(description, 1, 1);
                // Spanning two rows keeps the icon beside both the caption and the details instead
                // of leaving an empty cell under it.
                Grid.SetRowSpan(icon, 2);
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("selectedcolor"));

                ScrollView sv = new ScrollView();
                sv.Content = grid;
                Frame f = new Frame
                {
                    BorderColor = Color.Gray,
                    BackgroundColor = Color.White,
                    Padding = 10,
                    Margin = 8,
                    HasShadow = true,
                    CornerRadius = 20,
                    HeightRequest = height,
                    Content = sv,

                };

                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                grid.GestureRecognizers.Add(tgr);
                StackLayout sl = new StackLayout();
                sl.Children.Add(f);
                return sl;
            });
        }

        /// <summary>
        /// Picture card: a tinted image inside a rounded frame, optionally followed by a centered
        /// details label when detailsFlag is true. The constructor calls it twice to build both the
        /// bild and bildtext templates.
        /// </summary>
        DataTemplate BildCarouselDataTemplate(ICommand command, int height, bool detailsFlag=false)
        {

            return new DataTemplate(() =>
            {
                TintedImage icon = new TintedImage();
                icon.Margin = new Thickness(0, 0, 0, 0);
                icon.Aspect = Aspect.AspectFit;
                icon.MinimumWidthRequest = 30;
                // The picture height is taken from the card height. The 32 equals the frame's
                // 8-unit margin plus 8-unit padding, top and bottom. The 30 is the label's height
                // request, and tall cards lose a further 20. For example, height 250 with details
                // gives 250-32-30-20 = 168; height 150 without details gives 150-32 = 118. A
                // height under 32 gives a negative request.
                icon.HeightRequest = height - 32 - (detailsFlag ? 30 : 0) - (height > 200 ? 20 : 0);
                icon.VerticalOptions = LayoutOptions.Start;
                icon.SetBinding(Image.SourceProperty, "icon");
                icon.SetBinding(TintedImage.TintColorProperty, "tintcolor");
                Frame f = new Frame();
                if (detailsFlag)
                {
                    Label description = new Label { FontSize = 12 };
                    description.VerticalOptions = LayoutOptions.FillAndExpand;
                    description.HorizontalTextAlignment = TextAlignment.Center;
                    description.Margin = new Thickness(0, 0, 0, 0);
                    // The fixed 30-unit label height matches the 30 units taken off the picture
                    // height above.
                    description.HeightRequest = 30;

                    description.SetBinding(Label.TextProperty, "details");
                    description.SetBinding(Label.TextColorProperty, "detailscolor");
                    Common.SetFont(description);
                    StackLayout sl = new StackLayout();
                    sl.Children.Add(icon);
                    sl.Children.Add(description);
                    f.Content = sl;
                }
                else f.Content = icon;
                f.BorderColor = Color.Gray;
                f.BackgroundColor = Color.White;
                f.Margin = 8;
                f.Padding = 8;
                // Unlike the text layouts, this frame has no shadow and no ScrollView, and the tap
                // recognizer is attached to the frame itself.
                f.HasShadow = false;
                f.CornerRadius = 20;
                f.HeightRequest = height;
                f.VerticalOptions = LayoutOptions.Fill;

                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                f.GestureRecognizers.Add(tgr);

                StackLayout sl2 = new StackLayout();
                sl2.Children.Add(f);
                return sl2;
            });
        }

        /// <summary>
        /// Bare image layout with no frame or text: the tinted picture is given the full card
        /// height, and the tap recognizer is attached directly to it.
        /// </summary>
        DataTemplate ImageCarouselDataTemplate(ICommand command, int height)
        {

            return new DataTemplate(() =>
            {
                TintedImage icon = new TintedImage();
                icon.Margin = new Thickness(0, 0, 0, 0);
                icon.Aspect = Aspect.AspectFit;
                icon.MinimumWidthRequest = 30;
                icon.HeightRequest = height;
                icon.VerticalOptions = LayoutOptions.Start;
                icon.SetBinding(Image.SourceProperty, "icon");
                icon.SetBinding(TintedImage.TintColorProperty, "tintcolor");

                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                icon.GestureRecognizers.Add(tgr);
                StackLayout sl = new StackLayout();
                sl.Children.Add(icon);
                return sl;
            });
        }


    }
}
