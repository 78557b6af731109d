/*
 * Deep-copies objects by writing them with DataContractSerializer to a UTF-8 string and reading
 * that string back into a new instance. Clone returns null for null input. A failure in either
 * step surfaces as a plain InvalidOperationException without the original error.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Json;
using System.Windows.Threading;
namespace Nokia.SpamFilter.UI.Models
{
    public static class AppSettingsExtension
    {
        /// <summary>
        /// The serializer is built for typeof(T), the static type, so a derived runtime instance
        /// must be a known type to that serializer.
        /// </summary>
        public static T Clone<T>(this T source)
            where T : class
        {
            if (Object.ReferenceEquals(source, null))
            {
                return default(T);
            }

            string serializedData = SerializeObject<T>(source);
            return DeserializeObject<T>(serializedData);
        }

        private static string SerializeObject<T>(T source) where T : class
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                DataContractSerializer ser =
                    new DataContractSerializer(typeof(T));
                ser.WriteObject(ms, source);

                byte[] serializedBytes = ms.ToArray();
                return new UTF8Encoding().GetString(serializedBytes, 0, serializedBytes.Length);
            }
            catch
            {
                throw new InvalidOperationException();
            }
        }

        private static T DeserializeObject<T>(string data) where T : class
        {
            try
            {
                MemoryStream ms = new MemoryStream(new UTF8Encoding().GetBytes(data));
                DataContractSerializer deser =
                    new DataContractSerializer(typeof(T));
                // The as-cast yields null rather than throwing if the stream holds another type.
                return deser.ReadObject(ms) as T;
            }
            catch
            {
                throw new InvalidOperationException();
            }
        }
    }
}
