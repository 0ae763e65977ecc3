/*
 * Gives the pickers their Russian text: each option record pairs a domain value with the title a
 * list shows, and UnitNames supplies unit abbreviations and goal and effort descriptions, falling
 * back to an empty string or the enum name for unlisted values.
 */
using CutPlanner.Domain;

namespace CutPlanner.App.ViewModels;

/// <summary>
/// Being records, two options are equal only when both the value and the title match.
/// </summary>
public sealed record GoalOption( OptimizationGoal Value, string Title );
public sealed record UnitOption( LengthUnit Value, string Title );
public sealed record EffortOption( OptimizationEffort Value, string Title );

/// <summary>Russian forms of unit and goal names — presentation, not domain.</summary>
public static class UnitNames
{
    /// <summary>
    /// An unlisted unit yields an empty string, so a length is shown with no suffix.
    /// </summary>
    public static string Abbreviation( LengthUnit unit ) => unit switch
    {
        LengthUnit.Millimetre => "мм",
        LengthUnit.Centimetre => "см",
        LengthUnit.Metre => "м",
        LengthUnit.Inch => "\"",
        LengthUnit.Foot => "ft",
        _ => string.Empty
    };

    /// <summary>
    /// An unlisted goal shows its enum name instead of nothing.
    /// </summary>
    public static string Describe( OptimizationGoal goal ) => goal switch
    {
        OptimizationGoal.MinimizeWaste => "Минимум отхода",
        OptimizationGoal.MinimizeRemnants => "Минимум остатков",
        OptimizationGoal.MinimizeStockCount => "Минимум заготовок",
        OptimizationGoal.MinimizeCuts => "Минимум резов",
        OptimizationGoal.MinimizeCost => "Минимум стоимости",
        OptimizationGoal.MinimizePatterns => "Минимум схем",
        _ => goal.ToString()
    };

    /// <summary>
    /// The time limits in these titles are display text only; this method does not apply them.
    /// </summary>
    public static string Describe( OptimizationEffort effort ) => effort switch
    {
        OptimizationEffort.Fast => "Быстро — один проход",
        OptimizationEffort.Balanced => "Обычно — до 0,5 с",
        OptimizationEffort.Thorough => "Тщательно — до 3 с",
        OptimizationEffort.Maximum => "Максимум — до 15 с",
        _ => effort.ToString()
    };
}
