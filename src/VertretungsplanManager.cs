/*
 * Shows the substitution plan of one school day in a scroll view. It picks a two-letter German
 * weekday code, mapping weekend days to Monday, downloads the matching XML file from a fixed URL
 * into persistent storage, parses it and deletes it. It then fills the view with clones of the
 * serialized text and row templates. The list is rebuilt on each load by replacing its layout
 * group with a fresh clone. The same URL can instead be handed to Process.Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Net;
using System.Xml;
using TMPro;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;

public class VertretungsplanManager : MonoBehaviour
{
    /// <summary>
    /// Hidden whenever the plan is shown.
    /// </summary>
    public GameObject MainMenuScreen;
    public GameObject VertretungsplanScreen;
    /// <summary>
    /// Template cloned once for each matching row; its TMP_Text children are filled by the words in
    /// their object names.
    /// </summary>
    public GameObject field_Änderungen;

    public TextMeshProUGUI txt_VetretungsplanSpecification;
    public TextMeshProUGUI txt_vertretungsplan_subtitle;
    public TextMeshProUGUI txt_vertretungsplan_informationen;
    /// <summary>
    /// Used two ways: a clone is added to the list when the main section has no match, and this
    /// object itself is switched on or off at the end of each load.
    /// </summary>
    public TextMeshProUGUI txt_vertretungsplan_keineänderungen;
    public TextMeshProUGUI txt_loadingFailed;
    public TextMeshProUGUI txt_loading;

    /// <summary>
    /// The screen SetVertretungsPlan activates.
    /// </summary>
    public GameObject vertretungsplanScreen;
    /// <summary>
    /// Cloned fresh on each load and set as the scroll view content.
    /// </summary>
    public VerticalLayoutGroup scrollviewLayoutGroupPrefab_vertretungsplan;
    public ScrollRect ScrollView_Vertretungsplan;

    /// <summary>
    /// morgen stands for the day after today's date; the other values name a weekday by their first
    /// two letters.
    /// </summary>
    public enum Wochentage { morgen, montag, dienstag, mittwoch, donnerstag, freitag }

    public void LoadVertretungsplan()
    {
        // The task is not awaited, so this returns while the download still runs; the class stored
        // in the account data filters the rows.
        SetVertretungsPlan(Wochentage.morgen, AccountManager.GetJson().klasse);
    }

    public async Task SetVertretungsPlan(Wochentage wochentag = Wochentage.morgen, string requestedKlasse = "")
    {
        txt_loading.enabled = true;
        vertretungsplanScreen.SetActive(true);
        MainMenuScreen.SetActive(false);

        print("test");
        // Destroy takes effect at the end of the frame, so the old group stays briefly beside the
        // new one; the content reference moves to the new clone right away.
        if (ScrollView_Vertretungsplan.GetComponentInChildren<VerticalLayoutGroup>() != null)
        {
            Destroy(ScrollView_Vertretungsplan.GetComponentInChildren<VerticalLayoutGroup>().gameObject);
        }

        GameObject scrollviewLayoutGroup_vertretungsplan = Instantiate(scrollviewLayoutGroupPrefab_vertretungsplan.gameObject, ScrollView_Vertretungsplan.transform);
        ScrollView_Vertretungsplan.content = scrollviewLayoutGroup_vertretungsplan.GetComponent<RectTransform>();

        // Maps the first three letters of an English DayOfWeek name to the two-letter German code
        // used in the file names.
        Dictionary<string, string> weekDaysEng = new Dictionary<string, string>();
        weekDaysEng.Add("Mon", "Mo");
        weekDaysEng.Add("Tue", "Di");
        weekDaysEng.Add("Wed", "Mi");
        weekDaysEng.Add("Thu", "Do");
        weekDaysEng.Add("Fri", "Fr");
        weekDaysEng.Add("Sat", "Sa");
        weekDaysEng.Add("Sun", "So");

        string wochentagKürzel;
        if (wochentag == Wochentage.morgen)
        {
            // If today is Monday, tomorrow is Tuesday, "Tuesday".Remove(3) gives "Tue" and the
            // code is "Di".
            wochentagKürzel = weekDaysEng[(DateTime.Today.AddDays(1)).DayOfWeek.ToString().Remove(3)];
        }
        else
        {
            // Keeps the first two letters of the enum name, the first upper case, e.g. "dienstag"
            // gives "Di".
            wochentagKürzel = char.ToUpper(wochentag.ToString()[0]) + wochentag.ToString().Substring(1, 1);
        }

        // Saturday and Sunday both load Monday's file, e.g. morgen called on a Friday requests
        // "pMo.xml".
        if (wochentagKürzel == "Sa" || wochentagKürzel == "So")
        {
            wochentagKürzel = "Mo";
        }
        string url = "https://schule.example/Vertretungsplan/p" + wochentagKürzel + ".xml";
        string filepath = Path.Combine(Application.persistentDataPath, "Vertretungsplan.xml");

        using (var client = new WebClient())
        {
            try
            {
                // Any exception from the download shows the failure text and ends the load,
                // leaving the new empty list in place.
                await client.DownloadFileTaskAsync(url, filepath);
                txt_loadingFailed.enabled = false;
                txt_loading.enabled = false;
            }
            catch
            {
                txt_loadingFailed.enabled = true;
                txt_loading.enabled = false;
                return;
            }
        }

        string klasse = "";
        string stunde = "";
        string fach = "";
        string lehrer = "";
        string raum = "";
        string info = "";
        int changes = 0;

        XmlDocument doc = new XmlDocument();
        // A null resolver keeps the parser from fetching external DTDs or entities referenced by
        // the downloaded file.
        doc.XmlResolver = null;
        doc.Load(filepath);
        XmlNode node = doc.DocumentElement;
        // The file only buffers this load and is deleted once parsed.
        File.Delete(filepath);


        // Root children are handled in document order, so headings and rows follow the order of
        // kopf, haupt and fuss in the file.
        foreach (XmlNode childNode in node.ChildNodes)
        {
            if (childNode.Name == "kopf")
            {
                foreach (XmlNode childNode2 in childNode.ChildNodes)
                {
                    if (childNode2.Name == "titel")
                    {
                        // With no class given the title is shown alone, otherwise as "class -
                        // title".
                        if (requestedKlasse == "")
                        {
                            txt_VetretungsplanSpecification.text = childNode2.InnerText;
                        }
                        else
                        {
                            txt_VetretungsplanSpecification.text = requestedKlasse + " - " + childNode2.InnerText;
                        }
                    }
                }
            }

            if (childNode.Name == "haupt")
            {
                foreach (XmlNode childNode2 in childNode.ChildNodes)
                {
                    // Rows match by substring of their first column, so an empty requestedKlasse
                    // matches every row, and "5" also matches "5a" or "15".
                    if (childNode2.ChildNodes.Item(0).InnerText.Contains(requestedKlasse))
                    {
                        // The heading goes in only before the first match, since changes counts
                        // the rows added so far.
                        if (changes == 0)
                        {
                            var änderungenSubtitle = Instantiate(txt_vertretungsplan_subtitle, scrollviewLayoutGroup_vertretungsplan.transform);
                            änderungenSubtitle.text = "Änderungen";
                        }
                        // Each row is expected to hold at least six children in this order; Item
                        // returns null past the end.
                        klasse = childNode2.ChildNodes.Item(0).InnerText;
                        stunde = childNode2.ChildNodes.Item(1).InnerText;
                        fach = childNode2.ChildNodes.Item(2).InnerText;
                        lehrer = childNode2.ChildNodes.Item(3).InnerText;
                        raum = childNode2.ChildNodes.Item(4).InnerText;
                        info = childNode2.ChildNodes.Item(5).InnerText;

                        // Blank hour, subject, teacher and room show as "----"; class and info are
                        // shown as they are.
                        if (stunde.Length == 0) { stunde = "----"; }
                        if (fach.Length == 0) { fach = "----"; }
                        if (lehrer.Length == 0) { lehrer = "----"; }
                        if (raum.Length == 0) { raum = "----"; }

                        GameObject currentField = Instantiate(field_Änderungen, scrollviewLayoutGroup_vertretungsplan.transform, false);

                        // Labels match by lower-cased substring of their object name, so a label
                        // whose name holds several keywords ends with the value of the last
                        // keyword checked here.
                        foreach (TMP_Text label in currentField.GetComponentsInChildren<TMP_Text>())
                        {
                            if (label.gameObject.name.ToLower().Contains("klasse")) { label.text = klasse; }
                            if (label.gameObject.name.ToLower().Contains("stunde")) { label.text = stunde; }
                            if (label.gameObject.name.ToLower().Contains("fach")) { label.text = fach; }
                            if (label.gameObject.name.ToLower().Contains("lehrer")) { label.text = lehrer; }
                            if (label.gameObject.name.ToLower().Contains("raum")) { label.text = raum; }
                            if (label.gameObject.name.ToLower().Contains("info")) { label.text = info; }
                        }
                        changes += 1;
                    }
                }
                // A haupt section with no matching row gets a no-changes message in the list.
                if (changes == 0)
                {
                    var noChangesText = Instantiate(txt_vertretungsplan_keineänderungen, scrollviewLayoutGroup_vertretungsplan.transform);
                    noChangesText.enabled = true;
                }
            }
            if (childNode.Name == "fuss")
            {
                foreach (XmlNode childNode2 in childNode.ChildNodes)
                {
                    // A heading and an info text are added for every child of fuss, so two
                    // children show the heading twice.
                    var fuss = Instantiate(txt_vertretungsplan_subtitle, scrollviewLayoutGroup_vertretungsplan.transform);
                    fuss.text = "Zusätzliche Informationen";
                    var Finfo = Instantiate(txt_vertretungsplan_informationen, scrollviewLayoutGroup_vertretungsplan.transform);
                    Finfo.text = childNode2.InnerText;
                }
            }
        }   

        // Based on the total over all sections and applied to the template itself, not to a clone.
        if (changes == 0) { txt_vertretungsplan_keineänderungen.enabled = true; }
        else { txt_vertretungsplan_keineänderungen.enabled = false; }

        txt_loading.enabled = false;
    }

    public void OpenVertretungsplanInWeb()
    {
        OpenVertretungsplanInWebMethod(Wochentage.morgen);
    }

    /// <summary>
    /// Builds the same day code and URL as SetVertretungsPlan, without downloading, and passes the
    /// URL to Process.Start.
    /// </summary>
    public void OpenVertretungsplanInWebMethod(Wochentage wochentag = Wochentage.morgen)
    {
        string wochentagKürzel = null;

        Dictionary<string, string> weekDaysEng = new Dictionary<string, string>();
        weekDaysEng.Add("Mon", "Mo");
        weekDaysEng.Add("Tue", "Di");
        weekDaysEng.Add("Wed", "Mi");
        weekDaysEng.Add("Thu", "Do");
        weekDaysEng.Add("Fri", "Fr");
        weekDaysEng.Add("Sat", "Sa");
        weekDaysEng.Add("Sun", "So");

        if (wochentag == Wochentage.morgen)
        {
            wochentagKürzel = weekDaysEng[(DateTime.Today.AddDays(1)).DayOfWeek.ToString().Remove(3)];
        }
        else
        {
            wochentagKürzel = char.ToUpper(wochentag.ToString()[0]) + wochentag.ToString().Substring(1, 1);
        }

        if (wochentagKürzel == "Sa" || wochentagKürzel == "So")
        {
            wochentagKürzel = "Mo";
        }

        string url = "https://schule.example/Vertretungsplan/p" + wochentagKürzel + ".xml";
        Process.Start(url);
    }
}
