/*
 * Resolves facts about the running agent once, in the static constructor: its base directory, a
 * persistent installation id, the OS platform code and the product version. The installation id
 * lives in db/installation-id.config under the work directory. It is created with a new Guid when
 * the file is missing, so the same id survives restarts.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ValvaZo.Agent.Domain.Core;

public static class AgentInstance
{
    #region PublicProperties

    public static string WorkDirectory { get; }

    public static Guid InstallationId { get; }

    public static int Platform { get; }

    public static string Version { get; }

    #endregion PublicProperties

    #region PublicMethods

    /// <summary>
    /// Puts WorkDirectory in front of the given segments and joins them with Path.Combine. For
    /// example, GetPath("db", "installation-id.config") gives
    /// &lt;base&gt;/db/installation-id.config. A rooted segment makes Path.Combine discard
    /// everything before it.
    /// </summary>
    public static String GetPath(params string[] filePath)
    {
        var linkedList = new LinkedList<string>();

        var currentNode = linkedList.AddFirst(WorkDirectory);
        foreach (var item in filePath) { currentNode = linkedList.AddAfter(currentNode, item); }

        return Path.Combine([.. linkedList]);
    }

    #endregion PublicMethods

    #region Constructors

    /// <summary>
    /// Order matters: ResolveInstallationId calls GetPath, which reads WorkDirectory. If
    /// WorkDirectory were assigned later, Path.Combine would receive null and throw.
    /// </summary>
    static AgentInstance()
    {
        WorkDirectory = ResolveWorkDirectory();
        InstallationId = ResolveInstallationId();
        Platform = ResolvePlatform();
        Version = ResolveVersion();
    }

    #endregion Constructors

    #region PrivateMethods

    private static string ResolveWorkDirectory()
    {
        return AppDomain.CurrentDomain.BaseDirectory;
    }

    private static Guid ResolveInstallationId()
    {
        // Foi utilizado o GetPath pois pode ser que o app esteja environment dentro do Host de produção
        // e não na raiz da unidade.

        var filePath = GetPath("db", "installation-id.config");
        if (!File.Exists(filePath))
        {
            Directory.CreateDirectory(GetPath("db"));
            File.WriteAllText(filePath, Guid.NewGuid().ToString());
        }

        var fileText = File.ReadAllText(filePath);
        // Text that does not parse as a Guid, such as an empty or edited file, is overwritten with
        // a fresh id, so the installation id changes in that case.
        if (!Guid.TryParse(fileText, out var installationId)) { installationId = Guid.NewGuid(); File.WriteAllText(filePath, installationId.ToString()); }

        return installationId;
    }

    private static int ResolvePlatform()
    {
        // The first matching check wins, and any OS other than these three maps to UnDefined; the
        // enum value is returned as an int.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return (int)Agent.EAgentPlatform.Windows;
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return (int)Agent.EAgentPlatform.Linux;
        }
        else if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return (int)Agent.EAgentPlatform.Mac;
        }
        else
        {
            return (int)Agent.EAgentPlatform.UnDefined;
        }
    }

    /// <summary>
    /// Reads ProductVersion from the assembly's file. It returns null when Location is empty, as
    /// for assemblies not loaded from a file, such as in single-file publishing.
    /// </summary>
    private static string? ResolveVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();

        if (!String.IsNullOrWhiteSpace(assembly?.Location))
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;
        }

        return null;
    }

    #endregion PrivateMethods
}
