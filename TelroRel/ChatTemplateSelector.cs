/*
 * Supplies chat list cells for ChatItem objects, choosing a layout by the item's one-letter Typ.
 * Each template is built once in the constructor, and its lambda creates a fresh ViewCell per
 * item. Message and image cells pass the item's "id" to the shared command when tapped. The button
 * cell instead binds its command to the item's own "Command" value.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TelroRel
{
    public class ChatTemplateSelector : DataTemplateSelector
    {
        private DataTemplate center;
        private DataTemplate left;
        private DataTemplate right;
        private DataTemplate image;
        private DataTemplate button;

        public ChatTemplateSelector(ICommand command)
        {
            center = CenterDataTemplate();
            // A left message gets 10 units of space on its left and 60 on its right, so it hugs
            // the left edge; the right message swaps the two values.
            left = MessageDataTemplate(10, 60, command);
            right = MessageDataTemplate(60, 10, command);
            image = ImageDataTemplate(command);
            button = ButtonDataTemplate();
        }
        /// <summary>
        /// Typ "l", "r", "i" and "b" map to left, right, image and button; any other value, null
        /// included, falls through to the center layout. A non-ChatItem gets no template.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            ChatItem l = item as ChatItem;
            if (l == null) return null;
            if (l.Typ == "l") return left;
            if (l.Typ == "r") return right;
            if (l.Typ == "i") return image;
            if (l.Typ == "b") return button;
            return center;
        }


        /// <summary>
        /// Single-label message cell: the whole label is tappable, and its 10-unit padding is set
        /// only when Common.iOS is false.
        /// </summary>
        DataTemplate MessageDataTemplateALT(int left, int right, ICommand command)
        {
            return new DataTemplate(() =>
            {
                Label label = new Label();
                label.SetBinding(Label.FormattedTextProperty, "Text");
                label.SetBinding(VisualElement.BackgroundColorProperty, "Color");
                label.Margin = new Thickness(left, 10, right, 10);

                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                label.GestureRecognizers.Add(tgr);
                if (!Common.iOS)
                {
                    label.Padding = new Thickness(10, 10, 10, 10);
                }
                return new ViewCell
                {
                    View = label
                };
            });
        }

        /// <summary>
        /// Message cell stacking the formatted text label above a small forward image. Only the
        /// image carries the tap recognizer, so tapping the text itself does not run the command.
        /// The left and right margins are repeated on the image so it lines up with the bubble, and
        /// the 10-unit bottom gap moves from the label to the image.
        /// </summary>
        DataTemplate MessageDataTemplate(int left, int right, ICommand command)
        {
            return new DataTemplate(() =>
            {
                StackLayout sl = new StackLayout();
                sl.Orientation = StackOrientation.Vertical;
                Label label = new Label();
                label.SetBinding(Label.FormattedTextProperty, "Text");
                label.SetBinding(VisualElement.BackgroundColorProperty, "Color");
                label.Margin = new Thickness(left, 10, right, 0);
                label.Padding = new Thickness(10, 10, 10, 10);
                // The font size comes from Common.GetFontSize for Label with argument 0, instead
                // of a literal.
                label.FontSize = Common.GetFontSize(typeof(Label), 0);
                sl.Children.Add(label);
                Image weiter = new Image();
                weiter.Source = "sf_foreward.png";
                weiter.HeightRequest = 20;
                weiter.Margin = new Thickness(left, 0, right, 10);
                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                weiter.GestureRecognizers.Add(tgr);
                sl.Children.Add(weiter);

                return new ViewCell
                {
                    View = sl
                };
            });
        }

        /// <summary>
        /// Centered text cell with no tap handling, used for every Typ not matched above.
        /// </summary>
        DataTemplate CenterDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Label label = new Label();
                label.SetBinding(Label.FormattedTextProperty, "Text");
                label.SetBinding(VisualElement.BackgroundColorProperty, "Color");
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.Margin = new Thickness(10, 0, 10, 0);

                return new ViewCell
                {
                    View = label
                };
            });
        }

        /// <summary>
        /// Image cell fixed at 250 units high, with its source bound to the item's "ImgSrc";
        /// tapping sends the item's id to the shared command.
        /// </summary>
        DataTemplate ImageDataTemplate(ICommand command)
        {
            return new DataTemplate(() =>
            {
                Image image = new Image();
                image.Margin = new Thickness(10, 0, 10, 0);
                image.Aspect = Aspect.AspectFit;
                image.SetBinding(Image.SourceProperty, "ImgSrc");
                image.MinimumHeightRequest = 250;
                image.HeightRequest = 250;
                TapGestureRecognizer tgr = new TapGestureRecognizer()
                {
                    Command = command
                };
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty, "id");
                image.GestureRecognizers.Add(tgr);

                return new ViewCell
                {
                    View = image
                };
            });
        }

        /// <summary>
        /// Button cell whose text and command both come from the item ("ButtonText" and "Command"),
        /// so the constructor's command is not used here.
        /// </summary>
        DataTemplate ButtonDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Button button = new Button();
                button.Margin = new Thickness(10, 10, 10, 10);
                button.SetBinding(Button.TextProperty, "ButtonText");
                button.SetBinding(Button.CommandProperty, "Command");


                return new ViewCell
                {
                    View = button
                };
            });
        }
    }
}
