/*
 * Writes an object graph to a file with BinaryFormatter and reads it back. ToFile overwrites an
 * existing file, and FromFile returns an object that the caller casts to the saved type.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace ChartSellaVik.Helper
{
    /// <summary>
    /// Keeps a serializable object in a file.
    /// </summary>
    public class ObjectCopy
    {
        public static object FromFile(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        public static void ToFile(string file, object o)
        {
            using (FileStream stream = File.Create(file))
            {
                new BinaryFormatter().Serialize(stream, o);
            }
        }
    }
}
