using System.IO;
using System.Text.Json;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// An application's own data, kept as JSON in one file.
    /// </summary>
    public class ApplicationDataStore<T> where T : new()
    {
        private readonly string _fileName;

        public ApplicationDataStore(string fileName)
        {
            _fileName = fileName;
            Data = new T();
        }

        public T Data { get; private set; }

        /// <summary>
        /// Reads the file; fresh data when there is none.
        /// </summary>
        public void Load()
        {
            Data = File.Exists(_fileName) ? JsonSerializer.Deserialize<T>(File.ReadAllText(_fileName)) : new T();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_fileName)));
            FileHelper.CreateFileNoBuffering(JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true }), _fileName);
        }
    }
}
