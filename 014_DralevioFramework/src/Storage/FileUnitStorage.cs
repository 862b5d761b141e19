/*
 * Persists a single object as one file of serialized text. Load returns null when the file or its
 * folder is missing, or when the text cannot be deserialized. Save rewrites the whole file and
 * creates its directory first. Saving null deletes the file, so a later Load returns null.
 */
using System.IO;
using System.Runtime.Serialization;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Storage
{
    public class FileUnitStorage<T> : IUnitStorage<T> where T : class
    {
        private readonly string               _filename;
        private readonly ITextSerializer      _serializer;

        public FileUnitStorage(string storageFullFileName, ITextSerializer serializer)
        {
            Microsoft.Requires.NotNullOrEmpty(storageFullFileName, nameof(storageFullFileName));
            Microsoft.Requires.NotNull(serializer, nameof(serializer));

            _serializer = serializer;
            _filename   = storageFullFileName;
        }

        public T Load()
        {
            T unit = null;

            try
            {
                var text = File.ReadAllText(_filename);
                unit = _serializer.Deserialize<T>(text);
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (SerializationException)
            {
            }


            return unit;
        }

        public void Save(T unitToSave)
        {
            if (unitToSave == null)
            {
                if (File.Exists(_filename))
                {
                    File.Delete(_filename);
                }

                return;
            }

            var json = _serializer.Serialize(unitToSave);

            // Has no effect when the directory already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_filename));
            // Replaces any existing content of the file.
            File.WriteAllText(_filename, json);
        }
    }
}
