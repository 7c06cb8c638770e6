/*
 * Image renderer for TintedImage that colors the picture with TintColor through a SrcIn color
 * filter, which keeps the image's alpha shape and replaces its colors. The tint is applied when
 * the element is attached and again whenever TintColor or Source changes. A tint equal to
 * Color.Transparent removes any filter instead.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using TelroRel;
using TelroRel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TintedImage), typeof(TintedImageRenderer))]
namespace TelroRel.Droid
{
    public class TintedImageRenderer : ImageRenderer
    {
        public TintedImageRenderer(Context context)
          : base(context)
        {
        }

        /// <summary>
        /// Empty; MainActivity.OnCreate calls it during start-up.
        /// </summary>
        public static void Init()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            SetTint();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Other property changes leave the current filter untouched.
            if (e.PropertyName == TintedImage.TintColorProperty.PropertyName || e.PropertyName == Image.SourceProperty.PropertyName)
            {
                SetTint();
            }
        }

        private void SetTint()
        {
            // Either can be null before the native view exists or after the element is detached,
            // and then nothing is done.
            if (Control == null || Element == null)
            {
                return;
            }
            var tintedImage = (TintedImage)Element;
            // Only a color equal to Color.Transparent means no tint; the filter is cleared only if
            // one is set.
            if (tintedImage.TintColor.Equals(Xamarin.Forms.Color.Transparent))
            {
                if (Control.ColorFilter != null)
                {
                    Control.ClearColorFilter();
                }
                return;
            }
            var colorFilter = new PorterDuffColorFilter(tintedImage.TintColor.ToAndroid(), PorterDuff.Mode.SrcIn);
            Control.SetColorFilter(colorFilter);
        }
    }
}
