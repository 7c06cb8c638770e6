// Stand-in of the app-icon badge plugin (not served here): keeps the count that the app sets, so the
// device stand-in can show it in its screen header.
using Plugin.Badge.Abstractions;

namespace Plugin.Badge.Abstractions
{
    public interface IBadge
    {
        void ClearBadge();
        void SetBadge(int badgeNumber);
    }
}

namespace Plugin.Badge
{
    public class CrossBadge : IBadge
    {
        public static IBadge Current { get; } = new CrossBadge();

        /// <summary>The number on the app icon; 0 is no badge.</summary>
        public int Count { get; private set; }

        public void ClearBadge()
        {
            Count = 0;
        }

        public void SetBadge(int badgeNumber)
        {
            Count = badgeNumber;
        }
    }
}
