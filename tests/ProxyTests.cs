/*
 * Runs Example.exe under mono in a fresh temporary folder holding copies of the built Example.exe
 * and Subassembly.dll plus a template, then checks what the run prints and whether the proxy dll
 * was written. Each test lays out its own folder first, and one test reruns the same folder to see
 * when the proxy is reused.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class ProxyTests
{
    /// <summary>
    /// Goes four levels up from the test output directory to the example's net48 build; Host copies
    /// from here, so that build must exist before the tests run.
    /// </summary>
    static readonly string Built = Path.Combine(AppContext.BaseDirectory, "../../../../example/bin/Debug/net48");

    // Lays out a fresh folder as the host has it, with the given template text.
    static string Host(string template)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        foreach (string file in new[] { "Example.exe", "Subassembly.dll" })
            File.Copy(Path.Combine(Built, file), Path.Combine(dir, file));
        File.WriteAllText(Path.Combine(dir, "ProxyDllTemplate.tpl"), template);
        return dir;
    }

    static string Run(string dir)
    {
        var start = new ProcessStartInfo("mono", "Example.exe") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        using var mono = Process.Start(start)!;
        // Stderr is read asynchronously while stdout is drained, so neither pipe can fill up and
        // stall mono; the stderr text is appended after the stdout text.
        var error = mono.StandardError.ReadToEndAsync();
        string output = mono.StandardOutput.ReadToEnd() + error.Result;
        mono.WaitForExit();
        return output;
    }

    static string Proxy(string dir) => Path.Combine(dir, "cb2193e4cf764de7be739cf4630b9c37_Proxy.dll");

    /// <summary>
    /// The class-name placeholder is left in the text, and only Draw prints, so the whole output of
    /// a run is the mark.
    /// </summary>
    static string Marked(string mark) =>
        "namespace Autodesk.SubassemblyComposer.CivilRuntime { public class %SubassemblyClassName_Proxy% {" +
        " public void Draw() { System.Console.Write(\"" + mark + "\"); } public void GetLogicalNames() {}" +
        " public void GetInputParameters() {} public void GetOutputParameters() {} } }";

    [Fact]
    public void FirstLoadCompilesProxyAndForwardsTheFourCalls()
    {
        string dir = Host(File.ReadAllText(Path.Combine(Built, "ProxyDllTemplate.tpl")));
        string values = ": CH_DE_Stellplatte_V2020 (cb2193e4cf764de7be739cf4630b9c37.xaml, 13.0.613.0)\n";
        Assert.Equal("GetLogicalNames" + values + "GetInputParameters" + values + "GetOutputParameters" + values + "Draw" + values, Run(dir));
        Assert.True(File.Exists(Proxy(dir)));
    }

    [Fact]
    public void ProxyIsReusedUntilTheTemplateIsNewer()
    {
        string dir = Host(Marked("old"));
        Assert.Equal("old", Run(dir));
        string template = Path.Combine(dir, "ProxyDllTemplate.tpl");
        File.WriteAllText(template, Marked("new"));
        // A template dated before the existing proxy must not cause a rebuild, so the old proxy
        // still runs.
        File.SetLastWriteTime(template, File.GetLastWriteTime(Proxy(dir)).AddMinutes(-1));
        Assert.Equal("old", Run(dir));
        // Once the template is dated after the proxy, it is recompiled; after the template is
        // deleted, the last proxy is still loaded.
        File.SetLastWriteTime(template, File.GetLastWriteTime(Proxy(dir)).AddMinutes(1));
        Assert.Equal("new", Run(dir));
        File.Delete(template);
        Assert.Equal("new", Run(dir));
    }

    [Fact]
    public void TemplateThatDoesNotCompileEndsTheRunWithoutProxy()
    {
        string dir = Host("not C#");
        Assert.Contains("Failed to compile assembly from source!", Run(dir));
        Assert.False(File.Exists(Proxy(dir)));
    }

    [Fact]
    public void ProxyWithoutTheClassReportsWhyItDidNotLoad()
    {
        string output = Run(Host("public class Other {}"));
        Assert.Contains("Failed to load the proxy assembly!", output);
        Assert.Contains("TypeLoadException", output);
    }
}
