namespace Tweener
{
    /// <summary>
    /// Chart palette settings for a scalar solve. ColorTheme picks an entry in
    /// TweenColorThemes.Themes; TweenerG.StampVertexColors builds its Color
    /// array from that theme and applies the band factors and discrete/zebra flags.
    /// </summary>
    public sealed class TweenGradient
    {
        /// <summary>
        /// Index into TweenColorThemes.Themes; an invalid value makes StampVertexColors fall back
        /// to the built-in gradient.
        /// </summary>
        public int ColorTheme;
        /// <summary>
        /// Ascending band edges strictly inside 0..1, used only when Discrete or Zebra is set.
        /// </summary>
        public double[] Factors;
        public bool Discrete;
        public bool Zebra;

        public TweenGradient() { }

        public TweenGradient(int colorTheme, double[] factors, bool discrete, bool zebra)
        {
            ColorTheme = colorTheme;
            Factors = factors;
            Discrete = discrete;
            Zebra = zebra;
        }

        /// <summary>
        /// Copies Factors so that edits to the clone's array do not affect the original.
        /// </summary>
        public TweenGradient Clone()
        {
            return new TweenGradient(
                ColorTheme,
                Factors is null ? null : (double[])Factors.Clone(),
                Discrete,
                Zebra);
        }
    }
}
