/*
 * Sends the application's Trace output to a file in the user's Personal folder. LogInfo writes a
 * heading, followed by one indented line per tree node, giving its device type, sort value and,
 * for devices other than panels, the panel number.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using DL500GUI.Reflection;

namespace DL500GUI
{
    class Logger
    {
        private static FileStream traceLogStream; 

        public Logger()
        {
            
            string logName = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\_TraceLogFile.txt";
  
            // File.Create truncates any earlier log, and the using block closes it at once.
            using (FileStream fs = File.Create(logName))
            {
            }

            // FileShare.Read lets other programs read the log while it is open for writing.
            traceLogStream = File.Open(logName, FileMode.Open, FileAccess.Write, FileShare.Read);
            
            TextWriterTraceListener listener = new TextWriterTraceListener(traceLogStream);
            Trace.Listeners.Add(listener);
            // AutoFlush writes each entry at once, so the file stays current even if Close is
            // never called.
            Trace.AutoFlush = true;
        }

        public void Close()
        {
            Trace.Close();
            traceLogStream.Close();
        }

        public void LogInfo(string text, ArrayList list)
        {

            Trace.WriteLine(text);

            if (list == null || list.Count == 0)
            {
                return;
            }

            Trace.Indent();

            // Every item must be a TreeNode whose Tag is a TMenuNodeData; anything else throws.
            foreach (TreeNode node in list)
            {
                TMenuNodeData data = node.Tag as TMenuNodeData;

           
                string str = string.Format("{0}: {1} ", data.menuTemplate.devType, data.sortFieldValue);

                Trace.Write(str);

                str = "";

                if (!data.menuTemplate.devType.Equals("panelDev", StringComparison.InvariantCultureIgnoreCase))
                {
                    str = string.Format(",(Panel: {0})", (int)data.filterParam);
                }

                Trace.WriteLine(str);                
            }

            Trace.Unindent();
            Trace.WriteLine("");
            
        }
       
       
    }
}
