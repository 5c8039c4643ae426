// Stand-in for the macOS host (Foundation): plain objects that hold state, only the members the
// program calls. No native code and no drawing; AppKit.Host runs the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
    /// <summary>The class name a storyboard's customClass refers to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A property a storyboard outlet sets.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : Attribute
    {
    }

    /// <summary>A method a storyboard action calls, by its selector ("Name:").</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : Attribute
    {
        public ActionAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    public class NSObject : IDisposable
    {
        public NSObject() { }

        public virtual void AwakeFromNib() { }

        /// <summary>Queues the action on the main thread's loop and returns at once.</summary>
        public void BeginInvokeOnMainThread(Action action) => AppKit.Host.Post(action);

        public virtual NSObject Copy() => (NSObject)MemberwiseClone();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class NSString : NSObject
    {
        public NSString(string str) { Value = str; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;
        public NSRange(nint start, nint len) { Location = start; Length = len; }
    }

    public class NSAttributedString : NSObject
    {
        public NSAttributedString(string str) { Value = str ?? ""; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    /// <summary>Holds the text; attributes are accepted and not kept (nothing is drawn).</summary>
    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(string str) : base(str) { }
        public void AddAttribute(NSString attributeName, NSObject value, NSRange range) { }
    }

    public class NSIndexSet : NSObject, IEnumerable<nuint>
    {
        private readonly SortedSet<nuint> indexes;
        internal NSIndexSet(IEnumerable<nuint> items) { indexes = new SortedSet<nuint>(items); }
        public nuint Count => (nuint)indexes.Count;
        public IEnumerator<nuint> GetEnumerator() => indexes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSUrl : NSObject
    {
        internal NSUrl(string absolute, string path) { AbsoluteString = absolute; Path = path; }
        public string AbsoluteString { get; }
        public string Path { get; }
        public static NSUrl FromString(string s)
        {
            if (!Uri.TryCreate(s, UriKind.Absolute, out Uri uri)) return null;
            return new NSUrl(s, uri.IsFile ? uri.LocalPath : uri.AbsolutePath);
        }
        public static NSUrl FromFilename(string path) => new NSUrl(new Uri(path).AbsoluteUri, path);
        public override string ToString() => AbsoluteString;
    }

    public class NSNotification : NSObject
    {
        internal NSNotification(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>The program's folder is the bundle: resources and Info.plist sit beside the program.</summary>
    public class NSBundle : NSObject
    {
        private NSBundle() { }
        public static NSBundle MainBundle { get; } = new NSBundle();

        public string PathForResource(string name, string ofType)
        {
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType);
            return File.Exists(path) ? path : null;
        }

        /// <summary>The string values of Info.plist's top dictionary.</summary>
        internal static Dictionary<string, string> ReadInfoPlist()
        {
            var result = new Dictionary<string, string>();
            string path = System.IO.Path.Combine(AppContext.BaseDirectory, "Info.plist");
            if (!File.Exists(path)) return result;
            XElement dict = XDocument.Load(path).Root?.Element("dict");
            if (dict == null) return result;
            foreach (XElement key in dict.Elements("key"))
            {
                XElement value = key.ElementsAfterSelf().FirstOrDefault();
                if (value != null && value.Name.LocalName == "string") result[key.Value] = value.Value;
            }
            return result;
        }
    }
}
