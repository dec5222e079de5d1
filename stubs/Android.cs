/*
 * Stand-in for the Android platform (Xamarin.Android and Java.IO) that the phone build runs on.
 * Only the members that Sharing.cs and Purchasing.cs call. There is no share sheet or browser here:
 * StartActivity reports the intent it was given on standard output instead. FileProvider gives a file
 * a content URI under the authority, named by its folder and file name.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";
    }
}

namespace Android.Net
{
    public class Uri : Android.OS.IParcelable
    {
        private readonly string _value;

        private Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file://" + file.AbsolutePath);
        }

        public override string ToString()
        {
            return _value;
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            AbsolutePath = System.IO.Path.GetFullPath(pathname);
        }

        public string AbsolutePath { get; }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1
    }

    public class Context
    {
        /// <summary>
        /// Here this is the app domain's friendly name; on Android it is the application's package
        /// name.
        /// </summary>
        public string PackageName => AppDomain.CurrentDomain.FriendlyName;

        public Java.IO.File GetExternalFilesDir(string type)
        {
            // Uses a created folder under local application data, where Android returns the app's
            // own folder on external storage.
            string path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), AppDomain.CurrentDomain.FriendlyName, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public void StartActivity(Intent intent)
        {
            Console.WriteLine("StartActivity: " + intent);
        }
    }

    public class Intent
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();
        private readonly string _action;
        private readonly Android.Net.Uri _data;
        private string _type;
        private ActivityFlags _flags;

        public Intent(string action)
        {
            _action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
            : this(action)
        {
            _data = uri;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent SetType(string type)
        {
            _type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            _flags |= flags;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent(ActionChooser);
            chooser._extras[ExtraTitle] = title;
            chooser._extras[ExtraIntent] = target;
            return chooser;
        }

        public override string ToString()
        {
            // Prints action, data, type, flags and extras as name=value pairs, a format that
            // differs from Android's own Intent text.
            StringBuilder text = new StringBuilder("{ action=" + _action);
            if (_data != null) text.Append(", data=" + _data);
            if (_type != null) text.Append(", type=" + _type);
            if (_flags != 0) text.Append(", flags=" + _flags);
            foreach (KeyValuePair<string, object> extra in _extras)
            {
                text.Append(", " + extra.Key + "=" + extra.Value);
            }
            return text.Append(" }").ToString();
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            string folder = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(file.AbsolutePath));
            return Android.Net.Uri.Parse("content://" + authority + "/" + folder + "/" + System.IO.Path.GetFileName(file.AbsolutePath));
        }
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }

    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Activity();
    }
}

namespace Microsoft.Xna.Framework
{
    public static class GameActivityExtension
    {
        private static readonly Android.App.Activity _activity = new Android.App.Activity();

        extension(Game)
        {
            public static Android.App.Activity Activity => _activity;
        }
    }
}
