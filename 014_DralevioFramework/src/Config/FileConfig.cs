/*
 * Stores one configuration object of type T as indented JSON in a single file: TryRead loads it
 * back and Save writes it.
 */
using Microsoft;

namespace Dralevio.Framework.Config
{
    using System.Diagnostics;
    using System.IO;
    using Newtonsoft.Json;

    public class FileConfig<T>
        where T : class
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _fileName;

        public FileConfig(string fileName)
        {
            Requires.NotNull(fileName, nameof(fileName));
            _fileName = fileName;
        }

        public bool TryRead(out T config)
        {
            // A missing file yields false with config null; read errors or invalid JSON throw
            // instead, and a file holding only a JSON null returns true with a null config.
            config = default;

            if (!File.Exists(_fileName))
            {
                return false;
            }

            var contents = File.ReadAllText(_fileName);
            config = JsonConvert.DeserializeObject<T>(contents);

            return true;
        }

        public void Save(T config)
        {
            Requires.NotNull(config, nameof(config));

            var contents = JsonConvert.SerializeObject(config, Formatting.Indented);

            var directory = Path.GetDirectoryName(_fileName);
            // A bare file name has no directory part, so nothing is created and the file goes to
            // the working directory.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(_fileName, contents);
        }
    }
}
