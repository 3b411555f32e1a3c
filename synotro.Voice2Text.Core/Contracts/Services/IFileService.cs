namespace synotro.Voice2Text.Core.Contracts.Services
{
    public interface IFileService
    {
        /// <summary>
        /// A missing file gives default.
        /// </summary>
        T Read<T>(string folderPath, string fileName);

        void Save<T>(string folderPath, string fileName, T content);
    }
}
