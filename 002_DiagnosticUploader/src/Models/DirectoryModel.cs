/*
 * Pairs a diagnostic folder with the zip made from it: the zip is uploaded, and the folder is
 * deleted after success.
 */
namespace DiagnosticUploader.Models;

internal class DirectoryModel
{
    public DirectoryModel(string pathDiagnostic, string pathDiagnosticZip)
    {
        PathDiagnostic = pathDiagnostic;
        PathDiagnosticZip = pathDiagnosticZip;
    }
    
    public string PathDiagnostic { get; }
    public string PathDiagnosticZip { get; }
}
