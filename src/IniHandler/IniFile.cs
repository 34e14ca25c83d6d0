/*
 * Reads and writes string values by section and key in one INI file, using the Windows kernel32
 * private-profile functions, with the file path fixed when the object is built.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace IniHandler
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,  string key, string val,string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,  string key, string def, System.Text.StringBuilder retVal, int size,string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void Write(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        public string Read(string Section, string Key)
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder(255);
            // The empty default makes a missing section or key come back as an empty string, and
            // the 255-character buffer cuts off longer values.
            GetPrivateProfileString(Section, Key, "", result, 255, path);
            return result.ToString();
        }
    }
}
