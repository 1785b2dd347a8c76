using System.Reflection;

using ClosedXML.Excel;

using ReleaseCMS.DEMO.Classes.Checks;
using ReleaseCMS.DEMO.Classes.ComplexInfo;
using ReleaseCMS.DEMO.Classes.Filter;
using ReleaseCMS.DEMO.Classes.Tasks;
using ReleaseCMS.DEMO.Report;
using ReleaseCMS.DEMO.ViewModels.Checks;
using ReleaseCMS.DEMO.ViewModels.Filter;
using ReleaseCMS.DEMO.ViewModels.Reports;
using ReleaseCMS.DEMO.ViewModels.Tasks;

namespace ReleaseCMS.Tests;

/// <summary>
/// Task filters, checks, report templates and the task and check reports, on the paths
/// that run without WPF. Checks and templates live in the program's folders (Settings-relative), so each
/// test names its own files uniquely and removes them.
/// Runs apart from the other class of the "Program folders" collection, which reads those folders.
/// </summary>
[Collection("Program folders")]
public class TaskFiltersAndChecksTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    private static string Unique(string Name) => $"{Name} {Guid.NewGuid().ToString("N")[..8]}";

    // A task filter runs its enabled filters over the faults (the Run button: TaskFilter.EnableFilter)
    [Fact]
    public async Task A_task_filter_run_keeps_the_faults_its_enabled_filters_match()
    {
        var (_, _, faults, _) = await ProgramFixture.ReadAcarsDump();
        var task = new TaskFilter(Unique("Task filter"));
        task.Filter.Filters.Add(new FilterConfigurationModel { MSName = "HYD" });
        task.Filter.Filters.Add(new FilterConfigurationModel { FaultID = 7 });
        task.Filter.Filters.Add(new FilterConfigurationModel { FaultID = 255, FilterStatus = false });

        await task.EnableFilter(faults);

        Assert.Equal([112, 7], task.FiltredFaults.Select(f => f.Fault.FaultID));
        Assert.Equal((true, 2, true), (task.Initialized, task.LastCheckFaultsCount, task.HaveFaults));
    }

    // A fault that two enabled filters match is listed once
    [Fact]
    public async Task A_fault_two_filters_match_is_listed_once()
    {
        var (_, _, faults, _) = await ProgramFixture.ReadAcarsDump();
        var filters = new FilterConfigurationWindowViewModel();
        filters.Filters.Add(new FilterConfigurationModel { FaultID = 112 });
        filters.Filters.Add(new FilterConfigurationModel { MSName = "HYD" });

        Assert.Equal([112], (await FaultsFilter.GetFiltredFaultsAsync(faults, filters)).Select(f => f.Fault.FaultID));
    }

    // A check's tasks are saved, loaded by the checks window's model, kept through its rename and
    // through the rename of a task (TaskFiltersViewModel's rename calls Check.RenameTaskInCheck)
    [Fact]
    public void A_check_keeps_its_tasks_through_save_load_and_renames()
    {
        var (name, hyd, cpcs) = (Unique("Check"), Unique("29 - HYD"), Unique("21 - CPCS"));
        Assert.True(new Check { Name = name, TaskNames = [hyd, cpcs] }.Save());
        var model = new CheckViewModel(null, "Demo", name, []);
        var old_file = model.Check.CheckFilePath;
        try
        {
            Assert.Equal([hyd, cpcs], model.Check.TaskNames);

            Assert.True(model.Rename(name + " new"));
            Assert.False(File.Exists(old_file));
            // a name that cannot be saved (its folder does not exist) keeps the check, its name and its file
            var saved_file = model.Check.CheckFilePath;
            Assert.False(model.Rename(name + " new/in a missing folder"));
            Assert.Equal((name + " new", true), (model.Check.Name, File.Exists(saved_file)));
            Check.RenameTaskInCheck(hyd, hyd + " LO");

            var saved = Assert.Single(Check.CheckContainsTask(hyd + " LO"));
            Assert.Equal(name + " new", saved.Name);
            Assert.Equal([cpcs, hyd + " LO"], saved.TaskNames);
        }
        finally
        {
            File.Delete(old_file);
            File.Delete(model.Check.CheckFilePath);
        }
    }

    // A name that equals a listed check's but for its spaces is refused: the rename would overwrite that check's file
    [Fact]
    public void A_check_name_that_equals_a_listed_one_but_for_spaces_is_refused()
    {
        var check = new CheckViewModel(null, "Demo", Unique("Dup"), []);
        try
        {
            var model = new ChecksViewModel { Checks = [check] };
            bool CanCreate(string Name) => (bool)typeof(ChecksViewModel).GetMethod("CanCreateNewTaskFilterCommandExecuted", Private)!.Invoke(model, [Name])!;

            Assert.False(CanCreate(" " + check.Check.Name + " "));
            Assert.True(CanCreate(check.Check.Name + " 2"));
        }
        finally { File.Delete(check.Check.CheckFilePath); }
    }

    // "Add all" adds the tasks the filter box shows; the others stay offered
    [Fact]
    public void Add_all_adds_the_shown_tasks_and_keeps_offering_the_others()
    {
        var model = new CheckViewModel(null, "Demo", Unique("Add all"), []);
        try
        {
            // What opening the settings window and typing in its filter box do (both need WPF)
            void Filter(string Text)
            {
                typeof(CheckViewModel).GetField("_AllTaskNameTextFilter", Private)!.SetValue(model, Text);
                typeof(CheckViewModel).GetMethod("OnAllTaskFilterTextChanged", Private)!.Invoke(model, null);
            }
            typeof(CheckViewModel).GetField("_NotIncludedTask", Private)!.SetValue(model, new List<string> { "HYD 1", "HYD 2", "BLEED 1" });
            Filter("hyd");

            model.AddAllTaskCommand.Execute(null);
            Filter("");

            Assert.Equal(["HYD 1", "HYD 2"], model.Check.TaskNames);
            Assert.Equal(["BLEED 1"], model.NotIncludingTask);
        }
        finally
        {
            File.Delete(model.Check.CheckFilePath);
        }
    }

    // The result of a check not yet run (its task filters are made by the first run) opens nothing
    [Fact]
    public void The_result_of_a_check_not_yet_run_opens_nothing()
    {
        var model = new CheckViewModel(null, "Demo", Unique("Result"), []);
        try
        {
            typeof(ChecksViewModel).GetMethod("OnOpenCheckResultWindowCommandExecuted", Private)!.Invoke(null, [model]);
            Assert.Null(model.Tasks);
        }
        finally
        {
            File.Delete(model.Check.CheckFilePath);
        }
    }

    // The checks window lists the .check files of the checks folder only (and makes no check of another file)
    [Fact]
    public void The_checks_window_takes_only_check_files()
    {
        var other = Path.Combine(Check.ChecksPath, Unique("notes") + ".txt");
        Directory.CreateDirectory(Check.ChecksPath);
        File.WriteAllText(other, "");
        try
        {
            var model = new ChecksViewModel();
            typeof(ChecksViewModel).GetMethod("GetAllChecks", Private)!.Invoke(model, null);

            Assert.DoesNotContain(model.Checks, c => c.Check.Name == Path.GetFileNameWithoutExtension(other));
        }
        finally
        {
            File.Delete(other);
            File.Delete(Path.ChangeExtension(other, Check.FileExtension));
        }
    }

    // The task report of a task filter and the check report of two, from the shipped templates (the
    // report commands ask for the file, which needs WPF): the standard template lists the
    // task, its filters, its faults and their tasks (a task record without a task number included);
    // a task without faults gets the empty template
    [Fact]
    public async Task The_task_and_check_reports_fill_the_shipped_templates()
    {
        var (dump, _, faults, _) = await ProgramFixture.ReadAcarsDump();
        Task_Data Cms112 = new() { Cms = new() { FaultID = 112, Source = "HYD CENTRAL" } };
        await (Task)typeof(FaultComplexInfo).GetMethod("SetTasks", Private)!.Invoke(faults[0], [new[]
        {
            new BstoAtaTask_info { ATA = "29", Tasks = [
                new() { TaskNo = ["29-11-00-710-801", "29-11-00-710-802"], TaskDescription = ["HSCU test"], Data = Cms112 },
                new() { TaskNo = [], TaskDescription = [], Data = Cms112 }] }
        }])!;
        var hyd = new TaskFilter(Unique("HYD"));
        hyd.Filter.Description = "Hydraulics";
        hyd.Filter.Filters.Add(new FilterConfigurationModel { FilterID = 1, MSName = "HYD" });
        var none = new TaskFilter(Unique("None"));
        none.Filter.Filters.Add(new FilterConfigurationModel { FaultID = 999 });
        await hyd.EnableFilter(faults);
        await none.EnableFilter(faults);
        var task_report = Path.ChangeExtension(dump, ".task.xlsx");
        Assert.True(await TaskReport.InitExportAsync(task_report, TaskReport.StandardTemplateFilePath, hyd, "Demo"));
        var check_report = Path.ChangeExtension(dump, ".check.xlsx");
        Assert.True(await TaskReport.InitMultyExportAsync(check_report, TaskReport.StandardTemplateFilePath, [hyd, none], "Demo"));

        using (var book = new XLWorkbook(task_report))
        {
            var sheet = book.Worksheet(1);
            string Cell(string Address) => sheet.Cell(Address).GetString();
            Assert.Equal([hyd.Name, "Demo", "Hydraulics"], new[] { Cell("B2"), Cell("B5"), Cell("B6") });
            Assert.Equal(["1", "HYD"], new[] { Cell("A10"), Cell("J10") });
            Assert.Equal(["112", "HYD CENTRAL", "29-11"], new[] { Cell("L14"), Cell("J14"), Cell("K14") });
            Assert.Equal(["29-11-00-710-801\n 29-11-00-710-802", "HSCU test"], new[] { Cell("C15"), Cell("D15") });
            Assert.Equal(["Task", ""], new[] { Cell("B16"), Cell("C16") });
            Assert.Equal(16, sheet.LastRowUsed()!.RowNumber());
        }
        using (var book = new XLWorkbook(check_report))
        {
            Assert.Equal([hyd.Name, none.Name], book.Worksheets.Select(w => w.Name));
            Assert.Equal("112", book.Worksheet(1).Cell("L14").GetString());
            Assert.Equal("No faults found", book.Worksheet(2).Cell("A13").GetString());
        }
    }

    // The templates manager copies a template into the program's templates folder, renames the
    // copy (the naming panel's OK) and removes it; the standard templates cannot be removed
    [Fact]
    public void A_template_is_copied_renamed_and_removed()
    {
        var model = new ReportTemplateViewModel();
        var standard = model.Templates.Single(f => f.FullName == TaskReport.StandardTemplateFilePath);
        var name = Unique("Template");
        var renamed = Path.Combine(TaskReport._StandardTemlatePath, name + ".xlsx");
        model.CopyTemplateCommand.Execute(standard);
        var copy = model.Templates.Last();
        try
        {
            Assert.StartsWith("New Template", copy.Name);

            model.RenameTemplateCommand.Execute(copy);
            model.CreateNewTemplateCommand.Execute(name);
            Assert.Equal(renamed, model.Templates.Last().FullName);
            Assert.True(File.Exists(renamed));

            Assert.False(model.RemoveTemplateCommand.CanExecute(standard));
            model.RemoveTemplateCommand.Execute(model.Templates.Last());
            Assert.False(File.Exists(renamed));
            Assert.DoesNotContain(model.Templates, f => f.FullName == renamed);
        }
        finally
        {
            File.Delete(copy.FullName);
            File.Delete(renamed);
        }
    }

    // Cancelling the naming panel ends a rename, so its next OK makes a new template instead of
    // moving the template whose rename was cancelled
    [Fact]
    public void Cancelling_a_template_rename_ends_it()
    {
        var model = new ReportTemplateViewModel();
        model.RenameTemplateCommand.Execute(model.Templates.First());

        model.CloseModalCommand.Execute(null);

        Assert.Null(model.IsNameEdit);
    }
}
