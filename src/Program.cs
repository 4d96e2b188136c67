/*
 * Generates a component CMakeLists.txt for the folder that holds the executable. A Regenerate
 * instance first scans that folder tree and accumulates source files and include directories into
 * two strings. Main then writes an optional block of compiler flags, the two accumulated lists
 * with forward slashes, and the register_component() call. Two console prompts decide which tail
 * follows: extra compile options, or ULP module settings. The first answer also decides whether
 * the second question is asked at all.
 */
using Regenerate_Console;
using System;
using System.IO;

namespace Regenerate_Console
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("********************************************************************************");
            Console.WriteLine("REGENERATE for ESP32 projects");
            Console.WriteLine("********************************************************************************");
            Console.WriteLine("Executing from " + AppDomain.CurrentDomain.BaseDirectory);

            Regenerate rgn = new Regenerate();
            // The scan root and the prefix stripped from every recorded path are the same folder,
            // so all entries come out relative to the executable's folder.
            rgn.str_folder_start = AppDomain.CurrentDomain.BaseDirectory;

            rgn.str_component_srcs = "set(COMPONENT_SRCS ";
            // Replaces the constructor's starting include list, so the generated list begins with
            // a quoted blank entry and the component root "./" before the scanned subfolders.
            rgn.str_component_add_includedirs = "set(COMPONENT_ADD_INCLUDEDIRS \" \" \"./\"  ";

            // Both strings must be primed before this call, because TreeScan only appends to them.
            rgn.TreeScan(rgn.str_folder_start, rgn.str_folder_start);

            // Overwrite the previous file if it already exists; opened only after the scan, so a
            // failed scan leaves it as it was
            FileStream fs_CMakeLists = new FileStream(rgn.str_folder_start + "\\CMakeLists.txt", FileMode.Create, FileAccess.Write);
            StreamWriter sw_CMakeLists = new StreamWriter(fs_CMakeLists);

            Console.Write("Add EPP additional flags? (default YES, insert NO to avoid insertion): ");
            string answer = Console.ReadLine();

            bool bToAdd = true;

            // Only the exact text "NO" disables the flags, and the match is case-sensitive; "no",
            // an empty line or a null from end of input all keep the default.
            if (answer == "NO")
                bToAdd = false;

            if (bToAdd == true)
            {
                Console.Write("Adding EPP flags...");

                // The flag lines are written before the source lists and before
                // register_component(). Lines starting with # are CMake comments and have no
                // effect. The C and C++ blocks carry the same definitions and warning switches.
                sw_CMakeLists.WriteLine("#string(APPEND CMAKE_C_FLAGS \" -DUPLUGSDK_CONFIG_FILE=\\\"uplus_config_file_all.h\\\" \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DUPLUGSDK_VERSION=2.0.0 \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DUPLUGSDK_REVISION=10000 \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DUPLUGSDK_MODULE=10 \")");
                sw_CMakeLists.WriteLine("#string(APPEND CMAKE_C_FLAGS \" -DDEBUG_VERSION \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DUSE_C_LIB \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DUSE_INET_LIB \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DUSE_SELECT_LIB \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -DPOSIX_NET \")");
                sw_CMakeLists.WriteLine("");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -Wno-char-subscripts \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -Wno-pointer-sign \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -Wno-maybe-uninitialized \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_C_FLAGS \" -Wno-implicit-function-declaration \")");
                sw_CMakeLists.WriteLine("");
                sw_CMakeLists.WriteLine("#string(APPEND CMAKE_CXX_FLAGS \" -DUPLUGSDK_CONFIG_FILE=\\\"uplus_config_file_all.h\\\" \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DUPLUGSDK_VERSION=2.0.0 \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DUPLUGSDK_REVISION=10000 \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DUPLUGSDK_MODULE=10 \")");
                sw_CMakeLists.WriteLine("#string(APPEND CMAKE_CXX_FLAGS \" -DDEBUG_VERSION \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DUSE_C_LIB \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DUSE_INET_LIB \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DUSE_SELECT_LIB \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -DPOSIX_NET \")");
                sw_CMakeLists.WriteLine("");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -Wno-char-subscripts \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -Wno-pointer-sign \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -Wno-maybe-uninitialized \")");
                sw_CMakeLists.WriteLine("string(APPEND CMAKE_CXX_FLAGS \" -Wno-implicit-function-declaration \")");
                sw_CMakeLists.WriteLine("");
            }

            // The closing parenthesis completes each set() command begun in the primed strings.
            // Windows separators become forward slashes here, e.g. main\app.c becomes main/app.c.
            sw_CMakeLists.Write( (rgn.str_component_srcs.Replace('\\', '/')) + ")\n");
            sw_CMakeLists.Write( (rgn.str_component_add_includedirs.Replace('\\', '/')) + ")\n");
            sw_CMakeLists.Write("\nregister_component()\n");
            
            // This line refers to ${COMPONENT_TARGET}, so it has to come after
            // register_component().
            if (bToAdd == true)
                sw_CMakeLists.WriteLine("target_compile_options(${COMPONENT_TARGET} PRIVATE -Wno-error=stringop-truncation -Wno-error=format-overflow=)");

            // The ULP question is asked only when the flags were declined, so the compile options
            // and the ULP lines never appear in the same file.
            if (bToAdd == false)
            {
                Console.Write("Add E0 ULP module (default NO, insert YES to add): ");
                answer = Console.ReadLine();

                // Here the default is the opposite of the first prompt: only the exact text "YES"
                // adds the ULP lines.
                if (answer == "YES")
                {
                    Console.Write("Adding ULP data...");
                    sw_CMakeLists.Write("\nset(ULP_APP_NAME ulp_KnobMonitor)");
                    sw_CMakeLists.Write("\nset(ULP_S_SOURCES ulp/KnobMonitor.S)");
                    sw_CMakeLists.Write("\nset(ULP_EXP_DEP_SRCS  \"Hmi/E0SW_Hmi.c\")");
                    sw_CMakeLists.Write("\ninclude(${IDF_PATH}/components/ulp/component_ulp_common.cmake)");
                }
            }

            // Closing the writer flushes its buffered text into the file; without it the file can
            // be left incomplete.
            sw_CMakeLists.Close();
            Console.WriteLine("\nPress any key to terminate...");
            // Waits for a key so the console log stays visible.
            Console.ReadKey();

        }
    }
}
