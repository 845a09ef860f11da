/*
 * Provides two sets of JSON helpers. Json serializes and deserializes with
 * DataContractJsonSerializer through UTF-8 in-memory streams and rethrows any error. Exists reads
 * a named property from a Newtonsoft JObject and converts it to the requested type. When the
 * property is missing or does not convert, it returns a fallback value instead of throwing.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;

namespace CalsaVio.app.Core
{
    public class Json
    {
        public static string Object2Json<T>(T obj)
        {
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(T));

                MemoryStream stream = new MemoryStream();
                json.WriteObject(stream, obj);

                // The stream's bytes are decoded as UTF-8, the encoding this serializer writes by
                // default.
                string szJson = Encoding.UTF8.GetString(stream.ToArray());
                stream.Close();

                return szJson;
            }
            catch
            {
                throw;
            }
        }
        public static T Json2Object<T>(string jsonString)
        {
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(T));
                // The input string is encoded to UTF-8 bytes for the serializer to read.
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));

                return (T)json.ReadObject(ms);
            }
            catch
            {
                throw;
            }
        }
    }
    public class Exists
    {
        /// <summary>
        /// A missing key makes GetValue return null, and the call then throws, so the caller gets
        /// an empty string; a failed conversion gives the same result.
        /// </summary>
        public static string String(JObject o, string name)
        {
            try
            {
                var x = o.GetValue(name).ToObject<string>();
                return x;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Returns null when the key is missing or its value does not convert to int.
        /// </summary>
        public static int? Integer(JObject o, string name)
        {
            try
            {
                var x = o.GetValue(name).ToObject<int>();
                return x;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static double? Double(JObject o, string name)
        {
            try
            {
                var x = o.GetValue(name).ToObject<double>();
                return x;
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static JObject JObject(JObject o, string name)
        {
            try
            {
                var x = o.GetValue(name).ToObject<JObject>();
                return x;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static JArray JArray(JObject o, string name)
        {
            try
            {
                var x = o.GetValue(name).ToObject<JArray>();
                return x;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// A missing or unconvertible value reads as false.
        /// </summary>
        public static Boolean Boolean(JObject o, string name)
        {
            try
            {
                var x = o.GetValue(name).ToObject<Boolean>();
                return x;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Backslashes are removed, so an escaped slash \/ becomes /. The text is parsed with
        /// Convert.ToDateTime under the current culture and formatted with format, dd/MM/yyyy by
        /// default; any failure returns an empty string.
        /// </summary>
        public static string Date(JObject o, string name, string format = "dd/MM/yyyy")
        {
            try
            {
                DateTime date = Convert.ToDateTime(o.GetValue(name).ToObject<string>().Replace(@"\", ""));
                return date.ToString(format);
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
