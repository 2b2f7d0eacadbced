/*
 * Turns pasted tabular text without a header into signal rows. The delimiter is chosen from the
 * text, each line is split into cells, and each field's column is guessed as the column holding
 * the most cells of that field's shape. Columns are guessed from all rows together, then every row
 * is read at those columns, and any parse or shape failure rejects the whole paste. HasDuplicates
 * lets the caller check the result for names that differ only by case.
 */
using RobotStudio.Services.Rapid.Language;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SafeIOConfigurator.GUI.ViewModels.SignalEditor
{
    struct SignalPasteData
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public int? Offset { get; private set; }
        public int? DefaultValue { get; private set; }

        public SignalPasteData(string name, string description, int? offset, int? defaultValue)
        {
            // Before C# 11, a struct constructor must fully assign this before calling the
            // auto-property setters below; assigning a default value first satisfies that rule.
            this = new SignalPasteData();

            this.Name = name;
            this.Description = description;
            this.Offset = offset;
            this.DefaultValue = defaultValue;
        }
    }

    static class CSVSignalPasteDataParser
    {
        /// <summary>
        /// Text that cannot be parsed, such as a number that is no integer or too large, a row too
        /// short for a detected column, or empty input, returns false.
        /// </summary>
        public static bool TryParseString(string str, out IEnumerable<SignalPasteData> result)
        {
            try
            {
                char delimiter;
                // The return value is ignored: text containing none of the candidate delimiters is
                // split on tab, which gives one cell per line.
                TryGetDelimiter(str, out delimiter);
                // ParseColumns builds a List, so every parse exception surfaces here inside the
                // try rather than later, when the caller enumerates the result.
                result = ParseColumns(str, delimiter);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException || ex is InvalidOperationException) { }

            result = new List<SignalPasteData>();
            return false;
        }

        private static IEnumerable<SignalPasteData> ParseColumns(string text, char delimiter)
        {
            // Empty lines are dropped. The query is lazy, so each Find call below splits the text
            // again.
            var lines = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                .Select(l => l.Split(delimiter));

            // Each guess is made independently, so two fields can land on the same column. For the
            // row "DI_1,Start button,5,0", if DI_1 counts as a valid RAPID name, the name comes
            // from column 0, the description from 1, the offset from 2 and the default value from
            // 3.
            int? nameColumnIndex = FindNameColumnIndex(lines);
            int? descriptionColumnIndex = FindDescriptionColumnIndex(lines);
            int? offsetColumnIndex = FindOffsetColumnIndex(lines);
            int? defaultValueColumnIndex = FindDefaultValueColumnIndex(lines);

            var signals = new List<SignalPasteData>();
            // With no column holding a valid RAPID name, the result is an empty list and parsing
            // still succeeds.
            if (nameColumnIndex.HasValue)
            {
                foreach (var line in lines)
                {
                    string name = line[nameColumnIndex.Value];
                    string description = descriptionColumnIndex.HasValue ? line[descriptionColumnIndex.Value] : null;
                    // A row whose value in a detected numeric column is not an integer throws
                    // FormatException, or OverflowException if too large, which fails the whole
                    // paste, as a row too short for a detected column does.
                    int? offset = offsetColumnIndex.HasValue ? (int?)int.Parse(line[offsetColumnIndex.Value]) : null;
                    int? defaultValue = defaultValueColumnIndex.HasValue ? (int?)int.Parse(line[defaultValueColumnIndex.Value]) : null;

                    signals.Add(new SignalPasteData(name, description, offset, defaultValue));
                }
            }

            return signals;
        }

        private static int? FindDescriptionColumnIndex(IEnumerable<string[]> data)
        {
            return FindColumnIndex(data, s => s.Contains(" "));
        }

        private static int? FindNameColumnIndex(IEnumerable<string[]> data)
        {
            return FindColumnIndex(data, s => RapidLanguageUtils.IsValidRapidName(s));
        }

        private static int? FindDefaultValueColumnIndex(IEnumerable<string[]> data)
        {
            return FindColumnIndex(data, s =>
            {
                int number;
                // Only 0 or 1 count as default values, while offsets must exceed 1, so a cell
                // never counts toward both columns.
                return int.TryParse(s, out number) && (number == 0 || number == 1);
            });
        }

        private static int? FindOffsetColumnIndex(IEnumerable<string[]> data)
        {
            return FindColumnIndex(data, s =>
            {
                int number;
                return int.TryParse(s, out number) && number > 1;
            });
        }

        private static int? FindColumnIndex(IEnumerable<string[]> data, Func<string, bool> parseFunc)
        {
            // Sized from the longest row, so every cell of every row is counted. Empty input has no
            // rows, and Max throws InvalidOperationException.
            int[] instancesPerColumn = new int[data.Max(l => l.Length)];

            foreach (var list in data)
            {
                for (int i = 0; i < list.Length; i++)
                {
                    if (parseFunc(list[i]))
                        instancesPerColumn[i]++;
                }
            }

            // A column wins by having the most matching cells, and ties go to the lowest index:
            // counts [2, 3, 3] give index 1. When no cell matches, the result is null and that
            // field stays unset for every row.
            int max = instancesPerColumn.Max();
            if (max == 0)
                return null;

            return instancesPerColumn.Select((value, index) => new { value, index }).First(m => m.value == max).index;
        }

        internal static bool HasDuplicates(IEnumerable<SignalPasteData> pastedSignals)
        {
            // Names are compared upper-cased, so "Sig1" and "SIG1" count as duplicates; any
            // collision makes the set smaller than the input.
            var list = new HashSet<string>(pastedSignals.Select(s => s.Name.ToUpper()));

            return (list.Count != pastedSignals.Count());
        }

        private static bool TryGetDelimiter(string text, out char delimiter)
        {
            char[] delims = new[] { '\t', ',', ';', ':', '|' };
            foreach (char d in delims)
            {
                // Candidates are tried in the order listed and the first one found wins, so tab
                // beats comma when both occur. A delimiter found only as the very first character
                // does not count, since the index must be above 0.
                if (text.IndexOf(d) > 0)
                {
                    delimiter = d;
                    return true;
                }
            }

            delimiter = '\t';
            return false;
        }
    }
}
