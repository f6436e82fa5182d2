   
/*
 * Signature of the Mail events; Mailer.Send matches it and can handle them.
 */
namespace SELRIVAN.EventLogCop
{
	public delegate void MailEventHandler(object sender, MailEventArgs e);
}
