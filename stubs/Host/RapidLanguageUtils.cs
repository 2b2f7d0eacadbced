// Stand-in for the host program's RAPID language rules: the check of a RAPID identifier.
using System.Linq;

namespace RobotStudio.Services.Rapid.Language
{
    public static class RapidLanguageUtils
    {
        /// <summary>
        /// A letter, then letters, digits or underscores, 32 characters at most.
        /// </summary>
        public static bool IsValidRapidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.Length <= 32 && IsLetter(name[0])
                && name.All(c => IsLetter(c) || (c >= '0' && c <= '9') || c == '_');
        }

        private static bool IsLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
    }
}
