/*
 * Writes embedded SciLexer bytes as SciLexer.dll beside the running assembly, so the library can
 * be loaded from that directory.
 */
using LanvoTro.PUDataBase.Properties;
using System.IO;
using System.Reflection;

namespace LanvoTro.PUDataBase
{
    class ResourceExtractor
    {
        static ResourceExtractor()
        {
        }

        public static void ExtractResourcesToFile()
        {
            // Add SciLexerDll
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string filePath = Path.Combine(folderPath, "SciLexer.dll");
            
            // check if file already exists
            if (!File.Exists(filePath))
            {
                // Only a missing file is written; an existing one is kept even if its bytes
                // differ. Errors such as a read-only folder reach the caller.
                using (FileStream sw = new FileStream(filePath, System.IO.FileMode.Create))
                {
                    byte[] bytesInStream = Resources.SciLexer;
                    sw.Write(bytesInStream, 0, bytesInStream.Length);
                }
            }
        }
    }
}
