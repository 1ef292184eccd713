using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Wochentage = VertretungsplanManager.Wochentage;

/// <summary>
/// Does the host's part: builds what the scene holds, wires it into the public fields, and calls the
/// scripts as the buttons and input fields do.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        switch (args.FirstOrDefault())
        {
            case "digits": Type(new TMP_DigitValidator(), args[1]); return 0;
            case "phone": Type(new TMP_PhoneNumberValidator(), args[1]); return 0;
            case "plan":
            case "load":
                SchoolServer.Serve(args[1]);
                var manager = BuildScene();
                if (args[0] == "load") MainThread.Run(manager.LoadVertretungsplan, () => !manager.txt_loading.enabled);
                else manager.SetVertretungsPlan((Wochentage)Enum.Parse(typeof(Wochentage), args[2]), args.ElementAtOrDefault(3) ?? "").Wait();
                Console.WriteLine("Titel: " + manager.txt_VetretungsplanSpecification.text);
                foreach (var line in ListLines(manager)) Console.WriteLine(line);
                Console.WriteLine("Laden fehlgeschlagen: " + manager.txt_loadingFailed.enabled);
                return 0;
            case "web":
                if (args.Length == 1) BuildScene().OpenVertretungsplanInWeb();
                else BuildScene().OpenVertretungsplanInWebMethod((Wochentage)Enum.Parse(typeof(Wochentage), args[1]));
                return 0;
        }
        Console.Error.WriteLine("usage: Example.exe digits TEXT | phone TEXT | plan FOLDER WOCHENTAG [KLASSE] | load FOLDER | web [WOCHENTAG]");
        return 2;
    }

    /// <summary>Types each character as TMP_InputField does, keeping text and caret between calls.</summary>
    static void Type(TMP_InputValidator validator, string typed)
    {
        string text = "";
        int pos = 0;
        foreach (char ch in typed) validator.Validate(ref text, ref pos, ch);
        Console.WriteLine(text);
        Console.WriteLine("caret: " + pos);
    }

    public static VertretungsplanManager BuildScene()
    {
        var manager = new GameObject("VertretungsplanManager").AddComponent<VertretungsplanManager>();
        manager.MainMenuScreen = new GameObject("MainMenuScreen");
        manager.vertretungsplanScreen = manager.VertretungsplanScreen = new GameObject("VertretungsplanScreen");
        manager.vertretungsplanScreen.SetActive(false);
        manager.txt_VetretungsplanSpecification = Label("Titel", null, "");
        manager.txt_vertretungsplan_subtitle = Label("Untertitel", null, "");
        manager.txt_vertretungsplan_informationen = Label("Informationen", null, "");
        manager.txt_vertretungsplan_keineänderungen = Label("KeineÄnderungen", null, "Keine Änderungen");
        manager.txt_loadingFailed = Label("LadenFehlgeschlagen", null, "Laden fehlgeschlagen");
        manager.txt_loading = Label("Laden", null, "Lädt...");
        manager.txt_loadingFailed.enabled = manager.txt_loading.enabled = false;

        manager.field_Änderungen = new GameObject("Änderung");
        foreach (var cell in new[] { "Klasse", "Stunde", "Fach", "Lehrer", "Raum", "Info" })
            Label(cell, manager.field_Änderungen.transform, "");

        manager.scrollviewLayoutGroupPrefab_vertretungsplan = new GameObject("Liste").AddComponent<VerticalLayoutGroup>();
        manager.ScrollView_Vertretungsplan = new GameObject("ScrollView").AddComponent<ScrollRect>();
        manager.ScrollView_Vertretungsplan.transform.SetParent(manager.vertretungsplanScreen.transform);
        return manager;
    }

    static TextMeshProUGUI Label(string name, Transform parent, string text)
    {
        var label = new GameObject(name).AddComponent<TextMeshProUGUI>();
        label.transform.SetParent(parent);
        label.text = text;
        return label;
    }

    /// <summary>One line per entry of the shown list, a row's cells joined by " | ".</summary>
    public static IEnumerable<string> ListLines(VertretungsplanManager manager)
    {
        foreach (Transform entry in manager.ScrollView_Vertretungsplan.content)
            yield return string.Join(" | ", entry.gameObject.GetComponentsInChildren<TMP_Text>().Select(label => label.text));
    }
}

/// <summary>
/// Unity's main thread: work that a script awaits comes back to it as posted callbacks, which run one
/// after another, as the player loop runs them between frames.
/// </summary>
public class MainThread : SynchronizationContext
{
    readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

    public override void Post(SendOrPostCallback callback, object state) => posted.Add(() => callback(state));

    /// <summary>Runs start, then the posted callbacks until done holds or none comes for ten seconds.</summary>
    public static void Run(Action start, Func<bool> done)
    {
        var previous = Current;
        var thread = new MainThread();
        SetSynchronizationContext(thread);
        try
        {
            start();
            while (!done() && thread.posted.TryTake(out var next, 10000)) next();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
}
