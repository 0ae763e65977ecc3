/*
 * Works out which spreadsheet column holds length, quantity, label and other roles. Header text is
 * lower-cased, split into tokens and matched against word lists. Content statistics then fill in
 * columns the header left unassigned. DetectHeaderRow finds a header index using RoleFromHeader,
 * and Detect combines header roles with what FillFromContent infers from the sample rows.
 */
using CutPlanner.Domain;
using CutPlanner.Domain.Text;
using System.Text.RegularExpressions;

namespace CutPlanner.IO.Import;

public static partial class ColumnDetector
{
    // Header words, lower-cased. Matching beyond exact equality is reserved for tokens
    // long enough to be unambiguous (>= 5 characters sharing a stem of at least five).
    private static readonly Dictionary<ColumnRole, string[]> Synonyms = new()
    {
        [ColumnRole.Length] = ["длина", "дл", "размер", "длинна", "l", "length", "size", "len", "dimension"],
        [ColumnRole.Quantity] = ["кол", "колво", "количество", "шт", "штук", "штуки", "qty", "quantity", "count", "pcs", "pieces", "amount", "num"],
        [ColumnRole.Label] = ["наименование", "название", "позиция", "поз", "обозначение", "деталь", "метка", "маркировка", "примечание", "label", "name", "part", "item", "position", "mark", "description", "ref"],
        [ColumnRole.Material] = ["материал", "профиль", "сечение", "марка", "номенклатура", "цвет", "диаметр", "труба", "material", "profile", "group", "grade", "section", "colour", "color", "diameter"],
        [ColumnRole.Price] = ["цена", "стоимость", "price", "cost", "rate"],
        [ColumnRole.Priority] = ["приоритет", "priority"]
    };

    /// <summary>
    /// Angle words only count together with a left or right word, so "угол" alone matches nothing
    /// here and falls through to the synonym table.
    /// </summary>
    private static readonly string[] AngleWords = ["угол", "запил", "angle", "miter", "mitre"];
    private static readonly string[] LeftWords = ["л", "лев", "левый", "слева", "left"];
    private static readonly string[] RightWords = ["п", "прав", "правый", "справа", "right"];

    /// <summary>First row (among the first 20) that looks like a header; rows above it are preamble.</summary>
    public static int DetectHeaderRow(IReadOnlyList<IReadOnlyList<string>> rows)
    {
        // Only the first 20 rows are scanned, and an empty row list returns -1 at once.
        var limit = Math.Min(rows.Count, 20);
        for (var index = 0; index < limit; index++)
        {
            var recognised = rows[index].Count(cell => RoleFromHeader(cell) != ColumnRole.Ignore);
            // Two recognised cells are needed, so a data row where one cell happens to match a
            // word, such as a part named "profile", is not taken as the header.
            if (recognised >= 2)
            {
                return index;
            }
        }

        return -1;
    }

    public static IReadOnlyList<ColumnRole> Detect(IReadOnlyList<string>? header, IReadOnlyList<IReadOnlyList<string>> sampleRows, LengthUnit defaultUnit)
    {
        // Width follows the widest row, so columns to the right of the header are not dropped.
        var width = Math.Max(header?.Count ?? 0, sampleRows.Count == 0 ? 0 : sampleRows.Max(row => row.Count));
        var roles = new ColumnRole[width];

        if (header != null)
        {
            for (var column = 0; column < width; column++)
            {
                // Columns to the right of the header's last cell get Ignore, which leaves them
                // open for content inference.
                roles[column] = column < header.Count ? RoleFromHeader(header[column]) : ColumnRole.Ignore;
            }
        }

        // Content inference runs second, so it only fills columns still Ignore and roles the
        // header did not supply.
        FillFromContent(roles, sampleRows, defaultUnit);
        return roles;
    }

    /// <summary>A single column's meaning based on its own text alone.</summary>
    public static ColumnRole RoleFromHeader(string header)
    {
        var tokens = Tokenize(header);
        if (tokens.Count == 0)
        {
            return ColumnRole.Ignore;
        }

        // An explicit left/right angle column must be checked first: "л" and "п" alone
        // do not identify an angle, but "угол_лев" does.
        if (tokens.Any(token => AnyMatch(token, AngleWords)))
        {
            if (tokens.Any(token => AnyMatch(token, LeftWords)))
            {
                return ColumnRole.AngleLeft;
            }

            if (tokens.Any(token => AnyMatch(token, RightWords)))
            {
                return ColumnRole.AngleRight;
            }
        }

        // The first role whose word list matches any token wins, so a header like "длина шт"
        // yields Length rather than Quantity.
        foreach (var (role, words) in Synonyms)
        {
            if (tokens.Any(token => AnyMatch(token, words)))
            {
                return role;
            }
        }

        return ColumnRole.Ignore;
    }

    private static bool AnyMatch(string token, string[] words) => words.Any(word => Matches(token, word));

    private static bool Matches(string token, string word)
    {
        // Exact equality works at any length, which is the only way short words like "l" or "шт"
        // can match.
        if (string.Equals(token, word, StringComparison.Ordinal))
        {
            return true;
        }

        if (token.Length < 5 || word.Length < 5)
        {
            return false;
        }

        // Counts the common prefix, e.g. "позиции" against "позиция" shares "позици" (6
        // characters) and matches, while "длина" and "длинна" share only 4.
        var shared = 0;
        while (shared < token.Length && shared < word.Length && token[shared] == word[shared])
        {
            shared++;
        }

        // A shared stem of at least five characters followed by different tails is
        // treated as the same word in another inflection.
        return shared >= 5;
    }

    /// <summary>
    /// Covers columns the header did not identify, including a spreadsheet with no header
    /// at all: look at what the columns actually contain instead.
    /// </summary>
    private static void FillFromContent(ColumnRole[] roles, IReadOnlyList<IReadOnlyList<string>> sampleRows, LengthUnit defaultUnit)
    {
        if (sampleRows.Count == 0)
        {
            return;
        }

        var stats = Enumerable.Range(0, roles.Length)
            .Select(column => ColumnStatistics.Collect(sampleRows, column, defaultUnit))
            .ToList();

        // Candidates are columns still Ignore whose sample values are at least 80% parseable
        // lengths.
        var numericUnassigned = stats
            .Select((stat, column) => (stat, column))
            .Where(x => roles[x.column] == ColumnRole.Ignore && x.stat.IsMostlyNumeric)
            .ToList();

        int? quantityColumn = null;

        // The smaller of two numeric columns is the count; the larger holds dimensions.
        // One numeric column only is ambiguous, so it is treated as the length.
        if (!roles.Contains(ColumnRole.Quantity) && (numericUnassigned.Count > 1 || roles.Contains(ColumnRole.Length)))
        {
            // Picks the count-like candidate with the smallest average, or null when none
            // qualifies.
            quantityColumn = numericUnassigned
                .Where(x => x.stat.LooksLikeCount)
                .OrderBy(x => x.stat.Average)
                .Select(x => (int?)x.column)
                .FirstOrDefault();
        }

        if (!roles.Contains(ColumnRole.Length))
        {
            // Takes the candidate with the largest average other than the quantity column. When
            // quantityColumn is null, every candidate passes the filter.
            var lengthColumn = numericUnassigned
                .Where(x => x.column != quantityColumn)
                .OrderByDescending(x => x.stat.Average)
                .Select(x => (int?)x.column)
                .FirstOrDefault();

            if (lengthColumn != null)
            {
                roles[lengthColumn.Value] = ColumnRole.Length;
            }
        }

        if (quantityColumn != null)
        {
            roles[quantityColumn.Value] = ColumnRole.Quantity;
        }

        if (!roles.Contains(ColumnRole.Label))
        {
            // The leftmost unassigned column with fewer than half numeric values becomes the
            // label.
            var labelColumn = stats
                .Select((stat, column) => (stat, column))
                .Where(x => roles[x.column] == ColumnRole.Ignore && x.stat.IsMostlyText)
                .Select(x => (int?)x.column)
                .FirstOrDefault();

            if (labelColumn != null)
            {
                roles[labelColumn.Value] = ColumnRole.Label;
            }
        }
    }

    /// <summary>
    /// Splits on runs of anything that is not a letter or digit, so "Угол_лев." becomes "угол" and
    /// "лев".
    /// </summary>
    private static List<string> Tokenize(string header)
        => string.IsNullOrWhiteSpace(header)
            ? []
            : TokenPattern()
                .Split(header.ToLowerInvariant())
                .Where(token => token.Length > 0)
                .ToList();

    [GeneratedRegex(@"[^\p{L}\p{Nd}]+", RegexOptions.CultureInvariant)]
    private static partial Regex TokenPattern();

    private sealed record ColumnStatistics(int Values, int Numeric, int Integers, decimal Average, int MaxInteger)
    {
        /// <summary>
        /// Integer form of "at least 80%": 4 numeric of 5 values gives 20 &gt;= 20.
        /// </summary>
        public bool IsMostlyNumeric => Values > 0 && Numeric * 5 >= Values * 4;
        /// <summary>
        /// Fewer than half numeric; a column between 50% and 80% numeric is neither text nor
        /// numeric.
        /// </summary>
        public bool IsMostlyText => Values > 0 && Numeric * 2 < Values;
        /// <summary>
        /// Every numeric value must be a whole number and none may exceed 999.
        /// </summary>
        public bool LooksLikeCount => IsMostlyNumeric && Integers == Numeric && MaxInteger <= 999;

        public static ColumnStatistics Collect(IReadOnlyList<IReadOnlyList<string>> rows, int column, LengthUnit defaultUnit)
        {
            var values = 0;
            var numeric = 0;
            var integers = 0;
            var sum = 0m;
            var maxInteger = 0;

            foreach (var row in rows)
            {
                if (column >= row.Count || string.IsNullOrWhiteSpace(row[column]))
                {
                    continue;
                }

                values++;

                // Averages use millimetres from LengthParser with the default unit, while the
                // integer test uses the raw number as written.
                if (LengthParser.TryParse(row[column], defaultUnit, out var length))
                {
                    numeric++;
                    sum += length.Millimetres;

                    if (LengthParser.TryParseNumber(row[column], out var number)
                        && decimal.Truncate(number) == number)
                    {
                        integers++;
                        // Numbers above int.MaxValue are capped before the cast.
                        maxInteger = Math.Max(maxInteger, (int)Math.Min(number, int.MaxValue));
                    }
                }
            }

            // A column with no numeric values averages 0.
            return new ColumnStatistics(values, numeric, integers, numeric == 0 ? 0m : sum / numeric, maxInteger);
        }
    }
}
