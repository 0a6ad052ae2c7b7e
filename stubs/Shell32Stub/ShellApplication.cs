// Stand-in for the Windows shell ("Shell.Application"), which these machines don't have. It
// implements the Shell32 interfaces that SolreVia.Shell declares and reads a file's properties
// from its Linux extended attributes: "user." + the property name, e.g. user.System.Keywords
// (tags separated by ';'), user.System.Comment (text) and user.System.Rating (0 to 99).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Shell32;

namespace Shell32Stub
{
    [ProgId("Shell.Application")]
    public class ShellApplication
    {
        /// <summary>
        /// The folder at the given path, or null when there is none.
        /// </summary>
        public Folder NameSpace(object vDir)
        {
            string path = Convert.ToString(vDir);
            return Directory.Exists(path) ? new ShellFolder(path) : null;
        }
    }

    public class ShellFolder : Folder
    {
        private const int RatingColumn = 19;
        private readonly string _path;

        public ShellFolder(string path)
        {
            _path = path;
        }

        public string Title
        {
            get { return Path.GetFileName(_path); }
        }

        public FolderItem ParseName(string bName)
        {
            string path = Path.Combine(_path, bName);
            return File.Exists(path) ? new ShellFolderItem(path) : null;
        }

        /// <summary>
        /// Only the Rating column is known: its text in the shell's bands, empty when unrated.
        /// </summary>
        public string GetDetailsOf(object vItem, int iColumn)
        {
            if (iColumn != RatingColumn || !(vItem is FolderItem2 item))
                return string.Empty;
            int rating = Convert.ToInt32(item.ExtendedProperty("System.Rating") ?? 0);
            if (rating <= 0)
                return string.Empty;
            int stars = rating <= 12 ? 1 : rating <= 37 ? 2 : rating <= 62 ? 3 : rating <= 87 ? 4 : 5;
            return stars == 1 ? "1 Star" : stars + " Stars";
        }
    }

    public class ShellFolderItem : FolderItem2
    {
        private readonly string _path;

        public ShellFolderItem(string path)
        {
            _path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(_path); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// System.Keywords gives a string array, System.Rating a number, anything else the text;
        /// null when the attribute is missing.
        /// </summary>
        public object ExtendedProperty(string bstrPropName)
        {
            string value = ReadAttribute("user." + bstrPropName);
            if (value == null)
                return null;
            if (bstrPropName == "System.Keywords")
                return value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (bstrPropName == "System.Rating")
                return int.Parse(value);
            return value;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr getxattr(string path, string name, byte[] value, UIntPtr size);

        private string ReadAttribute(string name)
        {
            long size = getxattr(_path, name, null, UIntPtr.Zero).ToInt64();
            if (size < 0)
                return null;
            byte[] buffer = new byte[size];
            size = getxattr(_path, name, buffer, (UIntPtr)buffer.Length).ToInt64();
            return size < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)size);
        }
    }
}
