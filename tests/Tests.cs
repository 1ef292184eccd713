/*
 * Checks the scripts from outside with xUnit. The validator tests type characters into the two TMP
 * validators and compare what each call returns, plus the final text and caret. The plan tests
 * write p{day}.xml files into a fresh temp folder, serve that folder through SchoolServer and
 * build the scene with Program.BuildScene. They then drive SetVertretungsPlan or
 * LoadVertretungsplan, either blocking with Wait or inside a MainThread loop, and read the result
 * back from labels and Program.ListLines. The browser test puts a shell script on PATH where the
 * plan's URL points and checks that opening the plan runs it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using Xunit;
using Wochentage = VertretungsplanManager.Wochentage;

// The plan jobs share the download file in the current folder and the served folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ValidatorTests
{
    /// <summary>Types each character as TMP_InputField does; returns what Validate returned for each.</summary>
    static string Type(TMP_InputValidator validator, ref string text, ref int pos, string typed)
    {
        string returned = "";
        foreach (char ch in typed) returned += validator.Validate(ref text, ref pos, ch);
        return returned;
    }

    [Fact]
    public void DigitValidatorAppendsDigitsAndRejectsLetters()
    {
        string text = "";
        int pos = 0;
        // 'a' returns '\0' and changes neither text nor caret, so 3 lands at index 2 and the caret
        // ends at 3.
        Assert.Equal("12\03", Type(new TMP_DigitValidator(), ref text, ref pos, "12a3"));
        Assert.Equal(("123", 3), (text, pos));
    }

    [Fact]
    public void PhoneValidatorFormatsDigitsRejectsLettersAndStopsWhenFull()
    {
        string text = "";
        int pos = 0;
        Assert.Equal("12\0", Type(new TMP_PhoneNumberValidator(), ref text, ref pos, "12x"));
        // Two accepted digits give three characters because a parenthesis goes in front of the
        // first one; 'x' returns '\0'.
        Assert.Equal(("(12", 3), (text, pos));

        text = "";
        Type(new TMP_PhoneNumberValidator(), ref text, ref pos, "030123456789");
        // Ten digits fill the format, so the last two of the twelve are dropped and the caret
        // stops at the text's length of 14.
        Assert.Equal(("(030) 123-4567", 14), (text, pos));
    }
}

public class PlanTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own random folder, which
    /// Dispose deletes.
    /// </summary>
    readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly string startDirectory = Environment.CurrentDirectory;

    public void Dispose()
    {
        // The current directory is restored before the delete, so later tests don't resolve files
        // inside a removed folder.
        Environment.CurrentDirectory = startDirectory;
        Directory.Delete(folder, true);
    }

    /// <summary>Writes p{day}.xml with the title, rows of six cells split at '|', and two fuss lines.</summary>
    void WritePlan(string day, string title, params string[] rows)
    {
        // Splitting "5a|1|Ma|Mül|101|" at '|' gives six cells, the last one empty.
        var haupt = rows.Select(row => "<aktion>" + string.Concat(row.Split('|').Select(cell => "<c>" + cell + "</c>")) + "</aktion>");
        File.WriteAllText(Path.Combine(folder, "p" + day + ".xml"),
            "<vp><kopf><titel>" + title + "</titel></kopf><haupt>" + string.Concat(haupt) + "</haupt><fuss><z>Eins</z><z>Zwei</z></fuss></vp>");
    }

    VertretungsplanManager Show(Action<VertretungsplanManager> start)
    {
        // Serve is called again in every test because its folder is static and has to point at
        // this test's folder.
        SchoolServer.Serve(folder);
        var manager = Program.BuildScene();
        start(manager);
        return manager;
    }

    /// <summary>
    /// The list ends with two pairs of entries, one for each fuss line: a "Zusätzliche
    /// Informationen" entry, then the line's text.
    /// </summary>
    static readonly string[] Notes = { "Zusätzliche Informationen", "Eins", "Zusätzliche Informationen", "Zwei" };

    [Fact]
    public void LoadShowsTomorrowsSchoolDayForTheAccountsClass()
    {
        foreach (var day in new[] { "Mo", "Di", "Mi", "Do", "Fr" }) WritePlan(day, day, "5a|1|Ma|Mül|101|", "7b|2|De|Kra|102|");
        File.WriteAllText(Path.Combine(folder, "account.json"), "{\"klasse\":\"7b\"}");
        // The account is read from the current folder, because the stubbed persistentDataPath
        // returns it.
        Environment.CurrentDirectory = folder;

        var manager = Show(m => MainThread.Run(m.LoadVertretungsplan, () => !m.txt_loading.enabled));

        // Indexed by DayOfWeek from Sunday: after Friday and Saturday comes Monday's plan.
        string tomorrow = new[] { "Mo", "Mo", "Di", "Mi", "Do", "Fr", "Mo" }[(int)DateTime.Today.AddDays(1).DayOfWeek];
        // For example, on a Thursday tomorrow is Friday, index 5, so the expected title is "7b -
        // Fr".
        Assert.Equal("7b - " + tomorrow, manager.txt_VetretungsplanSpecification.text);
        // Only the 7b row appears, under an "Änderungen" heading entry.
        Assert.Equal(new[] { "Änderungen", "7b | 2 | De | Kra | 102 | " }.Concat(Notes), Program.ListLines(manager));
    }

    [Fact]
    public void PlanShowsTheAskedClassWithEmptyCellsAndEachNote()
    {
        WritePlan("Di", "Dienstag", "5a|1|Ma|Mül|101|Vertretung", "7b|3||||fällt aus");

        // On the main thread the call returns while the download runs, with the loading label shown.
        Task load = null;
        bool loadingShownDuringDownload = false;
        var manager = Show(m => MainThread.Run(() =>
        {
            load = m.SetVertretungsPlan(Wochentage.dienstag, "7b");
            // This is checked right after the call returns, before Run starts taking posted
            // continuations.
            loadingShownDuringDownload = !load.IsCompleted && m.txt_loading.enabled;
        }, () => load.IsCompleted));

        Assert.True(loadingShownDuringDownload);
        Assert.False(manager.txt_loading.enabled);
        Assert.True(manager.vertretungsplanScreen.activeSelf);
        Assert.False(manager.MainMenuScreen.activeSelf);
        Assert.False(manager.txt_loadingFailed.enabled);
        Assert.Equal("7b - Dienstag", manager.txt_VetretungsplanSpecification.text);
        // Empty Fach, Lehrer and Raum cells come out as "----". An empty last cell stays empty, as
        // in the other tests.
        Assert.Equal(new[] { "Änderungen", "7b | 3 | ---- | ---- | ---- | fällt aus" }.Concat(Notes), Program.ListLines(manager));
    }

    [Fact]
    public void AllClassesShowEveryRowUnderThePlainTitleAndAReloadReplacesTheList()
    {
        WritePlan("Fr", "Freitag", "5a|1|Ma|Mül|101|", "7b|2|De|Kra|102|");

        // With no MainThread installed, Wait can block here without stopping the continuations.
        var manager = Show(m => m.SetVertretungsPlan(Wochentage.freitag).Wait());
        manager.SetVertretungsPlan(Wochentage.freitag).Wait();

        Assert.Equal("Freitag", manager.txt_VetretungsplanSpecification.text);
        // Without a class, every row is shown and the title is the plain titel.
        Assert.Equal(new[] { "Änderungen", "5a | 1 | Ma | Mül | 101 | ", "7b | 2 | De | Kra | 102 | " }.Concat(Notes), Program.ListLines(manager));
        // Two loads leave a single child under the scroll view, so the reload replaced the list
        // instead of adding one.
        Assert.Single(manager.ScrollView_Vertretungsplan.transform.Cast<object>());
    }

    [Fact]
    public void OnlyNoMatchingRowShowsTheKeineÄnderungenText()
    {
        WritePlan("Mi", "Mittwoch", "5a|1|Ma|Mül|101|");

        var manager = Show(m => m.SetVertretungsPlan(Wochentage.mittwoch, "5a").Wait());
        Assert.False(manager.txt_vertretungsplan_keineänderungen.enabled);

        manager.SetVertretungsPlan(Wochentage.mittwoch, "9c").Wait();
        Assert.True(manager.txt_vertretungsplan_keineänderungen.enabled);
        // With no matching row, the first text in the list content is the enabled "Keine
        // Änderungen" entry, and there is no "Änderungen" heading.
        Assert.True(manager.ScrollView_Vertretungsplan.content.GetComponentInChildren<TMP_Text>().enabled);
        Assert.Equal(new[] { "Keine Änderungen" }.Concat(Notes), Program.ListLines(manager));
    }

    [Fact]
    public void AMissingFileShowsTheFailureLabelAndAnEmptyList()
    {
        // No pDo.xml exists, so the download fails.
        var manager = Show(m => m.SetVertretungsPlan(Wochentage.donnerstag, "7b").Wait());

        Assert.True(manager.txt_loadingFailed.enabled);
        // Nothing is listed at all, not even the notes.
        Assert.Empty(Program.ListLines(manager));
    }
}

public class BrowserTests
{
    [Fact]
    public void OpenInWebHandsThePlansUrlToTheSystem()
    {
        const string url = "https://schule.example/Vertretungsplan/pFr.xml";
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        // The file system reads the URL's double slash as one, so this is the file that the
        // directory joined with the URL names.
        string program = Path.Combine(dir, "https:/schule.example/Vertretungsplan/pFr.xml");
        string recorded = Path.Combine(dir, "called");
        Directory.CreateDirectory(Path.GetDirectoryName(program));
        // The script writes to a .tmp file and renames it, so the poll never reads a half-written
        // file.
        File.WriteAllText(program, "#!/bin/sh\necho \"$0\" > " + recorded + ".tmp && mv " + recorded + ".tmp " + recorded + "\n");
        System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
        string path = Environment.GetEnvironmentVariable("PATH");
        // The ':' separator and the chmod call make this test need a Unix system.
        Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
        try
        {
            Program.BuildScene().OpenVertretungsplanInWebMethod(Wochentage.freitag);
            // The test polls for at most 100 × 50 ms, five seconds.
            for (int i = 0; i < 100 && !File.Exists(recorded); i++) Thread.Sleep(50);
            // $0 holds the path the system used to start the script, which is the directory joined
            // with the URL.
            Assert.Equal(dir + "/" + url, File.ReadAllText(recorded).Trim());
        }
        finally
        {
            // PATH is restored and the folder removed even when the assertion fails.
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
        }
    }
}
