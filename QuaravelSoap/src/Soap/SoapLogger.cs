/*
 * Receives one-line SOAP event text, such as request summaries and exception messages.
 */
namespace Quaravel.Soap
{
    public interface SoapLogger
    {
        void logSoapEvent(string message);
    }
}
