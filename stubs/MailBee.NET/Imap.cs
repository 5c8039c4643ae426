// Replacement for the members of the paid IMAP client library (namespace MailBee.ImapMail,
// class Imap) that the program calls. It is not that library: each member hands the work to
// MailKit's ImapClient, and MailKit's failures are turned into the exception types below so
// that the caller can tell a refused login, an unreachable host and any other failure apart.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace MailBee
{
    /// <summary>Any failure of the IMAP client.</summary>
    public class MailBeeException : Exception
    {
        public MailBeeException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The server refused the account name or the password.</summary>
    public class MailBeeLoginBadCredentialsException : MailBeeException
    {
        public MailBeeLoginBadCredentialsException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The host was not found, refused the connection, or the connection dropped.</summary>
    public class MailBeeConnectionException : MailBeeException
    {
        public MailBeeConnectionException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>The server did not answer within the client's time-out.</summary>
    public class MailBeeSocketTimeoutException : MailBeeConnectionException
    {
        public MailBeeSocketTimeoutException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace MailBee.ImapMail
{
    public class Imap
    {
        private readonly ImapClient client;

        public Imap()
        {
            client = new ImapClient();
            // Time-out of connecting and of every command, in milliseconds.
            client.Timeout = 20000;
            // The certificate of the server is accepted whatever it is: the servers this program
            // is pointed at (and the test server) may use a self-signed certificate.
            client.ServerCertificateValidationCallback = AcceptAnyCertificate;
        }

        private static bool AcceptAnyCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }

        public bool IsLoggedIn
        {
            get { return client.IsConnected && client.IsAuthenticated; }
        }

        /// <summary>Port 993 is TLS from the start; any other port uses STARTTLS when the server offers it.</summary>
        public bool Connect(string serverName, int port)
        {
            try
            {
                if (client.IsConnected)
                {
                    client.Disconnect(false);
                }
                SecureSocketOptions options = port == 993 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTlsWhenAvailable;
                client.Connect(serverName, port, options);
                return true;
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        public bool Login(string accountName, string password)
        {
            try
            {
                client.Authenticate(accountName, password);
                return true;
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        /// <summary>The server's hierarchy delimiter (from its personal namespace), as a string;
        /// "" when the server has no hierarchy.</summary>
        public string GetFolderDelimiter()
        {
            try
            {
                char separator = '\0';
                if (client.PersonalNamespaces.Count > 0)
                {
                    separator = client.PersonalNamespaces[0].DirectorySeparator;
                }
                if (separator == '\0')
                {
                    separator = client.Inbox.DirectorySeparator;
                }
                if (separator == '\0')
                {
                    return "";
                }
                return separator.ToString();
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        /// <summary>True when the folder of this full path (levels joined by the server's delimiter) exists.</summary>
        public bool FolderExists(string folderName)
        {
            try
            {
                client.GetFolder(folderName);
                return true;
            }
            catch (FolderNotFoundException)
            {
                return false;
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        /// <summary>Creates the last level of this full path; the levels above it must exist.</summary>
        public bool CreateFolder(string folderName)
        {
            try
            {
                string delimiter = GetFolderDelimiter();
                IMailFolder parent;
                string name = folderName;
                int last = delimiter.Length > 0 ? folderName.LastIndexOf(delimiter, StringComparison.Ordinal) : -1;
                if (last > 0)
                {
                    parent = client.GetFolder(folderName.Substring(0, last));
                    name = folderName.Substring(last + delimiter.Length);
                }
                else if (client.PersonalNamespaces.Count > 0)
                {
                    parent = client.GetFolder(client.PersonalNamespaces[0]);
                }
                else
                {
                    parent = client.GetFolder(new FolderNamespace('\0', ""));
                }
                parent.Create(name, true);
                return true;
            }
            catch (MailBeeException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        /// <summary>Appends the message to the folder of this full path, without flags, dated by its Date header.</summary>
        public bool UploadMessage(MimeMessage message, string folderName)
        {
            try
            {
                IMailFolder folder = client.GetFolder(folderName);
                if (message.Date != DateTimeOffset.MinValue)
                {
                    folder.Append(message, MessageFlags.None, message.Date);
                }
                else
                {
                    folder.Append(message, MessageFlags.None);
                }
                return true;
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        public bool Disconnect()
        {
            try
            {
                if (client.IsConnected)
                {
                    client.Disconnect(true);
                }
                return true;
            }
            catch (Exception e)
            {
                throw Translate(e);
            }
        }

        private static MailBeeException Translate(Exception e)
        {
            if (e is MailBeeException)
            {
                return (MailBeeException)e;
            }
            if (e is AuthenticationException)
            {
                return new MailBeeLoginBadCredentialsException("The server refused the login: " + e.Message, e);
            }
            if (e is TimeoutException || e is OperationCanceledException)
            {
                return new MailBeeSocketTimeoutException("The server did not answer in time: " + e.Message, e);
            }
            SocketException socketError = e as SocketException;
            if (socketError == null && e is IOException)
            {
                socketError = e.InnerException as SocketException;
            }
            if (socketError != null && socketError.SocketErrorCode == SocketError.TimedOut)
            {
                return new MailBeeSocketTimeoutException("The server did not answer in time: " + e.Message, e);
            }
            if (socketError != null || e is IOException || e is ServiceNotConnectedException)
            {
                return new MailBeeConnectionException("No connection to the server: " + e.Message, e);
            }
            return new MailBeeException(e.Message, e);
        }
    }
}
