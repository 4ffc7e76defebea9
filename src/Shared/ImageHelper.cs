/*
 * Loads an image after resolving its path through INI.ResolveArtPath, which is returned even on
 * failure; .ico files, matched case-insensitively, are converted to bitmaps, and any load error
 * yields null.
 */
using System.Drawing;
using System.IO;

namespace Console.Shared
{

   public class ImageHelper
   {
      public static Image FromFile(string FilePath,out string FullFilePath)
      {
         FullFilePath = INI.ResolveArtPath(FilePath);

         Image image = null;
         try
         {
            if (0 == string.Compare(".ico", Path.GetExtension(FullFilePath), true))
            {
               using (Icon ico = new Icon(FullFilePath))
                  image = ico.ToBitmap();
            }
            else
            {
               image = Image.FromFile(FullFilePath);
            }
         }
         catch (System.Exception)
         { }
         return image;
      }
   }
}
