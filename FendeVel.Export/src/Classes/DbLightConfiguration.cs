/*
 * Describes one named database configuration and loads its parameter container. Its container and
 * express file names are resolved against a folder path, and the extension methods load a
 * ParametersContainer from the container file only when a container file name is set. The
 * parameterless constructor points at a "Databases" folder under the current directory and leaves
 * the name and container file name null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MathCore.Annotations;
using FendeVel.ContainerCore;

namespace FendeVel.Export.Classes;

public class DbLightConfiguration
{
    private string DbFolderPath { get; set; }

    public string Name { get; set; }

    public string ContainerFileName { get; set; }

    /// <summary>
    /// Built anew on every read from the current folder path and file name.
    /// </summary>
    public FileInfo ContainerFile => new(Path.Combine(DbFolderPath, ContainerFileName));

    public string ExpressFilename { get; set; }

    /// <summary>
    /// Stays null while no express file name is set.
    /// </summary>
    public FileInfo ExpressFile =>
        ExpressFilename == null ? null : new(Path.Combine(DbFolderPath, ExpressFilename));

    public override string ToString() => Name;

    public DbLightConfiguration() : this(
        Path.Combine(Environment.CurrentDirectory, "Databases"), null!, null!)
    {
    }

    public DbLightConfiguration(string FolderPath, string FileName, string ConfigurationName)
    {
        DbFolderPath = FolderPath;
        ContainerFileName = FileName;
        Name = ConfigurationName;
    }
}

public static class DbLightConfigurationExtensions
{
    /// <summary>
    /// Returns null when the configuration is null or its container file name is null or empty.
    /// </summary>
    public static ParametersContainer? GetEmptyContainer([CanBeNull] this DbLightConfiguration? config) => config?.ContainerFileName is {Length: > 0}
        ? ParametersContainer.LoadContainer(config.ContainerFile.FullName)
        : null;

    [SuppressMessage("ReSharper", "AsyncApostle.AsyncAwaitMayBeElidedHighlighting")]
    public static async Task<ParametersContainer?> GetEmptyContainerAsync(
        [CanBeNull] this DbLightConfiguration? config,
        CancellationToken Cancel
    ) => config?.ContainerFileName is {Length: > 0}
        ? await ParametersContainer.LoadContainerAsync(config.ContainerFile.FullName, Cancel)
        : null;
}
