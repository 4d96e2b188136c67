/*
 * Walks a directory tree depth first, appending to two public strings. For each C source file it
 * appends the relative path, and for each subfolder a quoted "./"-prefixed entry. The caller
 * closes both strings and writes them out.
 */
using System;
using System.IO;

namespace Regenerate_Console
{
    class Regenerate
    {
        public string str_component_srcs = "set(COMPONENT_SRCS ";
        public string str_component_add_includedirs = "set(COMPONENT_ADD_INCLUDEDIRS ";

        public string str_folder_start = "C:/";
        /// <summary>
        /// Sets the same values as the field initializers; callers override them before scanning.
        /// </summary>
        public Regenerate()
        {
            str_component_srcs = "set(COMPONENT_SRCS ";
            str_component_add_includedirs = "set(COMPONENT_ADD_INCLUDEDIRS ";

            str_folder_start = "C:/";
        }

        public void TreeScan(string sDir, string sFolderStart)
        {
            string tmpStr;

            foreach (string FilesFound in Directory.GetFiles(sDir))
            {
                // Only the .c and .C extensions are collected; headers and all other files are
                // skipped.
                if ((Path.GetExtension(FilesFound) == ".c") || (Path.GetExtension(FilesFound) == ".C"))
                {
                    // Removing the start folder leaves a relative path, e.g. start C:\proj\ and
                    // file C:\proj\main\app.c give main\app.c. A leading separator left behind is
                    // dropped, and the trailing space separates entries.
                    tmpStr = FilesFound.Replace(sFolderStart, "");
                    if ((tmpStr[0] == '/') || (tmpStr[0] == '\\'))
                        tmpStr = tmpStr.Remove(0, 1);

                    tmpStr += " ";

                    str_component_srcs += tmpStr;

                    Console.WriteLine("Added file " + FilesFound);
                }
            }

            // A folder's own files are recorded before its subfolders, and each subfolder is
            // listed before its contents are scanned.
            foreach (string DirFound in Directory.GetDirectories(sDir))
            {
                tmpStr = DirFound.Replace(sFolderStart, "");

                str_component_add_includedirs += "\"./" + tmpStr + "\" ";

                Console.WriteLine("Added directory " + DirFound);

                TreeScan(DirFound, sFolderStart);
            }
        }
    }
}
