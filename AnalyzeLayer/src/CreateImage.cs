/*
 * Renders marker, fill and line symbols into PNG files in a given folder and returns each file's
 * path. Each file is named image_N.png, where N comes from a counter shared by all instances.
 * Character markers are drawn from their font glyph. Picture symbols are copied from their GDI
 * bitmap handle, fills are recoloured, and pixels matching a set transparency colour are cleared.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ESRI.ArcGIS.Display;
using stdole;

namespace AnalyzeLayer
{
    public class CreateImage
    {
        /// <summary>
        /// Static, so numbering continues across every CreateImage instance and restarts only with
        /// the process.
        /// </summary>
        private static int imageCount = 0;

        /// <summary>
        /// Each read advances the counter before returning it, so the first read gives 1 and any
        /// read uses up a number.
        /// </summary>
        public int NextImageNumber
        {
            get
            {
                imageCount++;
                return imageCount;
            }
        }

        /// <summary>
        /// Draws the symbol's character on a square bitmap one pixel smaller than the symbol size,
        /// then clears the white background and saves it; size 16 gives a 15 by 15 image drawn with
        /// a 16-point font.
        /// </summary>
        public string CreateImageFromText(ICharacterMarkerSymbol symbol, string folder)
        {
            string imagePath = string.Empty;

            string fontFamily = symbol.Font.Name;
            // Convert.ToInt32 rounds a fractional size to the nearest integer, halves going to the
            // even number, so 10.5 becomes 10.
            int fontSize = Convert.ToInt32(symbol.Size);

            int width = Convert.ToInt32(symbol.Size) - 1;
            int height = Convert.ToInt32(symbol.Size) - 1;

            Bitmap bitmap = new Bitmap(width, height);
            Graphics graphics = Graphics.FromImage(bitmap);

            String characterMarker = Convert.ToChar(symbol.CharacterIndex).ToString();

            Font font = new Font(fontFamily, fontSize);

            imagePath = folder + "\\image_" + NextImageNumber.ToString() + ".png";

            Color backgroundColor = Color.White;
            Color textColor = GetColorFromCharacterMarkerSymbol(symbol);

            SolidBrush backgroundBrush = new SolidBrush(backgroundColor);
            SolidBrush textColorBrush = new SolidBrush(textColor);
            Rectangle ImageSize = new Rectangle(new Point(0, 0), new Size(width, height));

            // This white fill is what MakeTransparent clears below, leaving only the glyph
            // visible.
            graphics.FillRectangle(backgroundBrush, ImageSize);
            PointF point = new PointF(-4, -3.0f);

            graphics.DrawString(characterMarker, font, textColorBrush, point);

            bitmap.MakeTransparent(Color.White);
            // A failed save reaches the caller, and the drawing objects are released either way.
            try
            {
                SavePng(bitmap, imagePath);
            }
            finally
            {
                textColorBrush.Dispose();
                backgroundBrush.Dispose();
                font.Dispose();
                graphics.Dispose();
                bitmap.Dispose();
            }

            return imagePath;
        }

        /// <summary>
        /// Copies the symbol's picture from its GDI handle into a new Bitmap; the handle stays
        /// owned by the symbol.
        /// </summary>
        public string ExtractImage(IPictureMarkerSymbol symbol, string folder)
        {
            if (symbol == null) throw new ArgumentNullException("symbol");

            IPictureDisp disp = symbol.Picture;
            IntPtr hbitmap = (IntPtr)disp.Handle;
            Bitmap bitmap = Bitmap.FromHbitmap(hbitmap);

            if (symbol.BitmapTransparencyColor != null)
            {
                bitmap.MakeTransparent(MsColorFromESRI(symbol.BitmapTransparencyColor));
            }

            string imagePath = folder + "\\image_" + NextImageNumber + ".png";
            SavePng(bitmap, imagePath);

            return imagePath;
        }

        public string ExtractImage(IPictureFillSymbol symbol, string folder)
        {
            string imgPath = string.Empty;

            // MsColorFromESRI always gives alpha 255, so this equals Color.White only when red,
            // green and blue are all 255, and a white background leaves the bitmap unrecoloured.
            Color backgroundColor = MsColorFromESRI(symbol.BackgroundColor);

            IPictureDisp disp = symbol.Picture;
            IntPtr hbitmap = (IntPtr)disp.Handle;
            Bitmap bitmap = Bitmap.FromHbitmap(hbitmap);

            // White pixels are repainted in the background colour, and black ones in the symbol
            // colour, before transparency is applied, so a transparency colour of white or black
            // matches the repainted pixels no longer. Each bitmap replaced is released.
            if (!(backgroundColor.ToArgb() == Color.White.ToArgb()))
            {
                Bitmap original = bitmap;
                bitmap = ChangeColor(original, Color.White, backgroundColor);
                original.Dispose();
            }
            if (symbol.Color != null)
            {
                Bitmap original = bitmap;
                bitmap = ChangeColor(original, Color.Black, MsColorFromESRI(symbol.Color));
                original.Dispose();
            }

            // Pixels matching the transparency colour, where one is set, are cleared before saving.
            if (symbol.BitmapTransparencyColor != null)
            {
                bitmap.MakeTransparent(MsColorFromESRI(symbol.BitmapTransparencyColor));
            }

            imgPath = folder + "\\image_" + NextImageNumber.ToString() + ".png";
            SavePng(bitmap, imgPath);
            // The final bitmap, possibly a recoloured copy, is released once its file is written.
            bitmap.Dispose();
            return imgPath;
        }

        public string ExtractImage(IPictureLineSymbol symbol, string folder)
        {
            string imgPath = string.Empty;

            Color backgroundColor = MsColorFromESRI(symbol.BackgroundColor);

            IPictureDisp disp = symbol.Picture;
            IntPtr hbitmap = (IntPtr)disp.Handle;
            Bitmap bitmap = Bitmap.FromHbitmap(hbitmap);

            // Pixels matching the transparency colour, where one is set, are cleared before saving.
            if (symbol.BitmapTransparencyColor != null)
            {
                bitmap.MakeTransparent(MsColorFromESRI(symbol.BitmapTransparencyColor));
            }

            imgPath = folder + "\\image_" + NextImageNumber.ToString() + ".png";
            SavePng(bitmap, imgPath);
            return imgPath;
        }

        /// <summary>
        /// The file is opened through a FileStream, which resolves the path as every other file of
        /// the add-in; Bitmap.Save with a path hands it to GDI+ as written.
        /// </summary>
        private static void SavePng(Bitmap bitmap, string path)
        {
            // FileMode.Create replaces an existing file of the same name, and the using block
            // closes the stream even when Save throws.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                bitmap.Save(stream, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Assigning the packed RGB value to a new RgbColorClass splits it into Red, Green and
        /// Blue; FromArgb with three components makes the result fully opaque.
        /// </summary>
        private Color MsColorFromESRI(IColor color)
        {
            IRgbColor rgb = new RgbColorClass();
            rgb.RGB = color.RGB;

            int red = rgb.Red;
            int green = rgb.Green;
            int blue = rgb.Blue;

            return Color.FromArgb(red, green, blue);
        }

        /// <summary>
        /// Builds the glyph colour from the symbol colour, with its Transparency used as the alpha
        /// value.
        /// </summary>
        private Color GetColorFromCharacterMarkerSymbol(ICharacterMarkerSymbol markerSymbol)
        {
            IRgbColor rgb = new RgbColorClass();
            rgb.RGB = markerSymbol.Color.RGB;

            int red = rgb.Red;
            int green = rgb.Green;
            int blue = rgb.Blue;

            //To prevent background color becomes white
            if (red == 255 && green == 255 && blue == 255)
            {
                red = 254;
                green = 254;
                blue = 254;
            }

            int alpha = markerSymbol.Color.Transparency;

            Color color = Color.FromArgb(alpha, red, green, blue);
            return color;
        }

        /// <summary>
        /// Returns a new bitmap in which each pixel whose ARGB value equals oldColor is set to
        /// newColor; oldBitmap is not changed and stays the caller's to dispose.
        /// </summary>
        private Bitmap ChangeColor(Bitmap oldBitmap, Color oldColor, Color newColor)
        {

            Rectangle Area = new Rectangle(0, 0, oldBitmap.Width, oldBitmap.Height);
            Bitmap CloneBitmap;
           
            // SetPixel cannot write indexed formats such as Format8bppIndexed, so those are cloned
            // as 32-bit ARGB, while other formats keep their own.
            if (oldBitmap.PixelFormat.ToString().Contains("Index"))
            {
                 CloneBitmap = oldBitmap.Clone(Area, PixelFormat.Format32bppArgb);
            }
            else
            {
                 CloneBitmap = oldBitmap.Clone(Area, oldBitmap.PixelFormat);
            }

            // Whole ARGB values are compared, so alpha must match too: a half-transparent white
            // pixel is not replaced when oldColor is Color.White.
            int oldColorValue = oldColor.ToArgb();
            int newColorValue = newColor.ToArgb();

            for (int x = 0; x < CloneBitmap.Width; x++)
            {
                for (int y = 0; y < CloneBitmap.Height; y++)
                {
                    Color pixelColor = CloneBitmap.GetPixel(x, y);
                    int pixelColorValue = pixelColor.ToArgb();

                    if (pixelColorValue == oldColorValue)
                    {
                        CloneBitmap.SetPixel(x, y, newColor);
                    }
                }
            }

            return CloneBitmap;
        }
    }
}
