using Console.Shared;
using DevExpress.XtraEditors;
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;


// extend DevExpress enum class - https://stackoverflow.com/questions/8999130/extending-devexpress-enum
namespace Console.Shared
{
   /// <summary>
   /// This class is used to customize the enum that Panel Builder editor uses to specify image placement.
   /// Add items that should appear in Panel Builder combo box, and write code to implement desired functionality
   /// </summary>
   public static class ImagePlacement
   {
      /// <summary>
      /// At this time DevExpress ImageLocation enum is limiting and I don't want to customize so
      /// expanded enum type now has ol an explicit cast operator to emulate hypothetical implicit cast operator (as functionality it's the same)
      /// </summary>
      /// <param name="Val"></param>
      /// <returns></returns>
      public static DevExpress.XtraEditors.ImageLocation ToImageLocation(this ImageLocationEx Val)
      {
         // Stretch and Zoom have no ImageLocation counterpart and become Squeeze. All other values
         // are cast by number, so they must keep the same numeric values as ImageLocation.
         return Val == ImageLocationEx.Stretch || Val == ImageLocationEx.Zoom ? ImageLocation.Squeeze : (ImageLocation)Val;
      }

      /// <summary>
      /// Resize image from HEEP with option to maintain aspect ratio (maintainAspectRatio = true)
      /// </summary>
      /// <param name="newWidth"></param>
      /// <param name="newHeight"></param>
      /// <param name="imgPhoto"></param>
      /// <param name="maintainAspectRatio"></param>
      /// <returns></returns>
      public static Image resizeImage(int newWidth, int newHeight, Image imgPhoto, bool maintainAspectRatio)
      {
         if (imgPhoto == null) return null;

         int sourceWidth = imgPhoto.Width;
         int sourceHeight = imgPhoto.Height;

         int sourceX = 0, sourceY = 0, destX = 0, destY = 0;
         int destWidth = newWidth, destHeight = newHeight;

         if (maintainAspectRatio)
         {
            float sourceRatio = (float)sourceWidth / (float)sourceHeight;
            float destRatio = (float)newWidth / (float)newHeight;
            // A wider source fits the width and is centered vertically. Otherwise it fits the
            // height and is centered horizontally.
            if (sourceRatio > destRatio)
            {
               destHeight = (int)(newWidth / sourceRatio);
               destY = (newHeight - destHeight) / 2;
            }
            else
            {
               destWidth = (int)(newHeight * sourceRatio);
               destX = (newWidth - destWidth) / 2;
            }
         }

         Bitmap bmPhoto = new Bitmap(newWidth, newHeight,PixelFormat.Format32bppArgb);
         bmPhoto.SetResolution(imgPhoto.HorizontalResolution, imgPhoto.VerticalResolution);

         Graphics grPhoto = Graphics.FromImage(bmPhoto);
         grPhoto.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

         grPhoto.DrawImage(imgPhoto,
            new Rectangle(destX, destY, destWidth, destHeight),
            new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
            GraphicsUnit.Pixel);

         // The source image is not disposed. The caller owns the returned bitmap.
         grPhoto.Dispose();
         return bmPhoto;
      }
   }
}
