/*
 * Keeps objects as JSON files with Newtonsoft.Json: Save serializes the whole object and replaces
 * the file, creating the folder first, and Read deserializes the file's full text back to T.
 */
using System.IO;
using Newtonsoft.Json;
using synotro.Voice2Text.Core.Contracts.Services;

namespace synotro.Voice2Text.Core.Services
{
    /// <summary>
    /// Saves and reads objects as JSON files.
    /// </summary>
    public class FileService : IFileService
    {
        public T Read<T>(string folderPath, string fileName)
        {
            var path = Path.Combine(folderPath, fileName);
            // An absent file is not an error, so reading a class type before any Save gives null.
            if (!File.Exists(path)) return default;
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        public void Save<T>(string folderPath, string fileName, T content)
        {
            Directory.CreateDirectory(folderPath);
            File.WriteAllText(Path.Combine(folderPath, fileName), JsonConvert.SerializeObject(content));
        }
    }
}
