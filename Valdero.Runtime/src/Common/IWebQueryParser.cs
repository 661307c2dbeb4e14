/*
 * Turns the raw text of a web response into an address string for WebQueryResolver.
 */
namespace Valdero.Runtime.Common
{
    public interface IWebQueryParser
    {
        string Parse(string originalData);
    }
}
