using System;
using System.Collections.Generic;
using System.IO;

namespace EMLConverter
{
    /// <summary>
    /// The converters that write mail stores: MBOX (8), Thunderbird (9) and PST (0).
    /// </summary>
    public partial class Class1
    {
        /// <summary>
        /// MBOX, a file item: opens strDestPath/&lt;file name&gt;.mbox (made unique) and its writer.
        /// FL is the destination, FT the mbox file. 0 ok, 1 failed.
        /// </summary>
        public int OpenMboxForFile(string itemName, string strDestPath, ref string FL, ref string FT, ref FileStream mboxStream, ref Aspose.Email.Storage.Mbox.MboxrdStorageWriter writer)
        {
            return OpenMbox(strDestPath, Path.GetFileNameWithoutExtension(itemName), ref FL, ref FT, ref mboxStream, ref writer, "C1.OpenMboxForFile");
        }

        /// <summary>
        /// MBOX, a folder item: opens &lt;folder name&gt;.mbox (made unique) inside strDestPath, the
        /// item's own folder. A folder without messages gets no mbox. 0 ok, 1 failed.
        /// </summary>
        public int OpenMboxForFolder(string itemName, string strDestPath, ref string FL, ref string FT, ref FileStream mboxStream, ref Aspose.Email.Storage.Mbox.MboxrdStorageWriter writer, List<int> TotFilesPerFolderCountList, int indexRef)
        {
            if (TotFilesPerFolderCountList != null && indexRef >= 0 && indexRef < TotFilesPerFolderCountList.Count && TotFilesPerFolderCountList[indexRef] <= 0)
            {
                FL = strDestPath;
                return 0;
            }
            return OpenMbox(strDestPath, Path.GetFileName(itemName.TrimEnd('/')), ref FL, ref FT, ref mboxStream, ref writer, "C1.OpenMboxForFolder");
        }

        /// <summary>
        /// Opens a new mbox file and its writer, which owns the stream: mboxStream stays null, since
        /// the worker closes mboxStream before it disposes the writer.
        /// </summary>
        private int OpenMbox(string strDestPath, string strName, ref string FL, ref string FT, ref FileStream mboxStream, ref Aspose.Email.Storage.Mbox.MboxrdStorageWriter writer, string strWhere)
        {
            FileStream fs = null;
            try
            {
                Directory.CreateDirectory(strDestPath);
                string strMbox = GetUniqueFilePath(strDestPath, ToSafeName(strName), ".mbox");
                fs = new FileStream(strMbox, FileMode.CreateNew, FileAccess.Write);
                writer = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(fs, false);
                mboxStream = null;
                FL = strDestPath;
                FT = strMbox;
                return 0;
            }
            catch (Exception es)
            {
                if (fs != null)
                {
                    fs.Dispose();
                }
                writer = null;
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in " + strWhere);
                return 1;
            }
        }

        /// <summary>
        /// Thunderbird, a folder item: opens its mbox at its place in the .sbd tree below
        /// TBProfilePath ("in/sub" -> in.sbd/sub), making the parents' empty mbox files and .sbd
        /// folders as Thunderbird lays them out. 0 ok, 1 failed, 2 no profile path.
        /// </summary>
        public int OpenThunderbirdFolder(int iNoTBProfileFlag, string strDestPath, string TBProfilePath, List<string> inputListFinRoot, int indexRef, string itemName, ref FileStream tbFolderStream, ref Aspose.Email.Storage.Mbox.MboxrdStorageWriter TBWriter)
        {
            if (iNoTBProfileFlag == 1 || string.IsNullOrEmpty(TBProfilePath))
            {
                return 2;
            }
            try
            {
                string[] names = itemName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length == 0 || !Directory.Exists(TBProfilePath))
                {
                    return 1;
                }
                string strDir = TBProfilePath;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    string strParent = Path.Combine(strDir, ToSafeName(names[i]));
                    if (!File.Exists(strParent))
                    {
                        new FileStream(strParent, FileMode.OpenOrCreate, FileAccess.Write).Dispose();
                    }
                    strDir = strParent + ConstantsDll.FiveNine;
                    Directory.CreateDirectory(strDir);
                }
                tbFolderStream = new FileStream(Path.Combine(strDir, ToSafeName(names[names.Length - 1])), FileMode.Append, FileAccess.Write);
                TBWriter = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(tbFolderStream, false);
                return 0;
            }
            catch (Exception es)
            {
                if (tbFolderStream != null)
                {
                    tbFolderStream.Dispose();
                    tbFolderStream = null;
                }
                TBWriter = null;
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.OpenThunderbirdFolder");
                return 1;
            }
        }

        /// <summary>
        /// Thunderbird: appends the message to its folder's mbox (TBWriter), or to the root mbox
        /// (writer) for a file item. 0 written, 1 failed.
        /// </summary>
        public int AppendThunderbirdMessage(int isDir, Aspose.Email.MailMessage message, ref Aspose.Email.Storage.Mbox.MboxrdStorageWriter TBWriter, ref Aspose.Email.Storage.Mbox.MboxrdStorageWriter writer)
        {
            try
            {
                Aspose.Email.Storage.Mbox.MboxrdStorageWriter target = isDir == 1 ? TBWriter : writer;
                if (target == null || message == null)
                {
                    return 1;
                }
                target.WriteMessage(message);
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.AppendThunderbirdMessage");
                return 1;
            }
        }

        /// <summary>
        /// PST, a folder item: walks from folderInfo (the root) down the item's path ("in/sub" ->
        /// in, then sub), reusing the folders that exist and adding the others; folderInfo ends on
        /// the deepest. 0 ok, 1 when it cannot.
        /// </summary>
        public int FindOrAddPstFolder(string itemName, ref Aspose.Email.Storage.Pst.FolderInfo folderInfo)
        {
            try
            {
                string[] names = (itemName ?? "").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (folderInfo == null || names.Length == 0)
                {
                    return 1;
                }
                Aspose.Email.Storage.Pst.FolderInfo folder = folderInfo;
                foreach (string strName in names)
                {
                    Aspose.Email.Storage.Pst.FolderInfo sub = folder.GetSubFolder(strName, true);
                    folder = sub != null ? sub : folder.AddSubFolder(strName);
                }
                folderInfo = folder;
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.FindOrAddPstFolder");
                return 1;
            }
        }
    }
}
