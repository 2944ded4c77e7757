// TweenColorThemes.cs — 58 color themes for Tweener
// Each theme is 5 colors stored as uint RGB (0xRRGGBB).

namespace Tweener
{
    /// <summary>
    /// Static data for the 58 color tween themes.
    /// </summary>
    public static partial class TweenColorThemes
    {
        /// <summary>
        /// Number of themes, matching the 58 entries in Themes, so valid theme indexes run from 0
        /// to 57. Nothing in this class ties the constant to Themes.Length, so adding or removing a
        /// theme means changing this value by hand; otherwise an index below Count could fall
        /// outside the array, or the last themes could never be reached. Because this is a const,
        /// its value is copied into any compiled code that reads it, and an assembly built against
        /// an older value keeps that value until it is rebuilt. Each theme has five colors packed
        /// as 0xRRGGBB in the low 24 bits, with the top byte always zero. For example, 0xF56217
        /// gives red (c &gt;&gt; 16) &amp; 0xFF = 0xF5 = 245, green (c &gt;&gt; 8) &amp; 0xFF =
        /// 0x62 = 98 and blue c &amp; 0xFF = 0x17 = 23. The entries are not all distinct: some
        /// themes repeat a color within their five slots, and a few colors appear in several
        /// themes. Some entries carry no name in their heading comment, so a theme is identified
        /// only by its index.
        /// </summary>
        public const int Count = 58;

        /// <summary>
        /// Each inner array has exactly 5 colors in packed RGB (0xRRGGBB) format.
        /// </summary>
        public static readonly uint[][] Themes = new uint[][]
        {
            // 0: Coney Island Sunset
            new uint[] { 0x2CE8F5, 0xFFFFFF, 0x0B486B, 0xF56217, 0xF8C538 },
            // 1: Brick Red
            new uint[] { 0xAF4425, 0xFFFAD5, 0x662E1C, 0xAF001A, 0xEB6841 },
            // 2: Royal Blue
            new uint[] { 0x649AAC, 0xFFFFFF, 0x000066, 0x7AABB7, 0x331199 },
            // 3: Toxic Waste
            new uint[] { 0x9BF316, 0xFFFFFF, 0x3E606F, 0x28F5A8, 0x000000 },
            // 4: Mars
            new uint[] { 0xCC333F, 0xFFFFFF, 0x3A3335, 0x00A0B0, 0x610345 },
            // 5: Mustard
            new uint[] { 0x4A8732, 0xFFFFFF, 0x330036, 0xFFC200, 0x256928 },
            // 6: Lipstick
            new uint[] { 0x9C0C38, 0xFFFFFF, 0x670A34, 0xFF92B3, 0x640B37 },
            // 7: Electric Blue
            new uint[] { 0x15657D, 0xFFFFFF, 0x000E49, 0xD4C498, 0x04019E },
            // 8: Purple
            new uint[] { 0x340360, 0xFFFFFF, 0x962A7A, 0x7D3D9E, 0xB93B83 },
            // 9: Black Gold
            new uint[] { 0xFFD700, 0x000000, 0x000000, 0xDACC39, 0x000000 },
            // 10: Autumn
            new uint[] { 0xAD5F47, 0xFFFFFF, 0x1A0D06, 0xFF6F00, 0x79410F },
            // 11: Creepy Woods
            new uint[] { 0x7C0A07, 0xFFFFFF, 0x021B12, 0x86AA59, 0x151F05 },
            // 12: Peaches n' Cream
            new uint[] { 0xD9C7B0, 0xFFFFFF, 0xD0423C, 0xFF781F, 0xFFB869 },
            // 13: On the Rocks
            new uint[] { 0xFFFFFF, 0xA1FFFF, 0x20B2B2, 0x83DCD9, 0xE7FDFF },
            // 14: Blue Caribbean
            new uint[] { 0x008CA0, 0xFFFFFF, 0x0A3250, 0xFFC500, 0x026170 },
            // 15: Green to Purple
            new uint[] { 0x5DD900, 0xFFFFFF, 0x4DA10A, 0xA076FF, 0x7F2F8A },
            // 16: Red
            new uint[] { 0x800000, 0xFFFFFF, 0x1C0402, 0xFF5500, 0x340604 },
            // 17: Easter
            new uint[] { 0x8A0F88, 0xFFFFFF, 0x0F3A4A, 0xE28CC3, 0x50C14B },
            // 18: Storm
            new uint[] { 0x649AAC, 0xFFFFFF, 0x161616, 0x8D9C9C, 0xD8D926 },
            // 19: Parrot
            new uint[] { 0xFF701F, 0xFFFAD5, 0x0A0F44, 0xF6CFFF, 0x172E65 },
            // 20: Kids
            new uint[] { 0xFF701F, 0xFEFD54, 0xFF004C, 0xFFAB70, 0x172E65 },
            // 21: Kids2
            new uint[] { 0xFFB869, 0xFFF8C2, 0xFF5500, 0xD4E583, 0xAFDCE9 },
            // 22: Kids3
            new uint[] { 0xFF701F, 0xFFF952, 0xFFA651, 0xD61FD6, 0x172E65 },
            // 23: Kids4
            new uint[] { 0x006C9A, 0xFFFFFF, 0x03F1FF, 0x000E99, 0x0900A5 },
            // 24: Christmas
            new uint[] { 0xAD0303, 0xFFFFFF, 0x501C1C, 0x5A6351, 0x3F4B1C },
            // 25: Patriot
            new uint[] { 0xA80035, 0xFFFFFF, 0x142952, 0x142952, 0xA80035 },
            // 26: Forest Fire
            new uint[] { 0x1F3F41, 0xFFFFFF, 0x061415, 0xAD2302, 0x101117 },
            // 27: Happy Grape
            new uint[] { 0xE88080, 0xDBC0D4, 0x721170, 0xB96E9D, 0xD6C300 },
            // 28
            new uint[] { 0x7C4579, 0xFFFFFF, 0x561200, 0xFFB202, 0x810001 },
            // 29
            new uint[] { 0x336733, 0xFFFFFF, 0x1C3A27, 0xF89F18, 0x101117 },
            // 30: Golf
            new uint[] { 0x0AD710, 0xFFFFFF, 0x0E562F, 0xFFB202, 0x13300E },
            // 31: Football
            new uint[] { 0x1FF749, 0xFFFFFF, 0x091A0C, 0xFA5300, 0x360510 },
            // 32: Martini
            new uint[] { 0xC8E8E8, 0xFFFFFF, 0xF1F1F1, 0xDE625C, 0x61A901 },
            // 33: Metallic
            new uint[] { 0x615B59, 0xFFFFFF, 0x150B0B, 0xDEDEDE, 0x5A5A5A },
            // 34: It’s alive!
            new uint[] { 0x00FF1B, 0xFFFFFF, 0x1E8433, 0x2FE6E0, 0x0A0E55 },
            // 35: Hot Yellow
            new uint[] { 0xFFA651, 0xFFF8C2, 0xFF5500, 0xE2B135, 0xF900A9 },
            // 36: Blue
            new uint[] { 0x132C4E, 0xC2D0E8, 0x1B1D74, 0x006FB5, 0x9DC4E1 },
            // 37: Take Flight
            new uint[] { 0xFF651A, 0xFBFFA4, 0x464583, 0xDB0090, 0xFAF394 },
            // 38: Any Dream Will Do
            new uint[] { 0x008C73, 0xFFFFFF, 0x003F6E, 0xF36B53, 0x005D00 },
            // 39: Stuff
            new uint[] { 0xCE360D, 0xFFE688, 0xA0262D, 0xABA000, 0x696984 },
            // 40: Grandma’s Violets
            new uint[] { 0x340360, 0xE88080, 0xB96E9D, 0x26137E, 0x000E51 },
            // 41: Purple Mountains
            new uint[] { 0x340360, 0xFFFFFF, 0x7D3D9E, 0x851465, 0x3B158C },
            // 42: Mom's Curry
            new uint[] { 0xC5B00E, 0xFFFFFF, 0xB50B0E, 0xFF7C00, 0x0076A3 },
            // 43: Autumn's Boyhood 58
            new uint[] { 0x72b59b, 0xfcb6fe, 0x9c5ab1, 0xFFBD00, 0x1a3170 },
            // 44: Nautical 101
            new uint[] { 0x0066B5, 0xFDE78F, 0x012C4D, 0xFCCC00, 0xEFF2F8 },
            // 45
            new uint[] { 0x680d5b, 0xfc71b0, 0x00D69C, 0x3c0e45, 0x8490D6 },
            // 46: Deep Sea
            new uint[] { 0x26D9E7, 0x3F038C, 0x001949, 0x00111C, 0x050791 },
            // 47: Night Fire
            new uint[] { 0x0C1E73, 0xF7BF3A, 0x7D0054, 0x4F0C03, 0x1E1355 },
            // 48: Pastels
            new uint[] { 0xFEE1FE, 0x86B5FE, 0x5DFFB3, 0xFDFF9D, 0xF968FE },
            // 49: Blue
            new uint[] { 0x123B4B, 0xFFFFFF, 0x007DC0, 0x48E3FD, 0x0D1274 },
            // 50: Pink
            new uint[] { 0xFEE1FE, 0xFEFC4C, 0xB43992, 0xFF99CF, 0xB7136E },
            // 51: Blue
            new uint[] { 0x2FF8B5, 0x472D5F, 0x240E3F, 0x537CF9, 0x04662F },
            // 52: Days Gone By
            new uint[] { 0x2D00FF, 0xF7DA00, 0x824700, 0xC50064, 0x4D203B },
            // 53
            new uint[] { 0x4E2233, 0xCCC8F3, 0x2E2F4C, 0xA6901E, 0x8C9DF3 },
            // 54
            new uint[] { 0xBB2649, 0xF1F1F1, 0x3E3F53, 0x9FE0C6, 0x115173 },
            // 55: Rainbow
            new uint[] { 0xFF0D0B, 0xF2B827, 0x48A6A6, 0xC04848, 0x332532 },
            // 56: Ocean Life
            new uint[] { 0x656B80, 0x58E6F5, 0xF574AF, 0x06FFD7, 0x26B44A },
            // 57
            new uint[] { 0xA2FFDA, 0xF7A8D5, 0xFE46AE, 0xC0FF6F, 0x4DD831 },
        };
    }
}
