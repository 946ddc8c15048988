/*
 * Reads resources embedded in the executing assembly by manifest name, either as text or as raw
 * bytes. It returns "" or an empty array instead of null or an exception when the name is empty,
 * the resource is not found or reading fails.
 */
using System;
using System.IO;
using System.Reflection;

namespace AITranslate.Utils
{

    public class ResourceUtils
    {

        /// <summary>
        /// A null stream from GetManifestResourceStream, which means no resource of that name,
        /// leaves ret as "". The finally block also closes the reader when ReadToEnd throws.
        /// </summary>
        public static string GetResourceString(string resourcePath)
        {
            if (String.IsNullOrEmpty(resourcePath)) return "";
            string ret = "";
          
            Assembly assembly = Assembly.GetExecutingAssembly();
            StreamReader streamReader = null;
            try
            {
                Stream stream = assembly.GetManifestResourceStream(resourcePath);
                if (stream != null)
                {
                    // StreamReader with no encoding argument reads as UTF-8 and detects a
                    // byte-order mark.
                    streamReader = new StreamReader(stream);
                    ret = streamReader.ReadToEnd();
                    streamReader.Close();
                }
            } catch (Exception ex)
            {
                ret = "";
            } finally 
            {
                if (streamReader != null)
                    streamReader.Close();
            }

            return ret;
        }

        /// <summary>
        /// Sizes the buffer from the stream length and fills it with one Read call, so a 1024-byte
        /// resource gives a 1024-byte array.
        /// </summary>
        public static byte[] GetResourceBinary(string resourcePath)
        {
            if (String.IsNullOrEmpty(resourcePath)) return new byte[0];
            byte[] contents = null;

            Assembly assembly = Assembly.GetExecutingAssembly();
            BinaryReader binaryReader = null;
            try
            {
                Stream stream = assembly.GetManifestResourceStream(resourcePath);
                if (stream != null)
                {
                    binaryReader = new BinaryReader(stream);
                    contents = new byte[binaryReader.BaseStream.Length];
                    binaryReader.Read(contents, 0, contents.Length);
                    binaryReader.Close();
                }
            }
            catch (Exception ex)
            {
                contents = null;
            }
            finally
            {
                if (binaryReader != null)
                    binaryReader.Close();

                // Turns a null result, from a missing resource or a caught exception, into an
                // empty array, so callers never receive null.
                if (contents == null) 
                    contents = new byte[0];
            }

            return contents;
        }

    }

}
