/*
 * Collects log lines in one shared static string, each ending in "\n", and writes the whole buffer
 * to a file on request, ignoring I/O errors.
 */
using System.IO;

namespace CleanUp
{
    public static class LogManager
    {
        public static string m_strTotalLog = "";
        public static void AddLog(string strLog)
        {
            m_strTotalLog = m_strTotalLog + strLog + "\n";
        }

        public static void WriteLogToFile(string strFileName)
        {
            try
            {
                File.WriteAllText(strFileName, m_strTotalLog);
            }
            catch (IOException)
            {

            }
        }
    }
}
