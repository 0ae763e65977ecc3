/*
 * Records one import issue as row number, text and source.
 */
namespace CutPlanner.IO.Import;

public sealed record ImportIssue(int RowNumber, string Text, string Source);
