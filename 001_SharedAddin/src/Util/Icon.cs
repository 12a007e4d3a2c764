/*
 * Converts images into OLE picture objects for Office command bar buttons. It subclasses AxHost
 * only to reach that class's protected static conversion helper. It also builds a black-and-white
 * mask from the image's transparent pixels.
 */
using System;
using System.Linq;
using Microsoft.Office.Core;
using stdole;
using System.Windows.Forms;
using System.Drawing;

namespace SharedAddin.Util
{
    /// <summary>
    /// Adapted from http://support.microsoft.com/?kbid=320369
    /// </summary>
    public sealed class Icon : AxHost
    {
        public Icon() : base(null) { }

        public static IPictureDisp Convert(Image pImage)
        {
            return (IPictureDisp) GetIPictureDispFromPicture(pImage);
        }

        public static void SetButtonIcon(CommandBarButton pButton, Bitmap pImage)
        {
            try
            {
                pButton.Picture = Convert(pImage);
                ApplyMask(pButton, pImage);
            }
            catch (Exception exc)
            {
                // Failures are logged and swallowed, so the picture may already be set when the
                // mask step fails.
                Log.Logger.Log.Error("Set button icon", exc);
            }
        }

        private static void ApplyMask(CommandBarButton pButton, Bitmap pImage)
        {
            Bitmap mask = (Bitmap)pImage.Clone();
            // Only the top-left 16 by 16 pixels are masked, and a smaller image makes GetPixel
            // throw.
            for (int x = 0; x < 16; x++)
            {
                for (int y = 0; y < 16; y++)
                {
                    // Transparent pixels, and any whose color name is "0" (a zero ARGB value),
                    // turn white, and all others turn black.
                    mask.SetPixel(x, y, (mask.GetPixel(x,y) == System.Drawing.Color.Transparent 
                        || mask.GetPixel(x,y).Name == "0" ? System.Drawing.Color.White : System.Drawing.Color.Black));
                }
            }
            pButton.Mask = Convert(mask);
        }
    }
}
