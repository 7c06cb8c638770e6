/*
 * Shows a date as a small calendar card, with the day on top and a three-letter month name below.
 * It reacts to DateValue changes and expects a ten-character value with the month at positions 5–6
 * and the day from position 8. For any other length, it leaves the labels unchanged.
 */
using System;
using Xamarin.Forms;

namespace TelroRel
{
    public class DateFrame: Frame
    {
        public static BindableProperty DateValueProperty = BindableProperty.Create("DateValue", typeof(string), typeof(DateFrame), "");
        private Label labelTag;
        private Label labelMonat;
        /// <summary>
        /// Twelve three-letter month names in a row. Month m starts at index m × 3 − 3, so month 3
        /// gives Substring(6, 3) = "Mär".
        /// </summary>
        const string Monate = "JanFebMärAprMaiJunJulAugSepOktNovDez";
        public DateFrame()
        {
            BorderColor = Color.Gray;
            BackgroundColor = Color.White;
            Margin = new Thickness(10);
            Padding = 0;
            HasShadow = false;
            CornerRadius = 8;
            IsClippedToBounds = true;
            VerticalOptions = LayoutOptions.Start;

            StackLayout stackLayout = new StackLayout();
            stackLayout.Spacing = 0;

            labelTag = new Label { Margin = 0, Padding = 0, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, TextColor = Color.Black };
            stackLayout.Children.Add(labelTag);

            labelMonat = new Label { BackgroundColor = Color.FromHex("b00000"), TextColor = Color.White, Margin = 0, Padding = 0, HorizontalTextAlignment = TextAlignment.Center, FontSize = 12 };
            stackLayout.Children.Add(labelMonat);

            Content = stackLayout;
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "DateValue")
            {
                string wert = (string)GetValue(DateValueProperty);
                if (wert != null && wert.Length == 10)
                {
                    // Throws a FormatException if these two characters are not a number. The day
                    // is set before the month is checked, so an out-of-range month updates the day
                    // but keeps the old month text.
                    int monat = Convert.ToInt32(wert.Substring(5, 2));
                    labelTag.Text = wert.Substring(8);
                    if (monat >= 1 && monat <= 12)
                    {
                        labelMonat.Text = Monate.Substring(monat * 3 - 3, 3);
                    }
                }
            }
        }
    }
}
