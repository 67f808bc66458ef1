/*
 * Converts app files between full paths and the short names kept in records, by kind: PDF, photo
 * or signature. It also locates the database file.
 */
using System.Threading.Tasks;

namespace SafetyTraining.Services
{
    public enum FileType
    {
        Pdf,
        Photo,
        Signature
    }

    public interface IFileManager
    {
        Task<string> ConvertToSavedPath(string fullPath, FileType fileType);
        string ConvertToFullPath(string fileName);
        void DeleteAll();
        string CreatePdfFilePath(string fileName);
        string GetDatabaseFilePath();
    }
}
