using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// An editor that its renderer draws with a rounded border when HasRoundedCorner is set.
    /// </summary>
    public class ExtendedEditorControl : Editor
    {
        public static readonly BindableProperty HasRoundedCornerProperty =
            BindableProperty.Create(nameof(HasRoundedCorner), typeof(bool), typeof(ExtendedEditorControl), false);

        public bool HasRoundedCorner
        {
            get { return (bool)GetValue(HasRoundedCornerProperty); }
            set { SetValue(HasRoundedCornerProperty, value); }
        }
    }
}
