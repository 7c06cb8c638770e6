/*
 * Shows a row of tappable star images and mirrors the chosen rating into a given Entry as text.
 * The constructor fills stars up to the start value. Each tap stores the star number, writes it to
 * the Entry and refills the stars.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace TelroRel
{
    public class RatingBar : ContentView
    {
        private Image[] stars;
        private Entry hiddenField;

        public RatingBar(int sterne, Entry field, int value)
        {
            var stackLayout = new StackLayout();
            stackLayout.Orientation = StackOrientation.Horizontal;
            stackLayout.HorizontalOptions = LayoutOptions.Center;
            stackLayout.BackgroundColor = Color.White;

            hiddenField = field;

            stars = new Image[sterne];
            for (var i = 0; i < sterne; i++)
            {
                var star = new Image();
                star.WidthRequest = 25;
                star.HeightRequest = 25;
                // Each star gets its own command and the 1-based number i + 1, evaluated now, so
                // tapping the third star passes 3.
                star.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = ItemTappedCommand,
                    CommandParameter = i+1
                });
                stackLayout.Children.Add(star);

                stars[i] = star;
            }
            fillStar(value);

            Content = stackLayout;
        }

        private void fillStar(int wert)
        {
            // Star i (0-based) is filled when wert > i: wert 2 of 5 fills the first two. A value
            // of 0 or less leaves all stars empty, and any value above the count fills them all.
            for (var i = 0; i < stars.Length; i++)
            {
                stars[i].Source = wert > i ? "star_fill.png" : "star_empty.png";
            }
        }

        private static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(propertyName: "CommandParameter", returnType: typeof(object), declaringType: typeof(RatingBar));

        private ICommand ItemTappedCommand { get => new Command((obj) =>
        {
            CommandParameter = obj;
            hiddenField.Text = CommandParameter.ToString();
            fillStar((int)CommandParameter);
        }); }

        private object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }
    }
}
