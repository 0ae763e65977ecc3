namespace CutPlanner.App.Resources {
    /// <summary>
    ///   En fuertemente tipado que se utiliza para buscar las cadenas traducidas, etc.
    /// </summary>
    // Esta clase se ha generado automáticamente mediante la clase StronglyTypedResourceBuilder
    // a través de una herramienta, como ResGen o Visual Studio.
    // Para agregar o quitar un miembro, edite el archivo .ResX y, a continuación, vuelva a ejecutar ResGen
    // con la opción /str o recompile su proyecto de VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Devuelve la instancia de ResourceManager almacenada en caché utilizada por esta clase.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CutPlanner.App.Resources.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Invalida la propiedad CurrentUICulture del subproceso actual para todas las
        ///   búsquedas de recursos mediante esta clase fuertemente tipada.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string AddPart {
            get {
                return ResourceManager.GetString("AddPart", resourceCulture);
            }
        }
        
        public static string AddStock {
            get {
                return ResourceManager.GetString("AddStock", resourceCulture);
            }
        }
        
        public static string AllFilesFileType {
            get {
                return ResourceManager.GetString("AllFilesFileType", resourceCulture);
            }
        }
        
        public static string AngleLeft {
            get {
                return ResourceManager.GetString("AngleLeft", resourceCulture);
            }
        }
        
        public static string AngleRight {
            get {
                return ResourceManager.GetString("AngleRight", resourceCulture);
            }
        }
        
        public static string AppSubtitle {
            get {
                return ResourceManager.GetString("AppSubtitle", resourceCulture);
            }
        }
        
        public static string CalculatedIn {
            get {
                return ResourceManager.GetString("CalculatedIn", resourceCulture);
            }
        }
        
        public static string Calculating {
            get {
                return ResourceManager.GetString("Calculating", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CheckForUpdates {
            get {
                return ResourceManager.GetString("CheckForUpdates", resourceCulture);
            }
        }
        
        public static string ClearData {
            get {
                return ResourceManager.GetString("ClearData", resourceCulture);
            }
        }
        
        public static string ClearDataEllipsis {
            get {
                return ResourceManager.GetString("ClearDataEllipsis", resourceCulture);
            }
        }
        
        public static string ClearDataQuestion {
            get {
                return ResourceManager.GetString("ClearDataQuestion", resourceCulture);
            }
        }
        
        public static string Cleared {
            get {
                return ResourceManager.GetString("Cleared", resourceCulture);
            }
        }
        
        public static string ClipboardEmpty {
            get {
                return ResourceManager.GetString("ClipboardEmpty", resourceCulture);
            }
        }
        
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        public static string CopyCutList {
            get {
                return ResourceManager.GetString("CopyCutList", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        public static string Cost {
            get {
                return ResourceManager.GetString("Cost", resourceCulture);
            }
        }
        
        public static string CutListCopied {
            get {
                return ResourceManager.GetString("CutListCopied", resourceCulture);
            }
        }
        
        public static string CutsColon {
            get {
                return ResourceManager.GetString("CutsColon", resourceCulture);
            }
        }
        
        public static string CuttingPlan {
            get {
                return ResourceManager.GetString("CuttingPlan", resourceCulture);
            }
        }
        
        public static string DefaultCsvFileName {
            get {
                return ResourceManager.GetString("DefaultCsvFileName", resourceCulture);
            }
        }
        
        public static string DefaultExcelFileName {
            get {
                return ResourceManager.GetString("DefaultExcelFileName", resourceCulture);
            }
        }
        
        public static string DefaultPdfFileName {
            get {
                return ResourceManager.GetString("DefaultPdfFileName", resourceCulture);
            }
        }
        
        public static string DefaultProjectFileName {
            get {
                return ResourceManager.GetString("DefaultProjectFileName", resourceCulture);
            }
        }
        
        public static string DeletePart {
            get {
                return ResourceManager.GetString("DeletePart", resourceCulture);
            }
        }
        
        public static string DeleteStock {
            get {
                return ResourceManager.GetString("DeleteStock", resourceCulture);
            }
        }
        
        public static string DuplicatePart {
            get {
                return ResourceManager.GetString("DuplicatePart", resourceCulture);
            }
        }
        
        public static string DuplicateStock {
            get {
                return ResourceManager.GetString("DuplicateStock", resourceCulture);
            }
        }
        
        public static string ExportCsvMenu {
            get {
                return ResourceManager.GetString("ExportCsvMenu", resourceCulture);
            }
        }
        
        public static string ExportCutList {
            get {
                return ResourceManager.GetString("ExportCutList", resourceCulture);
            }
        }
        
        public static string ExportCutListCsvEllipsis {
            get {
                return ResourceManager.GetString("ExportCutListCsvEllipsis", resourceCulture);
            }
        }
        
        public static string Exported {
            get {
                return ResourceManager.GetString("Exported", resourceCulture);
            }
        }
        
        public static string ExportEllipsis {
            get {
                return ResourceManager.GetString("ExportEllipsis", resourceCulture);
            }
        }
        
        public static string ExportExcelMenu {
            get {
                return ResourceManager.GetString("ExportExcelMenu", resourceCulture);
            }
        }
        
        public static string ExportFailed {
            get {
                return ResourceManager.GetString("ExportFailed", resourceCulture);
            }
        }
        
        public static string ExportPdfMenu {
            get {
                return ResourceManager.GetString("ExportPdfMenu", resourceCulture);
            }
        }
        
        public static string ExportToExcel {
            get {
                return ResourceManager.GetString("ExportToExcel", resourceCulture);
            }
        }
        
        public static string ExportToExcelEllipsis {
            get {
                return ResourceManager.GetString("ExportToExcelEllipsis", resourceCulture);
            }
        }
        
        public static string ExportToPdf {
            get {
                return ResourceManager.GetString("ExportToPdf", resourceCulture);
            }
        }
        
        public static string ExportToPdfEllipsis {
            get {
                return ResourceManager.GetString("ExportToPdfEllipsis", resourceCulture);
            }
        }
        
        public static string FileHasNoData {
            get {
                return ResourceManager.GetString("FileHasNoData", resourceCulture);
            }
        }
        
        public static string FromTable {
            get {
                return ResourceManager.GetString("FromTable", resourceCulture);
            }
        }
        
        public static string HelpCopySystemInfo {
            get {
                return ResourceManager.GetString("HelpCopySystemInfo", resourceCulture);
            }
        }
        
        public static string HelpHeading {
            get {
                return ResourceManager.GetString("HelpHeading", resourceCulture);
            }
        }
        
        public static string HelpIntro {
            get {
                return ResourceManager.GetString("HelpIntro", resourceCulture);
            }
        }
        
        public static string HelpLicenseFile {
            get {
                return ResourceManager.GetString("HelpLicenseFile", resourceCulture);
            }
        }
        
        public static string HelpLicenseHeading {
            get {
                return ResourceManager.GetString("HelpLicenseHeading", resourceCulture);
            }
        }
        
        public static string HelpLogDirectory {
            get {
                return ResourceManager.GetString("HelpLogDirectory", resourceCulture);
            }
        }
        
        public static string HelpMouseHeading {
            get {
                return ResourceManager.GetString("HelpMouseHeading", resourceCulture);
            }
        }
        
        public static string HelpMouseText {
            get {
                return ResourceManager.GetString("HelpMouseText", resourceCulture);
            }
        }
        
        public static string HelpOpenLicense {
            get {
                return ResourceManager.GetString("HelpOpenLicense", resourceCulture);
            }
        }
        
        public static string HelpOutputCsv {
            get {
                return ResourceManager.GetString("HelpOutputCsv", resourceCulture);
            }
        }
        
        public static string HelpOutputExcel {
            get {
                return ResourceManager.GetString("HelpOutputExcel", resourceCulture);
            }
        }
        
        public static string HelpOutputHeading {
            get {
                return ResourceManager.GetString("HelpOutputHeading", resourceCulture);
            }
        }
        
        public static string HelpOutputPdf {
            get {
                return ResourceManager.GetString("HelpOutputPdf", resourceCulture);
            }
        }
        
        public static string HelpPrivacyHeading {
            get {
                return ResourceManager.GetString("HelpPrivacyHeading", resourceCulture);
            }
        }
        
        public static string HelpPrivacyText {
            get {
                return ResourceManager.GetString("HelpPrivacyText", resourceCulture);
            }
        }
        
        public static string HelpProjectHeading {
            get {
                return ResourceManager.GetString("HelpProjectHeading", resourceCulture);
            }
        }
        
        public static string HelpProjectText {
            get {
                return ResourceManager.GetString("HelpProjectText", resourceCulture);
            }
        }
        
        public static string HelpSettingsHeading {
            get {
                return ResourceManager.GetString("HelpSettingsHeading", resourceCulture);
            }
        }
        
        public static string HelpSettingsKerf {
            get {
                return ResourceManager.GetString("HelpSettingsKerf", resourceCulture);
            }
        }
        
        public static string HelpSettingsPerMaterial {
            get {
                return ResourceManager.GetString("HelpSettingsPerMaterial", resourceCulture);
            }
        }
        
        public static string HelpSettingsRemnant {
            get {
                return ResourceManager.GetString("HelpSettingsRemnant", resourceCulture);
            }
        }
        
        public static string HelpSettingsTrim {
            get {
                return ResourceManager.GetString("HelpSettingsTrim", resourceCulture);
            }
        }
        
        public static string HelpShortcutsHeading {
            get {
                return ResourceManager.GetString("HelpShortcutsHeading", resourceCulture);
            }
        }
        
        public static string HelpSpeedExact {
            get {
                return ResourceManager.GetString("HelpSpeedExact", resourceCulture);
            }
        }
        
        public static string HelpSpeedHeading {
            get {
                return ResourceManager.GetString("HelpSpeedHeading", resourceCulture);
            }
        }
        
        public static string HelpSpeedText {
            get {
                return ResourceManager.GetString("HelpSpeedText", resourceCulture);
            }
        }
        
        public static string HelpStartAuto {
            get {
                return ResourceManager.GetString("HelpStartAuto", resourceCulture);
            }
        }
        
        public static string HelpStartHeading {
            get {
                return ResourceManager.GetString("HelpStartHeading", resourceCulture);
            }
        }
        
        public static string HelpStartImport {
            get {
                return ResourceManager.GetString("HelpStartImport", resourceCulture);
            }
        }
        
        public static string HelpStartPaste {
            get {
                return ResourceManager.GetString("HelpStartPaste", resourceCulture);
            }
        }
        
        public static string HelpStartTyping {
            get {
                return ResourceManager.GetString("HelpStartTyping", resourceCulture);
            }
        }
        
        public static string HelpStockHeading {
            get {
                return ResourceManager.GetString("HelpStockHeading", resourceCulture);
            }
        }
        
        public static string HelpStockPriority {
            get {
                return ResourceManager.GetString("HelpStockPriority", resourceCulture);
            }
        }
        
        public static string HelpStockRemnant {
            get {
                return ResourceManager.GetString("HelpStockRemnant", resourceCulture);
            }
        }
        
        public static string HelpStockUnlimited {
            get {
                return ResourceManager.GetString("HelpStockUnlimited", resourceCulture);
            }
        }
        
        public static string HelpStrategiesHeading {
            get {
                return ResourceManager.GetString("HelpStrategiesHeading", resourceCulture);
            }
        }
        
        public static string HelpStrategyCost {
            get {
                return ResourceManager.GetString("HelpStrategyCost", resourceCulture);
            }
        }
        
        public static string HelpStrategyCuts {
            get {
                return ResourceManager.GetString("HelpStrategyCuts", resourceCulture);
            }
        }
        
        public static string HelpStrategyPatterns {
            get {
                return ResourceManager.GetString("HelpStrategyPatterns", resourceCulture);
            }
        }
        
        public static string HelpStrategyRemnants {
            get {
                return ResourceManager.GetString("HelpStrategyRemnants", resourceCulture);
            }
        }
        
        public static string HelpStrategyStock {
            get {
                return ResourceManager.GetString("HelpStrategyStock", resourceCulture);
            }
        }
        
        public static string HelpStrategyWaste {
            get {
                return ResourceManager.GetString("HelpStrategyWaste", resourceCulture);
            }
        }
        
        public static string HelpSupportSystemInfo {
            get {
                return ResourceManager.GetString("HelpSupportSystemInfo", resourceCulture);
            }
        }
        
        public static string HelpSupportText {
            get {
                return ResourceManager.GetString("HelpSupportText", resourceCulture);
            }
        }
        
        public static string HelpTitle {
            get {
                return ResourceManager.GetString("HelpTitle", resourceCulture);
            }
        }
        
        public static string HelpWriteAboutLicense {
            get {
                return ResourceManager.GetString("HelpWriteAboutLicense", resourceCulture);
            }
        }
        
        public static string HowItWorks {
            get {
                return ResourceManager.GetString("HowItWorks", resourceCulture);
            }
        }
        
        public static string ImportAction {
            get {
                return ResourceManager.GetString("ImportAction", resourceCulture);
            }
        }
        
        public static string ImportColumnMapping {
            get {
                return ResourceManager.GetString("ImportColumnMapping", resourceCulture);
            }
        }
        
        public static string ImportColumnNumber {
            get {
                return ResourceManager.GetString("ImportColumnNumber", resourceCulture);
            }
        }
        
        public static string ImportedRows {
            get {
                return ResourceManager.GetString("ImportedRows", resourceCulture);
            }
        }
        
        public static string ImportedRowsWithIssues {
            get {
                return ResourceManager.GetString("ImportedRowsWithIssues", resourceCulture);
            }
        }
        
        public static string ImportFileColumn {
            get {
                return ResourceManager.GetString("ImportFileColumn", resourceCulture);
            }
        }
        
        public static string ImportHeaderRow {
            get {
                return ResourceManager.GetString("ImportHeaderRow", resourceCulture);
            }
        }
        
        public static string ImportIssueRow {
            get {
                return ResourceManager.GetString("ImportIssueRow", resourceCulture);
            }
        }
        
        public static string ImportPreview {
            get {
                return ResourceManager.GetString("ImportPreview", resourceCulture);
            }
        }
        
        public static string ImportProgramField {
            get {
                return ResourceManager.GetString("ImportProgramField", resourceCulture);
            }
        }
        
        public static string ImportSampleValue {
            get {
                return ResourceManager.GetString("ImportSampleValue", resourceCulture);
            }
        }
        
        public static string ImportSheet {
            get {
                return ResourceManager.GetString("ImportSheet", resourceCulture);
            }
        }
        
        public static string ImportSkipColumn {
            get {
                return ResourceManager.GetString("ImportSkipColumn", resourceCulture);
            }
        }
        
        public static string ImportTable {
            get {
                return ResourceManager.GetString("ImportTable", resourceCulture);
            }
        }
        
        public static string ImportTableEllipsis {
            get {
                return ResourceManager.GetString("ImportTableEllipsis", resourceCulture);
            }
        }
        
        public static string ImportTableTip {
            get {
                return ResourceManager.GetString("ImportTableTip", resourceCulture);
            }
        }
        
        public static string ImportTarget {
            get {
                return ResourceManager.GetString("ImportTarget", resourceCulture);
            }
        }
        
        public static string ImportTitle {
            get {
                return ResourceManager.GetString("ImportTitle", resourceCulture);
            }
        }
        
        public static string ImprovedSuffix {
            get {
                return ResourceManager.GetString("ImprovedSuffix", resourceCulture);
            }
        }
        
        public static string InputChangedWait {
            get {
                return ResourceManager.GetString("InputChangedWait", resourceCulture);
            }
        }
        
        public static string InstallEllipsis {
            get {
                return ResourceManager.GetString("InstallEllipsis", resourceCulture);
            }
        }
        
        public static string Kerf {
            get {
                return ResourceManager.GetString("Kerf", resourceCulture);
            }
        }
        
        public static string KerfLoss {
            get {
                return ResourceManager.GetString("KerfLoss", resourceCulture);
            }
        }
        
        public static string KerfNoCuts {
            get {
                return ResourceManager.GetString("KerfNoCuts", resourceCulture);
            }
        }
        
        public static string KerfZero {
            get {
                return ResourceManager.GetString("KerfZero", resourceCulture);
            }
        }
        
        public static string Label {
            get {
                return ResourceManager.GetString("Label", resourceCulture);
            }
        }
        
        public static string LatestVersion {
            get {
                return ResourceManager.GetString("LatestVersion", resourceCulture);
            }
        }
        
        public static string LayoutHeader {
            get {
                return ResourceManager.GetString("LayoutHeader", resourceCulture);
            }
        }
        
        public static string LayoutSummary {
            get {
                return ResourceManager.GetString("LayoutSummary", resourceCulture);
            }
        }
        
        public static string Length {
            get {
                return ResourceManager.GetString("Length", resourceCulture);
            }
        }
        
        public static string LengthMustBePositive {
            get {
                return ResourceManager.GetString("LengthMustBePositive", resourceCulture);
            }
        }
        
        public static string LengthNotRecognised {
            get {
                return ResourceManager.GetString("LengthNotRecognised", resourceCulture);
            }
        }
        
        public static string LengthNotSet {
            get {
                return ResourceManager.GetString("LengthNotSet", resourceCulture);
            }
        }
        
        public static string LicenseLargeOrganisations {
            get {
                return ResourceManager.GetString("LicenseLargeOrganisations", resourceCulture);
            }
        }
        
        public static string LicenseSummary {
            get {
                return ResourceManager.GetString("LicenseSummary", resourceCulture);
            }
        }
        
        public static string Material {
            get {
                return ResourceManager.GetString("Material", resourceCulture);
            }
        }
        
        public static string MenuEdit {
            get {
                return ResourceManager.GetString("MenuEdit", resourceCulture);
            }
        }
        
        public static string MenuExport {
            get {
                return ResourceManager.GetString("MenuExport", resourceCulture);
            }
        }
        
        public static string MenuFile {
            get {
                return ResourceManager.GetString("MenuFile", resourceCulture);
            }
        }
        
        public static string MenuHelp {
            get {
                return ResourceManager.GetString("MenuHelp", resourceCulture);
            }
        }
        
        public static string MenuNew {
            get {
                return ResourceManager.GetString("MenuNew", resourceCulture);
            }
        }
        
        public static string NewProject {
            get {
                return ResourceManager.GetString("NewProject", resourceCulture);
            }
        }
        
        public static string NoBetterSuffix {
            get {
                return ResourceManager.GetString("NoBetterSuffix", resourceCulture);
            }
        }
        
        public static string NoParts {
            get {
                return ResourceManager.GetString("NoParts", resourceCulture);
            }
        }
        
        public static string NoStock {
            get {
                return ResourceManager.GetString("NoStock", resourceCulture);
            }
        }
        
        public static string NothingToCopy {
            get {
                return ResourceManager.GetString("NothingToCopy", resourceCulture);
            }
        }
        
        public static string NothingToExport {
            get {
                return ResourceManager.GetString("NothingToExport", resourceCulture);
            }
        }
        
        public static string NotPlaced {
            get {
                return ResourceManager.GetString("NotPlaced", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string Opened {
            get {
                return ResourceManager.GetString("Opened", resourceCulture);
            }
        }
        
        public static string OpenFailed {
            get {
                return ResourceManager.GetString("OpenFailed", resourceCulture);
            }
        }
        
        public static string OptimumProven {
            get {
                return ResourceManager.GetString("OptimumProven", resourceCulture);
            }
        }
        
        public static string PartDeleted {
            get {
                return ResourceManager.GetString("PartDeleted", resourceCulture);
            }
        }
        
        public static string PartRowSkipped {
            get {
                return ResourceManager.GetString("PartRowSkipped", resourceCulture);
            }
        }
        
        public static string Parts {
            get {
                return ResourceManager.GetString("Parts", resourceCulture);
            }
        }
        
        public static string PastedRows {
            get {
                return ResourceManager.GetString("PastedRows", resourceCulture);
            }
        }
        
        public static string PastedRowsWithIssues {
            get {
                return ResourceManager.GetString("PastedRowsWithIssues", resourceCulture);
            }
        }
        
        public static string PasteFromClipboard {
            get {
                return ResourceManager.GetString("PasteFromClipboard", resourceCulture);
            }
        }
        
        public static string PatternsColon {
            get {
                return ResourceManager.GetString("PatternsColon", resourceCulture);
            }
        }
        
        public static string Price {
            get {
                return ResourceManager.GetString("Price", resourceCulture);
            }
        }
        
        public static string Priority {
            get {
                return ResourceManager.GetString("Priority", resourceCulture);
            }
        }
        
        public static string ProjectFileType {
            get {
                return ResourceManager.GetString("ProjectFileType", resourceCulture);
            }
        }
        
        public static string Quantity {
            get {
                return ResourceManager.GetString("Quantity", resourceCulture);
            }
        }
        
        public static string QuantityMustBePositive {
            get {
                return ResourceManager.GetString("QuantityMustBePositive", resourceCulture);
            }
        }
        
        public static string QuantityShort {
            get {
                return ResourceManager.GetString("QuantityShort", resourceCulture);
            }
        }
        
        public static string ReadFailed {
            get {
                return ResourceManager.GetString("ReadFailed", resourceCulture);
            }
        }
        
        public static string ReasonNoStockForMaterial {
            get {
                return ResourceManager.GetString("ReasonNoStockForMaterial", resourceCulture);
            }
        }
        
        public static string ReasonOutOfStock {
            get {
                return ResourceManager.GetString("ReasonOutOfStock", resourceCulture);
            }
        }
        
        public static string ReasonTooLong {
            get {
                return ResourceManager.GetString("ReasonTooLong", resourceCulture);
            }
        }
        
        public static string Remnant {
            get {
                return ResourceManager.GetString("Remnant", resourceCulture);
            }
        }
        
        public static string RemnantSuffix {
            get {
                return ResourceManager.GetString("RemnantSuffix", resourceCulture);
            }
        }
        
        public static string RestoredFile {
            get {
                return ResourceManager.GetString("RestoredFile", resourceCulture);
            }
        }
        
        public static string RestoredUnsaved {
            get {
                return ResourceManager.GetString("RestoredUnsaved", resourceCulture);
            }
        }
        
        public static string ResultUpdating {
            get {
                return ResourceManager.GetString("ResultUpdating", resourceCulture);
            }
        }
        
        public static string RowRestored {
            get {
                return ResourceManager.GetString("RowRestored", resourceCulture);
            }
        }
        
        public static string SampleBeam {
            get {
                return ResourceManager.GetString("SampleBeam", resourceCulture);
            }
        }
        
        public static string SampleLintel {
            get {
                return ResourceManager.GetString("SampleLintel", resourceCulture);
            }
        }
        
        public static string SampleLoaded {
            get {
                return ResourceManager.GetString("SampleLoaded", resourceCulture);
            }
        }
        
        public static string SampleNotice {
            get {
                return ResourceManager.GetString("SampleNotice", resourceCulture);
            }
        }
        
        public static string SamplePost {
            get {
                return ResourceManager.GetString("SamplePost", resourceCulture);
            }
        }
        
        public static string SampleProject {
            get {
                return ResourceManager.GetString("SampleProject", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveAs {
            get {
                return ResourceManager.GetString("SaveAs", resourceCulture);
            }
        }
        
        public static string Saved {
            get {
                return ResourceManager.GetString("Saved", resourceCulture);
            }
        }
        
        public static string SaveFailed {
            get {
                return ResourceManager.GetString("SaveFailed", resourceCulture);
            }
        }
        
        public static string SaveProjectAsTitle {
            get {
                return ResourceManager.GetString("SaveProjectAsTitle", resourceCulture);
            }
        }
        
        public static string SaveProjectTip {
            get {
                return ResourceManager.GetString("SaveProjectTip", resourceCulture);
            }
        }
        
        public static string SessionSaveFailed {
            get {
                return ResourceManager.GetString("SessionSaveFailed", resourceCulture);
            }
        }
        
        public static string SettingsSummary {
            get {
                return ResourceManager.GetString("SettingsSummary", resourceCulture);
            }
        }
        
        public static string ShortcutCopyCutList {
            get {
                return ResourceManager.GetString("ShortcutCopyCutList", resourceCulture);
            }
        }
        
        public static string ShortcutExportPdf {
            get {
                return ResourceManager.GetString("ShortcutExportPdf", resourceCulture);
            }
        }
        
        public static string ShortcutHelp {
            get {
                return ResourceManager.GetString("ShortcutHelp", resourceCulture);
            }
        }
        
        public static string ShortcutImport {
            get {
                return ResourceManager.GetString("ShortcutImport", resourceCulture);
            }
        }
        
        public static string ShortcutOpen {
            get {
                return ResourceManager.GetString("ShortcutOpen", resourceCulture);
            }
        }
        
        public static string ShortcutPaste {
            get {
                return ResourceManager.GetString("ShortcutPaste", resourceCulture);
            }
        }
        
        public static string ShortcutSave {
            get {
                return ResourceManager.GetString("ShortcutSave", resourceCulture);
            }
        }
        
        public static string ShortcutSaveAs {
            get {
                return ResourceManager.GetString("ShortcutSaveAs", resourceCulture);
            }
        }
        
        public static string ShortcutUndo {
            get {
                return ResourceManager.GetString("ShortcutUndo", resourceCulture);
            }
        }
        
        public static string SpeedFast {
            get {
                return ResourceManager.GetString("SpeedFast", resourceCulture);
            }
        }
        
        public static string SpeedHint {
            get {
                return ResourceManager.GetString("SpeedHint", resourceCulture);
            }
        }
        
        public static string SpeedMaximum {
            get {
                return ResourceManager.GetString("SpeedMaximum", resourceCulture);
            }
        }
        
        public static string SpeedNormal {
            get {
                return ResourceManager.GetString("SpeedNormal", resourceCulture);
            }
        }
        
        public static string SpeedThorough {
            get {
                return ResourceManager.GetString("SpeedThorough", resourceCulture);
            }
        }
        
        public static string Stock {
            get {
                return ResourceManager.GetString("Stock", resourceCulture);
            }
        }
        
        public static string StockCount {
            get {
                return ResourceManager.GetString("StockCount", resourceCulture);
            }
        }
        
        public static string StockDeleted {
            get {
                return ResourceManager.GetString("StockDeleted", resourceCulture);
            }
        }
        
        public static string StockRowSkipped {
            get {
                return ResourceManager.GetString("StockRowSkipped", resourceCulture);
            }
        }
        
        public static string Strategy {
            get {
                return ResourceManager.GetString("Strategy", resourceCulture);
            }
        }
        
        public static string StrategyCost {
            get {
                return ResourceManager.GetString("StrategyCost", resourceCulture);
            }
        }
        
        public static string StrategyCuts {
            get {
                return ResourceManager.GetString("StrategyCuts", resourceCulture);
            }
        }
        
        public static string StrategyPatterns {
            get {
                return ResourceManager.GetString("StrategyPatterns", resourceCulture);
            }
        }
        
        public static string StrategyRemnants {
            get {
                return ResourceManager.GetString("StrategyRemnants", resourceCulture);
            }
        }
        
        public static string StrategyStock {
            get {
                return ResourceManager.GetString("StrategyStock", resourceCulture);
            }
        }
        
        public static string StrategyWaste {
            get {
                return ResourceManager.GetString("StrategyWaste", resourceCulture);
            }
        }
        
        public static string SystemInfoCulture {
            get {
                return ResourceManager.GetString("SystemInfoCulture", resourceCulture);
            }
        }
        
        public static string SystemInfoDate {
            get {
                return ResourceManager.GetString("SystemInfoDate", resourceCulture);
            }
        }
        
        public static string SystemInfoLog {
            get {
                return ResourceManager.GetString("SystemInfoLog", resourceCulture);
            }
        }
        
        public static string TableFileType {
            get {
                return ResourceManager.GetString("TableFileType", resourceCulture);
            }
        }
        
        public static string TrimAndSpeed {
            get {
                return ResourceManager.GetString("TrimAndSpeed", resourceCulture);
            }
        }
        
        public static string TrimLeft {
            get {
                return ResourceManager.GetString("TrimLeft", resourceCulture);
            }
        }
        
        public static string TrimRight {
            get {
                return ResourceManager.GetString("TrimRight", resourceCulture);
            }
        }
        
        public static string UndoDeletion {
            get {
                return ResourceManager.GetString("UndoDeletion", resourceCulture);
            }
        }
        
        public static string UndoDeletionTip {
            get {
                return ResourceManager.GetString("UndoDeletionTip", resourceCulture);
            }
        }
        
        public static string UndoRowDeletion {
            get {
                return ResourceManager.GetString("UndoRowDeletion", resourceCulture);
            }
        }
        
        public static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }
        
        public static string UnitCm {
            get {
                return ResourceManager.GetString("UnitCm", resourceCulture);
            }
        }
        
        public static string UnitM {
            get {
                return ResourceManager.GetString("UnitM", resourceCulture);
            }
        }
        
        public static string UnitMm {
            get {
                return ResourceManager.GetString("UnitMm", resourceCulture);
            }
        }
        
        public static string Units {
            get {
                return ResourceManager.GetString("Units", resourceCulture);
            }
        }
        
        public static string UnsavedIndicator {
            get {
                return ResourceManager.GetString("UnsavedIndicator", resourceCulture);
            }
        }
        
        public static string UnsavedQuestion {
            get {
                return ResourceManager.GetString("UnsavedQuestion", resourceCulture);
            }
        }
        
        public static string UnsavedTitle {
            get {
                return ResourceManager.GetString("UnsavedTitle", resourceCulture);
            }
        }
        
        public static string UpdateAsk {
            get {
                return ResourceManager.GetString("UpdateAsk", resourceCulture);
            }
        }
        
        public static string UpdateDownloading {
            get {
                return ResourceManager.GetString("UpdateDownloading", resourceCulture);
            }
        }
        
        public static string UpdateFailed {
            get {
                return ResourceManager.GetString("UpdateFailed", resourceCulture);
            }
        }
        
        public static string UpdateNotInstalled {
            get {
                return ResourceManager.GetString("UpdateNotInstalled", resourceCulture);
            }
        }
        
        public static string UpdateProgress {
            get {
                return ResourceManager.GetString("UpdateProgress", resourceCulture);
            }
        }
        
        public static string UpdatesDevBuild {
            get {
                return ResourceManager.GetString("UpdatesDevBuild", resourceCulture);
            }
        }
        
        public static string UpdatesNoConnection {
            get {
                return ResourceManager.GetString("UpdatesNoConnection", resourceCulture);
            }
        }
        
        public static string UpdatesNotTrusted {
            get {
                return ResourceManager.GetString("UpdatesNotTrusted", resourceCulture);
            }
        }
        
        public static string UpdatesTitle {
            get {
                return ResourceManager.GetString("UpdatesTitle", resourceCulture);
            }
        }
        
        public static string UpdateTitle {
            get {
                return ResourceManager.GetString("UpdateTitle", resourceCulture);
            }
        }
        
        public static string UsableRemnantColon {
            get {
                return ResourceManager.GetString("UsableRemnantColon", resourceCulture);
            }
        }
        
        public static string UsableRemnantFrom {
            get {
                return ResourceManager.GetString("UsableRemnantFrom", resourceCulture);
            }
        }
        
        public static string Utilization {
            get {
                return ResourceManager.GetString("Utilization", resourceCulture);
            }
        }
        
        public static string VariantsTried {
            get {
                return ResourceManager.GetString("VariantsTried", resourceCulture);
            }
        }
        
        public static string VersionOut {
            get {
                return ResourceManager.GetString("VersionOut", resourceCulture);
            }
        }
        
        public static string WaitForPlan {
            get {
                return ResourceManager.GetString("WaitForPlan", resourceCulture);
            }
        }
        
        public static string WarehouseRemnants {
            get {
                return ResourceManager.GetString("WarehouseRemnants", resourceCulture);
            }
        }
        
        public static string WasteColon {
            get {
                return ResourceManager.GetString("WasteColon", resourceCulture);
            }
        }
        
        public static string WriteInMax {
            get {
                return ResourceManager.GetString("WriteInMax", resourceCulture);
            }
        }
        
        public static string WriteInTelegram {
            get {
                return ResourceManager.GetString("WriteInTelegram", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
