// Stand-in for MahApps.Metro's hamburger menu item classes: plain data classes, called members only.
namespace MahApps.Metro.Controls
{
    public class HamburgerMenuItem
    {
        public string Label { get; set; }
        public object Tag { get; set; }
        public object ToolTip { get; set; }
    }

    public class HamburgerMenuGlyphItem : HamburgerMenuItem
    {
        public string Glyph { get; set; }
    }

    public class HamburgerMenuImageItem : HamburgerMenuItem
    {
    }
}
