// The project's images and icon. No image file is in the repository: every property is a plain
// placeholder square of one colour and the usual size (16x16), so that image-only buttons can be
// seen, the logo a blank 160x160; a new object on each read as with generated resources.
namespace Norlania.Properties
{
    internal class Resources
    {
        /// <summary>
        /// Every member spells out global::System because the class has properties named System and
        /// Console, which would otherwise capture a bare System.Drawing inside it. The caller owns
        /// the returned bitmap; the Graphics used to fill it is disposed at once.
        /// </summary>
        private static global::System.Drawing.Bitmap Blank(int size)
        {
            global::System.Drawing.Bitmap b = new global::System.Drawing.Bitmap(size, size);
            using (global::System.Drawing.Graphics g = global::System.Drawing.Graphics.FromImage(b))
                g.Clear(global::System.Drawing.Color.SteelBlue);
            return b;
        }

        internal static global::System.Drawing.Icon NorlaniaV3_Icon
        {
            // The 16x16 bitmap is turned into a native icon handle with GetHicon, which
            // Icon.FromHandle then wraps.
            get { return global::System.Drawing.Icon.FromHandle(Blank(16).GetHicon()); }
        }

        /// <summary>
        /// Not cleared, so unlike every other image here it has no SteelBlue fill.
        /// </summary>
        internal static global::System.Drawing.Bitmap Norlania_160x160 { get { return new global::System.Drawing.Bitmap(160, 160); } }

        /// <summary>
        /// Every image property below builds a fresh bitmap through Blank on each read, so two
        /// reads never return the same object and each caller disposes what it keeps.
        /// </summary>
        internal static global::System.Drawing.Bitmap Add { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Chip { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Clear { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Console { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Copy { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Cross3 { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap CsvFile { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Cursor_small { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap DataView { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap DataView2 { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Download { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap EventList { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap FaultList { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Flag { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap GenList { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap GoDown { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap GoUp { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Info { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Key { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap List { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Lock { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Logger1 { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap MultiWin { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Network { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap NotDefault { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Open { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Parameters { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Pdf { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Play { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Preferences { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap ProcDataMap { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Refresh2 { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Rtc { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Save { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Search { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Service { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Settings { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap SmallKo { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap SmallOk { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Sort { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Stop { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap System { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Tools { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap User { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Warning { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap Write { get { return Blank(16); } }
        /// <summary>
        /// The fieldbus images share the same 16x16 size as the toolbar images above.
        /// </summary>
        internal static global::System.Drawing.Bitmap fbs_canopen { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap fbs_ethercat { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap fbs_ethernet_ip { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap fbs_powerlink { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap fbs_profibus { get { return Blank(16); } }
        internal static global::System.Drawing.Bitmap fbs_profinet { get { return Blank(16); } }
        /// <summary>
        /// hil is the last image; all of them come out identical, so nothing can be told apart by
        /// looking at the bitmap.
        /// </summary>
        internal static global::System.Drawing.Bitmap hil { get { return Blank(16); } }
    }
}
