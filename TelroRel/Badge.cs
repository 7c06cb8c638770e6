/*
 * Draws a badge: a rounded coloured box with a centred label on top, both filling an
 * AbsoluteLayout. Its Text property drives three bindings. They set the label text, widen the
 * badge as the text grows, and hide it while the text is null or empty.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Rectangle = Xamarin.Forms.Rectangle;

namespace TelroRel
{
    class BadgeVisibleValueConverter : IValueConverter
    {
        /// <summary>
        /// Returns true only for a non-empty string; null and non-string values both give false,
        /// which hides the badge.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !String.IsNullOrEmpty(value as string);
        }

        /// <summary>
        /// Not used by the OneWay bindings set up in Badge.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class BadgeWidthConverter : IValueConverter
    {
        private readonly double baseWidth;
        private const double widthRatio = 0.33;

        public BadgeWidthConverter(double baseWidth)
        {
            this.baseWidth = baseWidth;
        }

        /// <summary>
        /// Each character after the first adds 33% of the base width. Example with base 20: "7"
        /// gives 20, and "123" gives 20 × (1 + 0.33 × 2) = 33.2. Empty, null and non-string values
        /// give the base.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string badgeText && badgeText.Length > 1)
            {
                // Every letter increases width by width ratio
                return baseWidth * (1 + (widthRatio * (badgeText.Length - 1)));
            }
            return baseWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class Badge : AbsoluteLayout
    {
        protected BoxView Box;
        protected Label Label;

        public static readonly BindableProperty TextProperty =
        BindableProperty.Create("Text", typeof(string), typeof(Badge), "", BindingMode.OneWay);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Badge(double size, double fontSize, Color color)
        {
            HeightRequest = size;
            WidthRequest = HeightRequest;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;

            Box = new BoxView();

            // Half the height as radius gives round ends; the width binding can then stretch the
            // box into a pill.
            Box.CornerRadius = HeightRequest / 2;
            Box.BackgroundColor = color;
            Children.Add(Box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Label = new Label
            {
                TextColor = AppColors.BadgeTextColor,
                FontSize = fontSize,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Uses this badge itself as the source, so no BindingContext is needed.
            Label.SetBinding(Label.TextProperty, new Binding("Text", BindingMode.OneWay, null, null, null, this));
            Children.Add(Label, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            // BadgeWidthConverter captures WidthRequest, still equal to size here, as its base. It
            // must be created before this binding takes over WidthRequest.
            SetBinding(WidthRequestProperty, new Binding("Text", BindingMode.OneWay,
                new BadgeWidthConverter(WidthRequest), null, null, this));
            SetBinding(IsVisibleProperty, new Binding("Text", BindingMode.OneWay,
                new BadgeVisibleValueConverter(), null, null, this));
        }
    }
}
