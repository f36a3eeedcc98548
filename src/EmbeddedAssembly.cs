/*
 * Loads an assembly stored as a manifest resource of the executing assembly and keeps it in a
 * static dictionary keyed by its full name, which Get reads for the AssemblyResolve handler. Load
 * first tries to load straight from the resource bytes. If that throws, it writes the bytes to a
 * file in the temp folder, rewriting only when an existing file's SHA1 hash differs, and loads
 * from that file. Get returns null until Load has added something.
 */
using System.Reflection;
using System.Security.Cryptography;

namespace IxvaTra
{
    public class EmbeddedAssembly
    {
        /// <summary>
        /// The first Load creates it, and keys are Assembly.FullName, so Get needs the exact full
        /// display name.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, Assembly> dic = null;

        public static void Load(string embeddedResource, string fileName)
        {
            if (dic == null)
                dic = new System.Collections.Generic.Dictionary<string, Assembly>();

            byte[] ba = null;
            Assembly asm = null;
            Assembly curAsm = Assembly.GetExecutingAssembly();

            using (var stm = curAsm.GetManifestResourceStream(embeddedResource))
            {
                if (stm == null)
                    throw new System.Exception(embeddedResource + " is not found in Embedded Resources.");

                ba = new byte[(int)stm.Length];
                stm.Read(ba, 0, (int)stm.Length);
                try
                {
                    asm = Assembly.Load(ba);
                    dic.Add(asm.FullName, asm);
                    return;
                }
                catch
                {

                }
            }

            bool fileOk = false;
            string tempFile = "";

            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                string fileHash = System.BitConverter.ToString(sha1.ComputeHash(ba)).Replace("-", string.Empty);
                tempFile = System.IO.Path.GetTempPath() + fileName;
                if (System.IO.File.Exists(tempFile))
                {
                    byte[] bb = System.IO.File.ReadAllBytes(tempFile);
                    string fileHash2 = System.BitConverter.ToString(sha1.ComputeHash(bb)).Replace("-", string.Empty);

                    // Both hashes are uppercase hex with the dashes removed (bytes 0A-1B become
                    // "0A1B"), so equal strings mean the temp file already holds the same bytes
                    // and is reused unchanged.
                    if (fileHash == fileHash2)
                    {
                        fileOk = true;
                    }
                    else
                    {
                        fileOk = false;
                    }
                }
                else
                {
                    fileOk = false;
                }
            }

            if (!fileOk)
            {
                System.IO.File.WriteAllBytes(tempFile, ba);
            }

            asm = Assembly.LoadFile(tempFile);
            dic.Add(asm.FullName, asm);
        }

        public static Assembly Get(string assemblyFullName)
        {
            if (dic == null || dic.Count == 0)
                return null;
            else if (dic.ContainsKey(assemblyFullName))
                return dic[assemblyFullName];
            else
                return null;
        }
    }
}
