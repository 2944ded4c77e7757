/*
 * Builds a white window with a logo, a bold title, a gray subtitle and a clickable web link,
 * stacked vertically and centered.
 */
using Eto.Forms;
using Eto.Drawing;


namespace BRADERO
{
    public class SplashScreen : Form
    {
        public SplashScreen()
        {
            
            Title = "Tweener";
            // Keeps the stacked controls 10 units from every window edge.
            Padding = 10;
            BackgroundColor = Colors.White;

            // The image is read from an embedded assembly resource by name, so this string must
            // match the compiled resource name.
            var logo = new ImageView
            {
            
                Image = Eto.Drawing.Bitmap.FromResource ( "TweenerGH.YourLogo.png")
            };

            var titleLabel = new Label
            {
                Text = "Tweener",
                Font = new Font(FontFamilies.Sans, 20, FontStyle.Bold),
                TextAlignment = TextAlignment.Center
            };
            
            var subTitleLabel = new Label
            {
                Text = "Made by maker.example",
                Font = new Font(FontFamilies.Sans, 12, FontStyle.None),
                TextAlignment = TextAlignment.Center,
                TextColor = Colors.DarkGray
            };

            // Clicking hands the address to the platform, which opens it in the default handler.
            var urlLink = new LinkButton
            {
                Text = "Visit author.example/Tweeners",
                Command = new Command((_, __) => Application.Instance.Open("https://author.example/Tweeners"))
            };

            // Controls appear top to bottom in listed order, each centered horizontally, 10 units
            // apart.
            var stackLayout = new StackLayout
            {
                Orientation = Orientation.Vertical,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Spacing = 10,
                Items =
                {
                    logo,
                    titleLabel,
                    subTitleLabel,
                    urlLink
                }
            };

            // Assigning the stack as content is what places the controls in the window.
            Content = stackLayout;
        }

    }
}
