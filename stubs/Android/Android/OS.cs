// Stand-in of Mono.Android's OS, system and graphics parts (Android.OS, Android.Net, Android.Provider,
// Android.Telephony, Android.Views, Android.Widget, Android.Graphics, Android.Graphics.Drawables):
// plain objects that keep what is set on them; nothing is drawn. The phone runs Android 13.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.OS
{
    public enum BuildVersionCodes { Froyo = 8, M = 23, N = 24, O = 26, S = 31, Tiramisu = 33 }

    public static class Build
    {
        /// <summary>
        /// Always API 33 here, whereas real Android reports the device's own level, so code paths
        /// for older versions never run.
        /// </summary>
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu; }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted", DirectoryDownloads = "Download";
        /// <summary>
        /// Always reports mounted, unlike Android, where the state follows the actual storage.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Application.ExternalStorage);
    }

    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public int Size => values.Count;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public ICollection<string> KeySet() => values.Keys.ToList();
        public object Get(string key) => values.TryGetValue(key, out var value) ? value : null;
        internal void Put(string key, object value) => values[key] = value;
    }

    public class PersistableBundle { }

    public class Handler { }
}

namespace Android.Net
{
    public class Uri
    {
        string text;
        public static Uri Parse(string uriString) => new Uri { text = uriString };
        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class CalendarContract
    {
        public const string ExtraEventBeginTime = "beginTime", ExtraEventEndTime = "endTime";

        public static class Events
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.calendar/events");
        }

        public static class EventsColumns
        {
            public const string Title = "title", Description = "description", EventLocation = "eventLocation", EventTimezone = "eventTimezone", EventEndTimezone = "eventEndTimezone";
        }
    }

    public static class ContactsContract
    {
        public static class Contacts
        {
            public const string ContentType = "vnd.android.cursor.dir/contact";
        }

        public static class Intents
        {
            public static class Insert
            {
                public const string Company = "company", Name = "name", Phone = "phone", SecondaryPhone = "secondary_phone", Email = "email", SecondaryEmail = "secondary_email";
            }
        }
    }
}

namespace Android.Telephony
{
    public enum PhoneType { None, Gsm }

    public class TelephonyManager
    {
        public static TelephonyManager FromContext(Context context) => new TelephonyManager();
        /// <summary>
        /// Always GSM, whereas Android reports the device's actual phone type, which can be None.
        /// </summary>
        public PhoneType PhoneType => PhoneType.Gsm;
    }
}

namespace Android.Views
{
    public class View(Context context)
    {
        public Context Context { get; } = context;
        public Drawable Background { get; set; }
    }

    public class ViewGroup(Context context) : View(context)
    {
        readonly List<View> children = new List<View>();
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => children[index];
        public void AddView(View child) => children.Add(child);
    }

    public class Window
    {
        public Color StatusBarColor { get; private set; }
        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }
}

namespace Android.Widget
{
    public enum Orientation { Horizontal, Vertical }

    public class LinearLayout(Context context) : ViewGroup(context)
    {
        public Orientation Orientation { get; set; }
    }

    public class TextView(Context context) : View(context)
    {
        public enum BufferType { Normal }

        public string Text { get; private set; }
        public (Typeface, TypefaceStyle) Typeface { get; private set; }
        public void SetText(string text, BufferType type) => Text = text;
        public void SetTypeface(Typeface typeface, TypefaceStyle style) => Typeface = (typeface, style);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) => Background = new Drawable();
        public string Hint { get; set; }
        public Color HintTextColor { get; private set; }
        public int MinLines { get; private set; }
        public void SetHintTextColor(Color color) => HintTextColor = color;
        public void SetMinLines(int minLines) => MinLines = minLines;
    }

    public class ImageView(Context context) : View(context)
    {
        public ColorFilter ColorFilter { get; private set; }
        public void SetColorFilter(ColorFilter filter) => ColorFilter = filter;
        public void ClearColorFilter() => ColorFilter = null;
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte R, byte G, byte B, byte A)
    {
        public override string ToString() => "#" + (A == 255 ? "" : A.ToString("X2")) + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
    }

    // A decoded picture: the resource or the bytes it came from.
    public record Bitmap(int ResourceId, byte[] Data);

    public static class BitmapFactory
    {
        /// <summary>
        /// Gives a Bitmap holding only the id, with no decoding, whereas Android decodes the
        /// resource into pixels.
        /// </summary>
        public static Bitmap DecodeResource(Resources res, int id) => new Bitmap(id, null);
        /// <summary>
        /// Any bytes give a Bitmap, whereas Android's decodeByteArray returns null when the data
        /// cannot be decoded.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => new Bitmap(0, data.Skip(offset).Take(length).ToArray());
    }

    public class ColorFilter { }

    public class PorterDuff
    {
        public enum Mode { SrcIn }
    }

    public class PorterDuffColorFilter(Color color, PorterDuff.Mode mode) : ColorFilter
    {
        public Color Color { get; } = color;
        public PorterDuff.Mode Mode { get; } = mode;
    }

    public class Typeface
    {
        public static Typeface Default { get; } = new Typeface();
    }

    public enum TypefaceStyle { Normal, Bold }
}

namespace Android.Graphics.Drawables
{
    public class Drawable { }

    public class GradientDrawable : Drawable
    {
        public float CornerRadius { get; private set; }
        public (int Width, Color Color) Stroke { get; private set; }
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, Color color) => Stroke = (width, color);
    }
}
