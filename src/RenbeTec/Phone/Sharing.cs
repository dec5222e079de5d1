/*
 * Saves a texture as a PNG in the app's external pictures folder and offers a saved image to other
 * apps through the Android share chooser.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using Java.IO;
using Microsoft.Xna.Framework;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace RenbeTec.Phone
{
    public static class Sharing
    {
        public const string DEFAULT_FILE_NAME = "screenshot.png";

        public static string SaveTexture(Texture2D texture, string fileName = DEFAULT_FILE_NAME)
        {
            // GetExternalFilesDir returns an app-specific folder. FileMode.Create overwrites an
            // earlier file of the same name, so repeated saves replace the default screenshot.
            string path = System.IO.Path.Combine(Application.Context.GetExternalFilesDir(Environment.DirectoryPictures).AbsolutePath, fileName);

            using (var stream = new FileStream(path, FileMode.Create))
            {
                texture.SaveAsPng(stream, texture.Width, texture.Height);
            }

            return path;
        }

        /// <summary>
        /// Sends an ACTION_SEND intent that carries the file as EXTRA_STREAM and also uses the
        /// title as the subject. It asks that the receiving app be granted read access.
        /// </summary>
        public static void ShareImage(String path, string prompt = "Choose one", string extraTitle = "", string extraText = "")
        {
            // Any exception is caught and dropped, so a failed share shows nothing and the caller
            // is not told.
            try
            {
                Intent imageShareIntent = new Intent(Intent.ActionSend);

                // Construct an email that can be shared 
                imageShareIntent.PutExtra(Intent.ExtraText, extraText);
                imageShareIntent.PutExtra(Intent.ExtraTitle, extraTitle);
                imageShareIntent.PutExtra(Intent.ExtraSubject, extraTitle);
                Uri uri = FileProvider.GetUriForFile(Application.Context, Application.Context.PackageName + ".fileprovider", new Java.IO.File(path));
                imageShareIntent.PutExtra(Intent.ExtraStream, uri);
                imageShareIntent.SetType("image/*");

                imageShareIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
                Android.Content.Context context = Game.Activity;
                context.StartActivity(Intent.CreateChooser(imageShareIntent, prompt));
            }
            catch (Exception)
            {
            }
        }

    }
}
