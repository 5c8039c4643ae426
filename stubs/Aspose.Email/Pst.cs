// Plain stand-in for the members of the paid mail library's PST store (namespace
// Aspose.Email.Storage.Pst) that the program calls. No available package writes real PST files, so
// this store writes a plain text file, rewritten whole after every change, so no file stays open:
//
//   PST-STAND-IN 1
//   Store: <display name>
//   Folder: /                        one line per folder, depth-first, the root first
//   Message: <byte count>            one per message in that folder, followed by exactly
//   <that many bytes of MIME text>   that many bytes (MimeKit's output) and a newline
//   Folder: /Parent
//   Folder: /Parent/Child
//   ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        private readonly string path;
        internal string DisplayName = "";

        private PersonalStorage(string path)
        {
            this.path = path;
            RootFolder = new FolderInfo(this, "", "/");
            Store = new PersonalStorageStore(this);
        }

        /// <summary>Creates (or replaces) the file at once.</summary>
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            var storage = new PersonalStorage(path);
            storage.Save();
            return storage;
        }

        public FolderInfo RootFolder { get; }
        public PersonalStorageStore Store { get; }

        /// <summary>Nothing to release: each change is already written and closed.</summary>
        public void Dispose()
        {
        }

        internal void Save()
        {
            using (var file = File.Create(path))
            {
                Write(file, "PST-STAND-IN 1\nStore: " + DisplayName + "\n");
                WriteFolder(file, RootFolder);
            }
        }

        private static void WriteFolder(Stream file, FolderInfo folder)
        {
            Write(file, "Folder: " + folder.Path + "\n");
            foreach (byte[] message in folder.Messages)
            {
                Write(file, "Message: " + message.Length + "\n");
                file.Write(message, 0, message.Length);
                Write(file, "\n");
            }
            foreach (FolderInfo child in folder.Children)
                WriteFolder(file, child);
        }

        private static void Write(Stream file, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            file.Write(bytes, 0, bytes.Length);
        }
    }

    public class PersonalStorageStore
    {
        private readonly PersonalStorage storage;

        internal PersonalStorageStore(PersonalStorage storage)
        {
            this.storage = storage;
        }

        public void ChangeDisplayName(string name)
        {
            storage.DisplayName = name ?? "";
            storage.Save();
        }
    }

    public class FolderInfo
    {
        private readonly PersonalStorage storage;
        internal readonly string Path;
        internal readonly List<FolderInfo> Children = new List<FolderInfo>();
        internal readonly List<byte[]> Messages = new List<byte[]>();

        internal FolderInfo(PersonalStorage storage, string name, string path)
        {
            this.storage = storage;
            DisplayName = name;
            Path = path;
        }

        public string DisplayName { get; }

        /// <summary>The child folder of that name, or null.</summary>
        public FolderInfo GetSubFolder(string name, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return Children.Find(f => string.Equals(f.DisplayName, name, comparison));
        }

        public FolderInfo AddSubFolder(string name)
        {
            var folder = new FolderInfo(storage, name, (Path == "/" ? "/" : Path + "/") + name);
            Children.Add(folder);
            storage.Save();
            return folder;
        }

        /// <summary>Keeps the message's MIME text (the message itself may be disposed afterwards).</summary>
        public void AddMessage(Aspose.Email.Mapi.MapiMessage message)
        {
            using (var buffer = new MemoryStream())
            {
                message.ToMimeMessage().WriteTo(buffer);
                Messages.Add(buffer.ToArray());
            }
            storage.Save();
        }
    }
}
