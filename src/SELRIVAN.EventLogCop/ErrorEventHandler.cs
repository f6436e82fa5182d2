   
/*
 * Signature of the error events raised by collectors, alerters and the mailer.
 */
namespace SELRIVAN.EventLogCop
{
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
