using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualBasic;
using Shell32;

namespace SolreVia.Shell
{
    /// <summary>
    /// Reads one file's tags, comment and rating through the shell object "Shell.Application".
    /// Made and disposed on the service's STA worker; each read runs on a helper STA thread that
    /// is waited for at most MaxWaitTime ms.
    /// </summary>
    public sealed class FileTagReader : IDisposable
    {
        /// <summary>
        /// The shell's Rating column for Folder.GetDetailsOf.
        /// </summary>
        private const int RatingColumn = 19;

        private object _shell;

        private bool _hasData;
        private List<string> _tags = new List<string>();
        private string _comments = string.Empty;
        private int _ratingNum;
        private string _ratingString = string.Empty;

        public ILogger Logger { get; set; }
        public int MaxWaitTime { get; set; } = 9000;

        public FileTagReader()
        {
            _shell = Interaction.CreateObject("Shell.Application");
        }

        public bool HasData
        {
            get { return _hasData; }
        }

        public List<string> Tags
        {
            get { return _tags; }
        }

        public string Comments
        {
            get { return _comments; }
        }

        /// <summary>
        /// 0 to 99, as the shell gives it; 0 when the file has no rating.
        /// </summary>
        public int RatingNum
        {
            get { return _ratingNum; }
        }

        public string RatingString
        {
            get { return _ratingString; }
        }

        /// <summary>
        /// Clears the previous results, then sets them only when the read finished within
        /// MaxWaitTime. A late read is logged and left to end on its own.
        /// </summary>
        public void ReadFileTags(string filePath)
        {
            _tags.Clear();
            _comments = string.Empty;
            _ratingNum = 0;
            _ratingString = string.Empty;
            _hasData = false;

            List<string> tags = new List<string>();
            string comments = string.Empty;
            int ratingNum = 0;
            string ratingString = string.Empty;
            Thread tr = new Thread(() =>
            {
                try
                {
                    Folder folder = Interaction.CallByName(_shell, "NameSpace", CallType.Method, Path.GetDirectoryName(Path.GetFullPath(filePath))) as Folder;
                    FolderItem2 item = folder?.ParseName(Path.GetFileName(filePath)) as FolderItem2;
                    if (item == null)
                    {
                        Logger?.WriteLine("[FileTagReader]: File not found: " + filePath);
                        return;
                    }
                    if (item.ExtendedProperty("System.Keywords") is string[] keywords)
                        tags.AddRange(keywords);
                    comments = item.ExtendedProperty("System.Comment") as string ?? string.Empty;
                    ratingNum = Convert.ToInt32(item.ExtendedProperty("System.Rating") ?? 0);
                    ratingString = folder.GetDetailsOf(item, RatingColumn) ?? string.Empty;
                }
                catch (Exception ex)
                {
                    Logger?.WriteLine("[FileTagReader]: " + filePath + ": " + ex.Message);
                }
            });
            tr.IsBackground = true;
            tr.SetApartmentState(ApartmentState.STA);
            tr.Start();
            if (!tr.Join(MaxWaitTime))
            {
                Logger?.WriteLine("[FileTagReader]: Reading " + filePath + " took longer than " + MaxWaitTime + " ms");
                return;
            }

            _tags.AddRange(tags);
            _comments = comments;
            _ratingNum = ratingNum;
            _ratingString = ratingString;
            _hasData = _tags.Count > 0 || _comments.Length > 0 || _ratingNum > 0;
        }

        public void Dispose()
        {
            if (_shell != null && Marshal.IsComObject(_shell))
                Marshal.ReleaseComObject(_shell);
            _shell = null;
        }
    }
}
