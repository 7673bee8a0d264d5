/*
 * Tests the database layer through services taken from TestApp: importing a catalogue file,
 * marking questions as updated when webserver changes touch their answers, and storing settings
 * per topic and globally. The first test reads a setting first so that the database exists before
 * the import writes to it.
 */
using System.Text;
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Tests;

public class DatabaseTests
{
    /// <summary>
    /// Import lines carry their text fields as Base64 of UTF-8 bytes, so each text is written
    /// through this helper.
    /// </summary>
    private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task ImportFromFile_ReadsCatalogueLines_AndSkipsMalformedOnes()
    {
        // the first setting read opens and creates the database
        await TestApp.Service<ISettingAccess>().GetSettingFromDatabase<string>("Start");
        var file = Path.Combine(TestApp.Folder, "import-test.import");
        // Four pipe-separated records linked by id (topic, chapter, question, answer), then a
        // question line cut short that the import must skip without failing.
        File.WriteAllLines(file, new[]
        {
            $"Thema|imp-t|{B64("Importthema")}|{B64("B")}|{B64("")}|{B64("")}|{B64("")}|{B64("")}|True|30|False|10|7|70|{B64("")}|{B64("")}|2024-01-01 00:00:00",
            $"Kapitel|imp-k1|1|{B64("Erstes Kapitel")}|False|True|5|3|True|False|True|",
            $"Frage|imp-f1|imp-t|imp-k1||1|{B64("Wie hoch?")}||||{B64("")}|||True|1|False|False|{B64("A-1")}|0|1",
            $"Antwort|imp-a1|imp-f1|1|{B64("Sehr hoch")}||{""}|True|{B64("")}",
            "Frage|imp-f2|kaputt",
        });

        await TestApp.Service<IGeneralAccess>().ImportFromFile(file, "imp-t", null, CancellationToken.None);

        var thema = (await TestApp.Service<IThemaAccess>().GetThemenList()).Single(t => t.obj_id == "imp-t");
        Assert.Equal("Importthema", thema.Bezeichnung);
        // An imported topic must count as downloaded, not just listed.
        Assert.True(thema.IsDownloaded);
        var kapitel = Assert.Single(await TestApp.Service<IKapitelAccess>().GetKapitel(thema));
        Assert.Equal("Erstes Kapitel", kapitel.Bezeichnung);
        var frage = Assert.Single(await TestApp.Service<IFrageAccess>().GetFragen(thema));
        Assert.Equal("Wie hoch?", frage.Fragentext);
        Assert.Equal(FragenTyp.MultipleChoice, frage.Fragentyp);
        var antwort = Assert.Single(await TestApp.Service<IAntwortAccess>().GetAntworten(frage.obj_id));
        Assert.True(antwort.IsKorrekt);
    }

    [Fact]
    public async Task UpdateFromWebserver_StampsTheQuestionOfAChangedChoiceAndOfADeletedAnswer()
    {
        var access = TestApp.Service<IGeneralAccess>();
        // Seeds a question and one of its answers so that the later changes have a question to
        // stamp.
        await access.UpdateFromWebserver([new Frage { obj_id = "upd-f", Thema_id = "upd-t" }, new Antwort { obj_id = "upd-a", frage_id = "upd-f" }]);
        // Resets FrageAktualisiertAm to 0 before each change, so each check sees only the stamp
        // that its own change sets.
        async Task<bool> Gestempelt(List<object?> aenderungen, Dictionary<Type, IEnumerable<string>>? loeschungen = null)
        {
            await access.ExecuteAsync("UPDATE Frage SET FrageAktualisiertAm = 0 WHERE obj_id = ?", "upd-f");
            await access.UpdateFromWebserver(aenderungen, loeschungen);
            return (await TestApp.Service<IFrageAccess>().GetAktualisierteFragen(new Thema { obj_id = "upd-t" })).Any(x => x.obj_id == "upd-f");
        }

        // A choice belongs to an answer, which belongs to the question, so the stamp has to follow
        // that chain.
        Assert.True(await Gestempelt([new AntwortAuswahl { obj_id = "upd-w", Antwort_id = "upd-a" }]));
        Assert.True(await Gestempelt([], new() { [typeof(Antwort)] = ["upd-a"] }));
    }

    [Fact]
    public async Task Setting_IsSavedAndRead_PerTopicAndGlobally()
    {
        var access = TestApp.Service<ISettingAccess>();
        await access.SaveToDatabase("Testwert", 3);
        await access.SaveToDatabase("Testwert", 7, themaId: "t-1");
        // The third save replaces the first global value but leaves the topic's own value alone,
        // giving 4 globally and 7 for t-1.
        await access.SaveToDatabase("Testwert", 4);

        Assert.Equal(4, await access.GetSettingFromDatabase<int>("Testwert"));
        Assert.Equal(7, await access.GetSettingFromDatabase<int>("Testwert", themaId: "t-1"));
        // A missing key reads as null, even for an int.
        Assert.Null(await access.GetSettingFromDatabase<int>("Fehlt"));

        // chapters that an older version kept in the text column are still read
        await TestApp.Service<IGeneralAccess>().ReplaceOrUpdate<Setting>(new Setting { Key = "Altwert", Value = "[\"k-1\"]" });
        // A JSON array stored in the text column is still read back as a HashSet.
        Assert.Contains("k-1", (HashSet<string>)(await access.GetSettingFromDatabase<HashSet<string>>("Altwert"))!);
    }
}
