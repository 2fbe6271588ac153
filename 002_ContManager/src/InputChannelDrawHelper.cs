/*
 * Holds one lazily created instance that loads a strip of 24x10 icons. It draws the icon for a
 * given MergeType, with white treated as transparent.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace ContManager
{
    class InputChannelDrawHelper
    {
        static InputChannelDrawHelper _self = null;

        public static InputChannelDrawHelper Instance
        {
            get
            {
                if (_self == null)
                {
                    _self = new InputChannelDrawHelper();
                }
                return _self;
            }
        }

        private ImageList bmps;
        ImageAttributes ia = new ImageAttributes();

        private Size iconSize = new Size(24, 10);

        public InputChannelDrawHelper()
        {
            bmps = new ImageList();
            bmps.ImageSize = iconSize;
            // AddStrip cuts the bitmap into pieces of ImageSize width. The relative path is
            // resolved from the current working directory.
            bmps.Images.AddStrip(Image.FromFile("img/unionsigns.bmp"));
            ia.ClearColorKey();
            ia.SetColorKey(Color.White, Color.White);
        }

        public Size IconSize
        {
            get
            {
                return iconSize;
            }
        }

        public void DrawIcon(PaintEventArgs e, Point position, MergeType icon)
        {
            // The enum value is the image index, so MergeType's order must match the order of
            // icons in the strip.
            e.Graphics.DrawImage(bmps.Images[(int)icon], new Rectangle(position, iconSize), 0, 0, iconSize.Width, iconSize.Height, GraphicsUnit.Pixel, ia);
        }
    }
}
