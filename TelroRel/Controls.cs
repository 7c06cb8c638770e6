/*
 * Builds commonly used controls and applies the AppColors palette, fonts and accessibility
 * settings to them. Each factory reads colours at creation time, so later palette changes do not
 * reach controls already built. GetCheckbox also registers its switch in the page's postFields
 * under the given name.
 */
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelroRel
{
    public class Controls
    {

        public static NavigationPage CreateNavigationPage(Page page, bool noheader = false)
        {
            NavigationPage result = new NavigationPage(page);
            if (noheader)
            {
                NavigationPage.SetHasNavigationBar(result, false);
            }
            result.BackgroundColor = AppColors.Back;
            result.BarBackgroundColor = AppColors.TitleBack;
            result.BarTextColor = AppColors.TitleText;

            return result;
        }

        public static WebView GetWebView(ControlItem ctl = null)
        {
            // Without a control item the height is 2000; otherwise it comes from
            // ctl.GetConfigHeight, which is given 2000.
            WebView result = new WebView { BackgroundColor = AppColors.Back, WidthRequest = 1000, HeightRequest = (ctl==null)?2000:ctl.GetConfigHeight(2000), VerticalOptions = LayoutOptions.FillAndExpand };
            // Intercepts mailto: and tel: links so they open the mail composer or the dialer
            // instead of loading in the view. The prefix test is case-insensitive, and other URLs
            // load normally.
            result.Navigating += (sender, e) =>
                {
                    if (e.Url.ToLower().StartsWith("mailto:"))
                    {
                        var subject = "";
                        var body = "";
                        // Substring(7) drops the seven characters of "mailto:". What follows, up to
                        // the parameters after '?', is passed on as the recipient.
                        string[] recipients = new[] { e.Url.Substring(7).Split('?')[0] };

                        Xamarin.Essentials.Email.ComposeAsync(subject, body, recipients);

                        e.Cancel = true; // Abbrechen.
                    }
                    else if (e.Url.ToLower().StartsWith("tel:"))
                    {
                        // Substring(4) drops "tel:", so "tel:12345" dials "12345".
                        PhoneDialer.Open(e.Url.Substring(4));
                        e.Cancel = true; // Abbrechen.
                    }
                };


            return result;
        }

        public static Label GetLabel(string text = null, bool setStandard = false, bool center = false, ControlItem ctl = null)
        {
            Label result = new Label();

            if (text != null)
            {
                result.Text = text;
            }

            // setStandard takes precedence: a configured "margin" on the control item is applied
            // only when setStandard is false. On iOS, setStandard also sets bold text and a
            // top-left margin of 10.
            if (setStandard)
            {
                result.FontAttributes = Common.iOS ? FontAttributes.Bold : FontAttributes.None;
            }
            if (setStandard)
            {
                result.Margin = new Thickness(Common.iOS ? 10 : 0, Common.iOS ? 10 : 0, 0, 0);
            }
            else if (ctl != null && ctl.HasConfig("margin"))
            {
                result.Margin = ctl.GetConfigThickness("margin");
            }


            if (center)
            {
                result.HorizontalOptions = LayoutOptions.Center;
            }
            result.FontSize = Common.GetFontSize(typeof(Label));
            result.TextColor = LayoutPage.GetItemColor(ctl, AppColors.LabelText);
            result.BackgroundColor = LayoutPage.GetItemColor(ctl, AppColors.Back, 1);
            Common.SetFont(result);

            // The help text is taken from the label's text at this point; setting Text later does
            // not update it.
            Xamarin.Forms.AutomationProperties.SetIsInAccessibleTree(result, true);
            Xamarin.Forms.AutomationProperties.SetHelpText(result, result.Text);
            return result;
        }

        /// <summary>
        /// Unlike GetLabel, it wraps words, centres the text, uses a 3-unit margin and takes its
        /// colours straight from AppColors without a control item.
        /// </summary>
        public static Label GetLabelCenter(string text)
        {
            Label result = new Label { LineBreakMode = LineBreakMode.WordWrap };
            result.Margin = new Thickness(3);
            result.Text = text;
            result.HorizontalTextAlignment = TextAlignment.Center;
            result.TextColor = AppColors.Text;
            result.BackgroundColor = AppColors.Back;
            Common.SetFont(result);
            return result;
        }

        /// <summary>
        /// Lays the caption and a Switch side by side, with the caption expanding to push the
        /// switch right, and registers the switch in layout.postFields under name.
        /// </summary>
        public static StackLayout GetCheckbox(LayoutPage layout, string name, string caption, bool value)
        {
            StackLayout result = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.FillAndExpand };
            Label label = GetLabel(caption);
            result.Children.Add(label);
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            Switch chk = new Switch { IsToggled = value };
            layout.postFields.Add(name, chk);
            result.Children.Add(chk);

            return result;
        }
    }
}
