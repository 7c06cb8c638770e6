using Xamarin.Forms;

namespace TelroRel
{
    /// <summary>
    /// An image whose height follows the picture's aspect ratio at the width it is given.
    /// </summary>
    public class ImageFit : Image
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            if (size.Request.Width <= 0 || double.IsInfinity(widthConstraint))
                return size;
            return new SizeRequest(new Size(widthConstraint, widthConstraint * size.Request.Height / size.Request.Width));
        }
    }
}
