// Replacement for the one type of the paid mail library's IMAP client (namespace
// Aspose.Email.Clients.Imap) that the program names: it is only a field type, always null.
namespace Aspose.Email.Clients.Imap
{
    public class ImapClient
    {
    }
}
