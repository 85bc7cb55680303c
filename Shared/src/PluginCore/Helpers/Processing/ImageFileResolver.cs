using System;
using System.IO;

namespace Shared.PluginCore.Helpers.Processing;

/// <summary>
/// Odczyt plików graficznych z podfolderu <see cref="ImageFolderName"/> ("Zdjęcia") obok plików CSV.
/// Dla ARTYKUL_BLOB źródłem nazwy pliku jest kolumna <c>NAZWA</c>, która wprost odpowiada nazwie pliku
/// graficznego w folderze ze zdjęciami.
/// </summary>
public sealed class ImageFileResolver
{
    /// <summary>
    /// Nazwa podfolderu obrazów w logice programu.
    /// </summary>
    private const string ImageFolderName = "Zdjęcia";

    /// <summary>
    /// Buduje pełną ścieżkę do folderu ze zdjęciami dla zadanego folderu bazowego csv.
    /// </summary>
    public static string BuildImageFolder(string baseFolder) => Path.Combine(baseFolder, ImageFolderName);

    public byte[] LoadImage(string imageFolder, string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(imageFolder))
        {
            return null;
        }

        // Both paths are made absolute so "..\\" segments in the file name are resolved before the
        // prefix check.
        string folderFullPath = Path.GetFullPath(imageFolder);
        string folderPrefix = Path.EndsInDirectorySeparator(folderFullPath)
            ? folderFullPath
            : folderFullPath + Path.DirectorySeparatorChar;
        string path = Path.GetFullPath(Path.Combine(folderFullPath, fileName.Trim()));
        // A name that resolves outside the image folder returns null, which the caller reports as
        // a missing file.
        if (!path.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (!File.Exists(path))
        {
            return null;
        }

        // The whole file is read into memory per row.
        return File.ReadAllBytes(path);
    }
}
