/*
 * Exports messages to an IMAP server in three public steps, called in order. ConnectImap produces
 * a logged-in Imap object and the server's folder delimiter. CreateImapFolder builds the
 * destination folder with that delimiter. UploadImapMessage then appends each message to that
 * folder. The private ConnectAndLogin does the connect, the login and the delimiter lookup and
 * turns failures into the codes 0 to 3; both the first connection and the reconnect after a
 * dropped upload go through it. Failures are logged with a tag naming the method and step, and are
 * reported as return codes.
 */
using System;
using MailBee.ImapMail;

namespace EMLConverter
{
    /// <summary>
    /// IMAP export: connect and log in (ConnectImap), create the destination folder
    /// (CreateImapFolder), upload a message (UploadImapMessage).
    /// </summary>
    public partial class Class1
    {
        /// <summary>
        /// Connects to the server and logs in. 0 connected (objImap set, delimiter = the server's
        /// folder delimiter), 1 login refused, 2 host not found, refused or timed out, 3 any other
        /// failure (also a port that is no number). On failure objImap is null.
        /// </summary>
        public int ConnectImap(string email, string pass, string host, string port, ref Imap objImap, ref string delimiter)
        {
            // A connection left from an earlier run is closed first.
            if (objImap != null)
            {
                // A failed Disconnect is only logged, because the old object is dropped either way
                // and a broken old session cannot block the new connection.
                try
                {
                    objImap.Disconnect();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in C1.ConnectImap00");
                }
                objImap = null;
            }

            int iPort = 0;
            // The port must parse and fall in 1..65535: "993" passes, while "0", "70000" or "abc"
            // return 3 before any Imap object is created.
            if (int.TryParse(port, out iPort) == false || iPort <= 0 || iPort > 65535)
            {
                Log.WriteErrorLog(" IMAP port is no number: " + port + " in C1.ConnectImap");
                return 3;
            }

            Imap imap = null;
            try
            {
                imap = new Imap();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.ConnectImap01");
                return 3;
            }

            // ConnectAndLogin closes its own failed connections, so on a nonzero code the new
            // object is just dropped and objImap stays null, as it was cleared above.
            int iRet = ConnectAndLogin(imap, email, pass, host, iPort, ref delimiter);
            if (iRet == 0)
            {
                objImap = imap;
            }
            return iRet;
        }

        /// <summary>
        /// Creates the folder path on the server, level by level, the levels separated by the
        /// server's delimiter; existing levels are kept and empty levels are left out (folderPath
        /// becomes the path without them). 0 when the folder exists afterwards, 1 otherwise.
        /// </summary>
        public int CreateImapFolder(ref string folderPath, Imap objImap, string delimiter)
        {
            if (objImap == null || folderPath == null)
            {
                return 1;
            }
            if (delimiter == null)
            {
                delimiter = "";
            }

            // With delimiter "/" and folderPath "/Export//Inbox/", the levels are "", "Export",
            // "", "Inbox", "". The empty ones are skipped, strPath grows to "Export" and then
            // "Export/Inbox", and folderPath is rewritten to that.
            string[] levels;
            if (delimiter.Length > 0)
            {
                levels = folderPath.Split(new string[] { delimiter }, StringSplitOptions.None);
            }
            else
            {
                // With no delimiter known, the whole path is treated as one level and created
                // under a single name.
                levels = new string[] { folderPath };
            }

            string strPath = "";
            for (int i = 0; i < levels.Length; i++)
            {
                if (levels[i].Length == 0)
                {
                    continue;
                }

                // Each pass extends the prefix by one level, so each parent is checked and created
                // before its child.
                if (strPath.Length == 0)
                {
                    strPath = levels[i];
                }
                else
                {
                    strPath = strPath + delimiter + levels[i];
                }

                try
                {
                    if (objImap.FolderExists(strPath) == false)
                    {
                        objImap.CreateFolder(strPath);
                    }
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in C1.CreateImapFolder01");
                    return 1;
                }
            }

            // Every level was empty, for example "" or "//", so nothing was created.
            if (strPath.Length == 0)
            {
                return 1;
            }
            // The caller gets back the normalized name that actually exists, and should upload to
            // that name.
            folderPath = strPath;

            try
            {
                // A final check that the deepest level exists; an exception here is only logged
                // and ends in 1.
                if (objImap.FolderExists(strPath))
                {
                    return 0;
                }
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.CreateImapFolder02");
            }
            return 1;
        }

        /// <summary>
        /// Appends the message to the folder. When the connection has dropped, connects and logs
        /// in again once with the given account and tries once more. 0 when stored, 1 otherwise.
        /// </summary>
        public int UploadImapMessage(Aspose.Email.MailMessage message, Imap objImap, string folderPath, string email, string pass, string host, string port, ref string delimiter)
        {
            if (message == null || objImap == null || folderPath == null)
            {
                return 1;
            }

            MimeKit.MimeMessage mimeMessage = null;
            try
            {
                mimeMessage = message.ToMimeMessage();
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.UploadImapMessage01");
                return 1;
            }
            if (mimeMessage == null)
            {
                return 1;
            }

            // Marks a first attempt that failed on the connection, as opposed to any other error.
            bool bDropped = false;
            try
            {
                objImap.UploadMessage(mimeMessage, folderPath);
                return 0;
            }
            catch (MailBee.MailBeeConnectionException es)
            {
                bDropped = true;
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.UploadImapMessage02");
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.UploadImapMessage03");
            }

            // Another error while the session is still logged in counts as a refusal of this
            // message, so there is no retry. A connection error, or any error that leaves the
            // session logged out, goes on to reconnect.
            if (bDropped == false && objImap.IsLoggedIn)
            {
                return 1;
            }

            // The connection dropped: one new connection on the same object, then one more try.
            int iPort = 0;
            // A port that does not parse ends the retry with 1.
            if (int.TryParse(port, out iPort) == false)
            {
                return 1;
            }
            // Reconnects on the same object, so the caller's reference still points at the live
            // session; delimiter is refreshed through ref.
            if (ConnectAndLogin(objImap, email, pass, host, iPort, ref delimiter) != 0)
            {
                return 1;
            }

            try
            {
                // This is the second and last attempt; any failure now returns 1.
                objImap.UploadMessage(mimeMessage, folderPath);
                return 0;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.UploadImapMessage04");
            }
            return 1;
        }

        /// <summary>
        /// Connects and logs in with this object; the codes of ConnectImap.
        /// </summary>
        private int ConnectAndLogin(Imap imap, string email, string pass, string host, int iPort, ref string delimiter)
        {
            // A failed connect returns at once and never reaches the Disconnect step below.
            try
            {
                imap.Connect(host, iPort);
            }
            catch (MailBee.MailBeeConnectionException es)
            {
                // host not found, connection refused or timed out
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin02");
                return 2;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin03");
                return 3;
            }

            // The login result is stored instead of returned, so a refused login still reaches the
            // Disconnect cleanup below.
            int iRet = 0;
            try
            {
                imap.Login(email, pass);
            }
            catch (MailBee.MailBeeLoginBadCredentialsException es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin04");
                iRet = 1;
            }
            catch (MailBee.MailBeeConnectionException es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin05");
                iRet = 2;
            }
            catch (Exception es)
            {
                string strError = string.Format("{0} exception caught", es);
                Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin06");
                iRet = 3;
            }

            // The delimiter is read only after a successful login; if the read fails, the code
            // becomes 3 and delimiter keeps its old value.
            if (iRet == 0)
            {
                try
                {
                    delimiter = imap.GetFolderDelimiter();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin07");
                    iRet = 3;
                }
            }

            // Any nonzero code closes the connection, so a failed object is not left half-open;
            // ConnectImap drops it, and UploadImapMessage returns 1.
            if (iRet != 0)
            {
                try
                {
                    imap.Disconnect();
                }
                catch (Exception es)
                {
                    string strError = string.Format("{0} exception caught", es);
                    Log.WriteErrorLog(" " + strError + " in C1.ConnectAndLogin08");
                }
            }
            return iRet;
        }
    }
}
