/*
 * Runs the Regenerate_Console program in a throwaway component folder of fixture files, feeds it
 * two answers on standard input, and checks the CMakeLists.txt it writes and the prompts it
 * prints. Each test calls Run, which leaves the program's console text in the output field, then
 * inspects the returned file text directly or through Entries for the source and include lists.
 * The compile flags are declined only by an exact NO, and the ULP question is printed only after
 * that decline.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class RegenerateTests
{
    /// <summary>
    /// Expected fragments of the written file; the ULP block names the fixture's ulp/KnobMonitor.S
    /// and Hmi/E0SW_Hmi.c.
    /// </summary>
    const string Register = "\nregister_component()\n";
    const string CFlag = "string(APPEND CMAKE_C_FLAGS \" -DUPLUGSDK_VERSION=2.0.0 \")";
    const string CxxFlag = "string(APPEND CMAKE_CXX_FLAGS \" -DPOSIX_NET \")";
    const string Target = "target_compile_options(${COMPONENT_TARGET} PRIVATE -Wno-error=stringop-truncation -Wno-error=format-overflow=)";
    const string Ulp = "\nset(ULP_APP_NAME ulp_KnobMonitor)\nset(ULP_S_SOURCES ulp/KnobMonitor.S)\nset(ULP_EXP_DEP_SRCS  \"Hmi/E0SW_Hmi.c\")\ninclude(${IDF_PATH}/components/ulp/component_ulp_common.cmake)";
    const string UlpPrompt = "Add E0 ULP module";

    /// <summary>
    /// Console text of the latest Run, kept so tests can check which prompts were printed.
    /// </summary>
    string output;

    // Makes a component folder, copies the exe into it, runs it there under Mono with the answers
    // on its standard input and returns the CMakeLists.txt that it wrote.
    string Run(string answers, string oldCMakeLists = null, bool lockedFolder = false)
    {
        string dir = Path.Combine(Path.GetTempPath(), "regen-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(dir, "Hmi", "deep"));
        Directory.CreateDirectory(Path.Combine(dir, "ulp"));
        // Fixture: C sources, one with an upper-case extension, files that must not be listed, and
        // subfolders two levels deep.
        foreach (string f in new[] { "main.c", "UP.C", "notes.txt", "Hmi/E0SW_Hmi.c", "Hmi/deep/x.c", "Hmi/deep/x.h", "ulp/KnobMonitor.S" })
            File.WriteAllText(Path.Combine(dir, f), "");
        if (oldCMakeLists != null)
            File.WriteAllText(Path.Combine(dir, "CMakeLists.txt"), oldCMakeLists);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Regenerate_Console.exe"), Path.Combine(dir, "Regenerate_Console.exe"));
        // A subfolder that the scan may not read; root is denied nothing, so the program then runs
        // as nobody, with write access to the old CMakeLists.txt.
        bool asNobody = lockedFolder && Environment.UserName == "root";
        if (lockedFolder)
        {
            Directory.CreateDirectory(Path.Combine(dir, "locked"), UnixFileMode.None);
            // Only done with lockedFolder, which therefore needs an old CMakeLists.txt; read and
            // write for everyone lets the unprivileged user replace it.
            File.SetUnixFileMode(Path.Combine(dir, "CMakeLists.txt"), (UnixFileMode)0b110_110_110);
        }

        var start = new ProcessStartInfo(asNobody ? "setpriv" : "mono", (asNobody ? "--reuid=65534 --regid=65534 --clear-groups mono " : "") + "Regenerate_Console.exe")
        {
            WorkingDirectory = dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = lockedFolder,
        };
        start.Environment["MONO_IOMAP"] = "all";
        using (Process p = Process.Start(start))
        {
            p.StandardInput.Write(answers);
            p.StandardInput.Close();
            // Reading starts before the wait so that a full output pipe cannot stall the program.
            var read = p.StandardOutput.ReadToEndAsync();
            Assert.True(p.WaitForExit(60000), "the program did not end");
            output = read.Result;
        }
        string text = File.ReadAllText(Path.Combine(dir, "CMakeLists.txt"));
        if (lockedFolder)
            File.SetUnixFileMode(Path.Combine(dir, "locked"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Directory.Delete(dir, true);
        return text;
    }

    // The entries of the list line that starts with the prefix, sorted, since the order of
    // siblings follows the file system.
    static string[] Entries(string text, string prefix)
    {
        // Single throws unless exactly one line starts with the prefix.
        string line = text.Split('\n').Single(l => l.StartsWith(prefix));
        // For example, "set(COMPONENT_SRCS main.c UP.C)" yields UP.C then main.c, because ordinal
        // order puts upper case first.
        return line.Substring(prefix.Length).TrimEnd(')').Split(' ', StringSplitOptions.RemoveEmptyEntries).OrderBy(e => e, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void DefaultReplyWritesFlagsThenListsThenTargetOptions()
    {
        string text = Run("\n\n");

        // With the default reply, a commented-out C flag line opens the file, ahead of the real
        // flags.
        Assert.StartsWith("#string(APPEND CMAKE_C_FLAGS", text);
        Assert.True(text.IndexOf(CFlag) < text.IndexOf(CxxFlag));
        Assert.True(text.IndexOf(CxxFlag) < text.IndexOf("set(COMPONENT_SRCS "));
        Assert.Contains("\nset(COMPONENT_ADD_INCLUDEDIRS \" \" \"./\"  ", text);
        Assert.EndsWith(")\n" + Register + Target + Environment.NewLine, text);
        Assert.DoesNotContain(UlpPrompt, output);
    }

    [Fact]
    public void NoThenYesWritesListsAndUlpSectionWithoutFlags()
    {
        // NO declines the flags, which brings up the ULP question that YES then accepts.
        string text = Run("NO\nYES\n");

        Assert.StartsWith("set(COMPONENT_SRCS ", text);
        Assert.EndsWith(")\n" + Register + Ulp, text);
        Assert.DoesNotContain("CMAKE_C_FLAGS", text);
        Assert.DoesNotContain(Target, text);
    }

    [Fact]
    public void OnlyExactNoDeclinesTheFlags()
    {
        string text = Run("no\nYES\n");

        Assert.Contains(CFlag, text);
        Assert.DoesNotContain("ULP_APP_NAME", text);
    }

    [Fact]
    public void OnlyExactYesAddsTheUlpSection()
    {
        string text = Run("NO\nyes\n");

        Assert.EndsWith(Register, text);
        Assert.Contains(UlpPrompt, output);
    }

    [Fact]
    public void ScanListsCFilesAndSubfoldersAtAnyDepth()
    {
        string text = Run("NO\n\n");

        // notes.txt and the header are left out, and UP.C shows that the extension match ignores
        // case.
        Assert.Equal(new[] { "Hmi/E0SW_Hmi.c", "Hmi/deep/x.c", "UP.C", "main.c" }, Entries(text, "set(COMPONENT_SRCS "));
        // Every subfolder is listed, even ulp, which holds no C file.
        Assert.Equal(new[] { "\"./Hmi\"", "\"./Hmi/deep\"", "\"./ulp\"" }, Entries(text, "set(COMPONENT_ADD_INCLUDEDIRS \" \" \"./\"  "));
    }

    [Fact]
    public void OldCMakeListsIsOverwrittenButKeptWhenTheScanFails()
    {
        // The old file is longer than the new one, so any leftover '#' would show that it was only
        // partly overwritten.
        string old = new string('#', 5000) + "\nset(COMPONENT_SRCS old.c)\n";

        string text = Run("NO\n\n", old);

        Assert.DoesNotContain("old.c", text);
        Assert.DoesNotContain("#", text);
        // The unreadable folder makes the scan fail, and the old text must come back unchanged.
        Assert.Equal(old, Run("NO\n\n", old, lockedFolder: true));
    }
}
