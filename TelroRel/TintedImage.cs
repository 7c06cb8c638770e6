using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// An image painted in TintColor by its renderer; Transparent (the default) means no tint.
    /// </summary>
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Transparent);

        public Color TintColor
        {
            get { return (Color)GetValue(TintColorProperty); }
            set { SetValue(TintColorProperty, value); }
        }
    }
}
