namespace CutPlanner.IO.Resources
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CutPlanner.IO.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Amount {
            get {
                return ResourceManager.GetString("Amount", resourceCulture);
            }
        }
        
        internal static string CalculationDate {
            get {
                return ResourceManager.GetString("CalculationDate", resourceCulture);
            }
        }
        
        internal static string CalculationSettings {
            get {
                return ResourceManager.GetString("CalculationSettings", resourceCulture);
            }
        }
        
        internal static string Cost {
            get {
                return ResourceManager.GetString("Cost", resourceCulture);
            }
        }
        
        internal static string CuttingPatterns {
            get {
                return ResourceManager.GetString("CuttingPatterns", resourceCulture);
            }
        }
        
        internal static string DefaultSheetName {
            get {
                return ResourceManager.GetString("DefaultSheetName", resourceCulture);
            }
        }
        
        internal static string FromRemnant {
            get {
                return ResourceManager.GetString("FromRemnant", resourceCulture);
            }
        }
        
        internal static string FromStock {
            get {
                return ResourceManager.GetString("FromStock", resourceCulture);
            }
        }
        
        internal static string ImportLengthUnreadable {
            get {
                return ResourceManager.GetString("ImportLengthUnreadable", resourceCulture);
            }
        }
        
        internal static string ImportNoLengthColumn {
            get {
                return ResourceManager.GetString("ImportNoLengthColumn", resourceCulture);
            }
        }
        
        internal static string ImportQuantityUnreadable {
            get {
                return ResourceManager.GetString("ImportQuantityUnreadable", resourceCulture);
            }
        }
        
        internal static string Kerf {
            get {
                return ResourceManager.GetString("Kerf", resourceCulture);
            }
        }
        
        internal static string Label {
            get {
                return ResourceManager.GetString("Label", resourceCulture);
            }
        }
        
        internal static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        internal static string Material {
            get {
                return ResourceManager.GetString("Material", resourceCulture);
            }
        }
        
        internal static string MinimumUsableRemnant {
            get {
                return ResourceManager.GetString("MinimumUsableRemnant", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NotPlaced {
            get {
                return ResourceManager.GetString("NotPlaced", resourceCulture);
            }
        }
        
        internal static string NumberSign {
            get {
                return ResourceManager.GetString("NumberSign", resourceCulture);
            }
        }
        
        internal static string Offset {
            get {
                return ResourceManager.GetString("Offset", resourceCulture);
            }
        }
        
        internal static string Parts {
            get {
                return ResourceManager.GetString("Parts", resourceCulture);
            }
        }
        
        internal static string Pattern {
            get {
                return ResourceManager.GetString("Pattern", resourceCulture);
            }
        }
        
        internal static string PdfCost {
            get {
                return ResourceManager.GetString("PdfCost", resourceCulture);
            }
        }
        
        internal static string PdfDate {
            get {
                return ResourceManager.GetString("PdfDate", resourceCulture);
            }
        }
        
        internal static string PdfFontMissing {
            get {
                return ResourceManager.GetString("PdfFontMissing", resourceCulture);
            }
        }
        
        internal static string PdfLayoutHeader {
            get {
                return ResourceManager.GetString("PdfLayoutHeader", resourceCulture);
            }
        }
        
        internal static string PdfLayoutSummary {
            get {
                return ResourceManager.GetString("PdfLayoutSummary", resourceCulture);
            }
        }
        
        internal static string PdfSettings {
            get {
                return ResourceManager.GetString("PdfSettings", resourceCulture);
            }
        }
        
        internal static string PdfStockAndPatterns {
            get {
                return ResourceManager.GetString("PdfStockAndPatterns", resourceCulture);
            }
        }
        
        internal static string PdfUsableRemnant {
            get {
                return ResourceManager.GetString("PdfUsableRemnant", resourceCulture);
            }
        }
        
        internal static string PdfUtilization {
            get {
                return ResourceManager.GetString("PdfUtilization", resourceCulture);
            }
        }
        
        internal static string PdfWaste {
            get {
                return ResourceManager.GetString("PdfWaste", resourceCulture);
            }
        }
        
        internal static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }
        
        internal static string ProjectFileDamaged {
            get {
                return ResourceManager.GetString("ProjectFileDamaged", resourceCulture);
            }
        }
        
        internal static string ProjectFileEmpty {
            get {
                return ResourceManager.GetString("ProjectFileEmpty", resourceCulture);
            }
        }
        
        internal static string ProjectFileNewer {
            get {
                return ResourceManager.GetString("ProjectFileNewer", resourceCulture);
            }
        }
        
        internal static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        internal static string Remnant {
            get {
                return ResourceManager.GetString("Remnant", resourceCulture);
            }
        }
        
        internal static string RemnantLength {
            get {
                return ResourceManager.GetString("RemnantLength", resourceCulture);
            }
        }
        
        internal static string RemnantSuffix {
            get {
                return ResourceManager.GetString("RemnantSuffix", resourceCulture);
            }
        }
        
        internal static string RenderRemnant {
            get {
                return ResourceManager.GetString("RenderRemnant", resourceCulture);
            }
        }
        
        internal static string Repetitions {
            get {
                return ResourceManager.GetString("Repetitions", resourceCulture);
            }
        }
        
        internal static string SheetCutList {
            get {
                return ResourceManager.GetString("SheetCutList", resourceCulture);
            }
        }
        
        internal static string SheetDiagrams {
            get {
                return ResourceManager.GetString("SheetDiagrams", resourceCulture);
            }
        }
        
        internal static string SheetPurchasing {
            get {
                return ResourceManager.GetString("SheetPurchasing", resourceCulture);
            }
        }
        
        internal static string SheetRemnants {
            get {
                return ResourceManager.GetString("SheetRemnants", resourceCulture);
            }
        }
        
        internal static string SheetSummary {
            get {
                return ResourceManager.GetString("SheetSummary", resourceCulture);
            }
        }
        
        internal static string SheetTask {
            get {
                return ResourceManager.GetString("SheetTask", resourceCulture);
            }
        }
        
        internal static string Stock {
            get {
                return ResourceManager.GetString("Stock", resourceCulture);
            }
        }
        
        internal static string StockCount {
            get {
                return ResourceManager.GetString("StockCount", resourceCulture);
            }
        }
        
        internal static string StockPiece {
            get {
                return ResourceManager.GetString("StockPiece", resourceCulture);
            }
        }
        
        internal static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        internal static string Strategy {
            get {
                return ResourceManager.GetString("Strategy", resourceCulture);
            }
        }
        
        internal static string TrimLeft {
            get {
                return ResourceManager.GetString("TrimLeft", resourceCulture);
            }
        }
        
        internal static string TrimRight {
            get {
                return ResourceManager.GetString("TrimRight", resourceCulture);
            }
        }
        
        internal static string UniquePatterns {
            get {
                return ResourceManager.GetString("UniquePatterns", resourceCulture);
            }
        }
        
        internal static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }
        
        internal static string Unlimited {
            get {
                return ResourceManager.GetString("Unlimited", resourceCulture);
            }
        }
        
        internal static string UsableRemnant {
            get {
                return ResourceManager.GetString("UsableRemnant", resourceCulture);
            }
        }
        
        internal static string Used {
            get {
                return ResourceManager.GetString("Used", resourceCulture);
            }
        }
        
        internal static string UtilizationPercent {
            get {
                return ResourceManager.GetString("UtilizationPercent", resourceCulture);
            }
        }
        
        internal static string Waste {
            get {
                return ResourceManager.GetString("Waste", resourceCulture);
            }
        }
        
        internal static string WastePercent {
            get {
                return ResourceManager.GetString("WastePercent", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
