/*
 * Asynchronously reports whether a named option is present.
 */
using System.Threading.Tasks;

namespace SafeIOConfigurator.XML
{
    public interface IOptionChecker
    {
        Task<bool> IsOptionPresent(string option);
    }
}
