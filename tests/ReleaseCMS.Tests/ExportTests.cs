/*
 * Checks that a DbLightConfiguration builds an empty parameter container from a one-row catalogue.
 * It also saves two export templates through ExportTemplateModel, reloads them in order with the
 * selected one, and removes the settings file.
 */
using FendeVel.ContainerCore;
using FendeVel.Export.Classes;
using FendeVel.Export.ParametersExport.Model;

namespace ReleaseCMS.Tests;

public class ExportTests
{
    // A light database configuration opens its container; export templates are saved, loaded
    // back with the selected one, and removed.
    [Fact]
    public async Task TemplatesRoundTripAndAConfigurationOpensItsContainer()
    {
        var folder = ContainerFixture.NewFolder();
        ContainerFixture.WriteCatalogue(Path.Combine(folder, "light.cfg"), 64, ["Группа"], ["Group"],
            ContainerFixture.Row(1, 0, "BIN", "Высота", "Altitude", false, "Все", 1, 12, "2"));
        var configuration = new DbLightConfiguration(folder, "light.cfg", "Light");

        var container = configuration.GetEmptyContainer();
        Assert.Equal(["Altitude"], container.Parameters.Select(p => p.NameEng));
        Assert.Equal(1, (await configuration.GetEmptyContainerAsync(default)).Parameters.Count);
        // Without a folder and catalogue, no container is built and null comes back.
        Assert.Null(new DbLightConfiguration().GetEmptyContainer());

        // A fresh name per run keeps this settings file apart from any left by earlier runs.
        var name = "test-" + Guid.NewGuid().ToString("N");
        var model = new ExportTemplateModel(name);
        // The constructor alone is expected to create the settings file, before any Save.
        Assert.True(File.Exists(model.SettingFilePath));
        var template = new BaseExportTemplateModel { SettingName = "Fast", CountOfDigitsAfterDot = 3, Configuration = configuration };
        template.SelectedFrequency = Parameter.RegistrationFrequency.Frequency_4;
        template.ParametersToExport.Add(container.Parameters[0]);
        model.Filters.Add(new BaseExportTemplateModel { SettingName = "Slow" });
        model.Filters.Add(template);
        model.SelectedFilter = template;
        Assert.True(model.Save());

        var loaded = new ExportTemplateModel(name);
        Assert.Equal(["Slow", "Fast"], loaded.Filters.Select(f => f.SettingName));
        Assert.Equal("Fast", loaded.SelectedFilter.SettingName);
        // Frequency_4 is expected to come back as dt 0.25, a quarter second; the configuration and
        // the exported parameter are restored by their names.
        Assert.Equal((3, 0.25, "Light", "Altitude"),
            (loaded.SelectedFilter.CountOfDigitsAfterDot, loaded.SelectedFilter.dt, loaded.SelectedFilter.Configuration.Name, loaded.SelectedFilter.ParametersToExport.Single().NameEng));

        Assert.True(loaded.Remove());
        Assert.False(File.Exists(loaded.SettingFilePath));
    }
}
