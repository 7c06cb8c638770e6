/*
 * Android renderer for ExtendedEditorControl. It gives the native text box at least five visible
 * lines and copies a non-empty Placeholder and its color into the native hint. It replaces the
 * native background with a rounded, black-outlined drawable while HasRoundedCorner is true. The
 * first background the control had is kept so it can be put back when the flag is switched off
 * later.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using TelroRel;
using TelroRel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TelroRel.ExtendedEditorControl), typeof(CustomEditorRenderer))]
namespace TelroRel.Droid
{
    public class CustomEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// The native background as it was before any border was applied; it is restored when
        /// HasRoundedCorner changes to false.
        /// </summary>
        Drawable originalBackground;
        /// <summary>
        /// Makes sure the background is captured once per renderer, so a later element change
        /// cannot overwrite it with the border drawable.
        /// </summary>
        bool initial = true;
        public CustomEditorRenderer(Context context)
          : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The capture happens before ApplyBorder below, so the saved value is still the
                // platform background and not the border.
                if (initial)
                {
                    originalBackground = Control.Background;
                    initial = false;
                }
                Control.SetMinLines(5);
            }

            if (e.NewElement != null)
            {
                // The cast assumes the renderer is only attached to ExtendedEditorControl, which
                // is the type it is exported for.
                var customControl = (ExtendedEditorControl)Element;
                if (customControl.HasRoundedCorner)
                {
                    ApplyBorder();
                }

                // With an empty or null Placeholder the existing native hint is left untouched.
                if (!string.IsNullOrEmpty(customControl.Placeholder))
                {
                    Control.Hint = customControl.Placeholder;
                    Control.SetHintTextColor(customControl.PlaceholderColor.ToAndroid());
                }

            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            var customControl = (ExtendedEditorControl)Element;
            // Only HasRoundedCorner is handled here; a true value draws the border again and
            // returns early.
            if (ExtendedEditorControl.HasRoundedCornerProperty.PropertyName == e.PropertyName)
            {
                if (customControl.HasRoundedCorner)
                {
                    ApplyBorder();
                    return;
                }

                Control.Background = originalBackground;
            }
        }

        private void ApplyBorder()
        {
            var border = new GradientDrawable();
            // Radius 10 and stroke width 2 are in raw pixels, because GradientDrawable takes pixel
            // values rather than density-independent units.
            border.SetCornerRadius(10.0f);
            border.SetStroke(2, Color.Black.ToAndroid());
            Control.Background = border;
        }
    }
}
