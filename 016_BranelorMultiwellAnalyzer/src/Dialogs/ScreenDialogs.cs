// The Analyzer shows the licence registration dialog of the Screen (022) and its about dialog (020), compiled in
// through the csproj; the registration dialog works here with the Analyzer's own LicenseHelper.
global using LicenseRegistrationDlg = Branelor.MultiwellScreen.Dialogs.LicenseRegistrationDlg;
global using AboutDlg = Branelor.MultiwellScreen.Dialogs.AboutDlg;
global using LicenseHelper = Branelor.MultiwellAnalyzer.Utilities.LicenseHelper;

namespace Branelor.MultiwellScreen.Utilities
{
}
