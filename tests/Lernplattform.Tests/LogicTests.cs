/*
 * Tests of the learning logic against one small topic that is imported once and shared. The lazy
 * field writes pipe-separated records with Base64 text fields to a file, imports them and caches
 * the resulting topic task, so every test that awaits it reuses the same import. The
 * learning-system tests follow a fixed order: create the system for an algorithm, add the topic,
 * build the algorithm, then fetch a question and save or set an answer. The answer-checking tests
 * hand the page's input strings to the per-type algorithm from IFragelernenFunc. The remaining
 * tests cover BBCode conversion, the calculator and input validation.
 */
using System.Text;
using Lernplattform.Core;
using Lernplattform.Database;
using Lernplattform.Logic;

namespace Lernplattform.Tests;

public class LogicTests
{
    /// <summary>
    /// Text goes through UTF-8 bytes before Base64, so characters such as the umlaut in "grün"
    /// survive the import.
    /// </summary>
    private static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    /// <summary>
    /// Fields are positional: id, the fixed topic lern-t and chapter lern-k, the number, the
    /// encoded text, and last the question type as its enum's integer value.
    /// </summary>
    private static string Frage(string id, int nr, string text, FragenTyp typ) =>
        $"Frage|{id}|lern-t|lern-k||{nr}|{B64(text)}||||{B64("")}|||True|1|False|False|{B64("")}|0|{(int)typ}";
    /// <summary>
    /// The bool is written through its string form, so the field reads "True" or "False".
    /// </summary>
    private static string Antwort(string id, string frageId, int nr, string text, bool korrekt) =>
        $"Antwort|{id}|{frageId}|{nr}|{B64(text)}|||{korrekt}|{B64("")}";

    // A small topic: one trial chapter, two multiple-choice questions and one input question; an
    // exam takes two of them.
    private static readonly Lazy<Task<Thema>> thema = new(async () =>
    {
        await TestApp.Service<ISettingsFunc>().GetSetting(x => x.Username); // opens the database
        // TestApp's folder name carries a new Guid, so the import file of one run can't meet
        // another run's file.
        var file = Path.Combine(TestApp.Folder, "lern.import");
        // Each question is followed by its own answers; lern-f2's single answer marks the input
        // field with [inp]Berlin[/inp], which the input checks below compare against.
        File.WriteAllLines(file,
        [
            $"Thema|lern-t|{B64("Lernthema")}|{B64("")}|{B64("")}|{B64("")}|{B64("")}|{B64("")}|True|30|False|2|0|50|{B64("")}|{B64("")}|2024-01-01 00:00:00",
            $"Kapitel|lern-k|1|{B64("Grundlagen")}|False|True|2|1|True|False|True|",
            Frage("lern-f1", 1, "Wie viel ist 1+1?", FragenTyp.MultipleChoice),
            Antwort("lern-a1", "lern-f1", 1, "2", true),
            Antwort("lern-a2", "lern-f1", 2, "3", false),
            Frage("lern-f2", 2, "Hauptstadt von Deutschland?", FragenTyp.Input),
            Antwort("lern-a3", "lern-f2", 1, "Es ist [inp]Berlin[/inp].", true),
            Frage("lern-f3", 3, "Farbe des Himmels?", FragenTyp.MultipleChoice),
            Antwort("lern-a4", "lern-f3", 1, "blau", true),
            Antwort("lern-a5", "lern-f3", 2, "grün", false),
        ]);
        // The import runs with no progress callback and no cancellation.
        await TestApp.Service<IGeneralAccess>().ImportFromFile(file, "lern-t", null, CancellationToken.None);
        // Single throws unless exactly one topic with this id exists, so a failed import fails
        // every test that awaits the topic.
        return (await TestApp.Service<IThemaAccess>().GetThemenList()).Single(t => t.obj_id == "lern-t");
    });

    /// <summary>
    /// Each case saves one correct answer. The expected 0.5 is that answer's weight of 3 out of 6,
    /// while the other two algorithms store a full 1.0.
    /// </summary>
    [Theory]
    [InlineData(Lernalgorithmus.TalvoraAlgorithmus, 0.5)] // weights 3,2,1 of 6 over the last three answers
    [InlineData(Lernalgorithmus.SchnellesLernen, 1.0)]
    [InlineData(Lernalgorithmus.ReihenfolgeLernen, 1.0)]
    public async Task Lernsystem_PicksAQuestion_AndScoresTheAnswer(Lernalgorithmus algorithmus, double expectedScore)
    {
        var lernsystem = TestApp.Service<ILernsystemFunc>();
        // The algorithm is built from the system's current state, so creating the system and
        // adding the topic must come first; all three questions are then listed.
        await lernsystem.CreateLernsystem(algorithmus);
        await lernsystem.AddThema(await thema.Value);
        var algo = lernsystem.CreateLernalgorythmus();
        Assert.Equal(3, algo.GetFragenListe().Count);

        var state = await algo.GetNextFrage();
        // distinct save times: one answer per question and second may be stored
        await algo.SaveFrageAnswer(state.Frage, true, DateTime.UtcNow.AddMinutes(-(int)algorithmus));

        var frageScore = await TestApp.Service<IFrageScoreAccess>().GetFrageScore(state.Frage.obj_id, algorithmus);
        Assert.Equal(expectedScore, frageScore.Score, 3);
        // The theory cases differ in algorithm, so even on the shared database each case finds
        // exactly one stored score for its own algorithm.
        Assert.Single(await TestApp.Service<IScoresAccess>().GetLastFrageScore(state.Frage.obj_id, algorithmus, 3));
    }

    [Fact]
    public async Task Lernsystem_StoredDefaultMode_IsTheTalvoraAlgorithm()
    {
        // The topic-scoped mode is mapped to its algorithm class by GetPlainLernalgorythmus,
        // without building a learning system.
        var mode = await TestApp.Service<ISettingsFunc>().GetSetting(x => x.Lernalgorithmus, await thema.Value);
        Assert.IsType<LernenTalvoraAlgo>(TestApp.Service<ILernsystemFunc>().GetPlainLernalgorythmus(mode));
    }

    [Fact]
    public async Task Pruefung_IsGraded_AndReviewedWithTheGivenAnswers()
    {
        var lernsystem = TestApp.Service<ILernsystemFunc>();
        await lernsystem.CreateLernsystem(Lernalgorithmus.Pruefung);
        await lernsystem.AddThema(await thema.Value);
        var algo = lernsystem.CreateLernalgorythmus();
        // In exam mode only two of the three questions are drawn, as the topic record's exam
        // settings ask.
        Assert.Equal(2, algo.GetFragenListe().Count);

        // the page sends the chosen answer ids, or field number and text for an input question
        var fragelernen = TestApp.Service<IFragelernenFunc>();
        for (var i = 0; i < 2; i++)
        {
            var state = await algo.GetNextFrage();
            // An input answer is the field index, the ♠ separator and the text, here lower case; a
            // choice answer is the correct answer ids joined by ";".
            var input = state.Frage.Fragentyp == FragenTyp.Input ? "0♠berlin" : string.Join(";", state.Antworten.Where(a => a.IsKorrekt).Select(a => a.obj_id));
            // SetUserInput only records the input. Grading happens when the exam is evaluated.
            fragelernen.GetFragetypAlgo(state.Frage.Fragentyp).SetUserInput(state, input);
        }
        Assert.True(await TestApp.Service<IPruefungFunc>().PruefungAuswerten(await thema.Value, algo));

        var access = TestApp.Service<IPruefungAuswertungAccess>();
        var auswertung = await access.GetPruefungAuswertung("lern-t");
        Assert.Equal(2, auswertung.AnzahlFragenRichtig);
        await lernsystem.CreateLernsystem(Lernalgorithmus.PruefungFinish);
        // The review mode is fed the stored evaluation answers, so its first question shows as
        // answered and correct only if the given answers were stored with the evaluation.
        await lernsystem.AddAuswertung(await access.GetPruefungAuswertungAntwort(auswertung.obj_id));
        var review = await lernsystem.CreateLernalgorythmus().GetNextFrage();
        Assert.True(review.IsAnswered && review.IsCorrect);
    }

    [Fact]
    public async Task CheckAnswer_MultipleChoiceAndInput_TellRightFromWrong()
    {
        // Only the import is needed here, because a plain algorithm can load a question's state
        // without a learning system.
        await thema.Value;
        var algo = TestApp.Service<ILernsystemFunc>().GetPlainLernalgorythmus(Lernalgorithmus.SchnellesLernen);
        async Task<bool> IsCorrect(string frageId, string input)
        {
            var state = await algo.LoadFrageState(await TestApp.Service<IFrageAccess>().GetFrage(frageId));
            TestApp.Service<IFragelernenFunc>().GetFragetypAlgo(state.Frage.Fragentyp).CheckAnswer(state, input);
            Assert.True(state.IsAnswered);
            return state.IsCorrect;
        }

        // Only the exact set of correct ids counts: adding the wrong lern-a2 on the next line
        // fails the question.
        Assert.True(await IsCorrect("lern-f1", "lern-a1;"));
        Assert.False(await IsCorrect("lern-f1", "lern-a1;lern-a2;"));
        // A leading space and upper case still match "Berlin", while a different word does not.
        Assert.True(await IsCorrect("lern-f2", "0♠ BERLIN"));
        Assert.False(await IsCorrect("lern-f2", "0♠Bonn"));

        // an assignment with only one of its two items assigned is not right
        var zuordnung = new FrageState(new Frage { Fragentyp = FragenTyp.Zuordnung }) { Antworten = [new Antwort { Nr = 1, Zuordnung = 1 }, new Antwort { Nr = 2, Zuordnung = 2 }] };
        // Items are separated by ♦ and their fields by ♠; the second item here carries "undefined"
        // in place of an assignment.
        TestApp.Service<IFragelernenFunc>().GetFragetypAlgo(FragenTyp.Zuordnung).CheckAnswer(zuordnung, "1♠1♠1♦2♠2♠undefined♦");
        Assert.False(zuordnung.IsCorrect);

        // the right values come from the question, not from what the page sends back with the choice
        TestApp.Service<IFragelernenFunc>().GetFragetypAlgo(FragenTyp.Zuordnung).CheckAnswer(zuordnung, "1♠2♠2♦2♠1♠1♦");
        Assert.False(zuordnung.IsCorrect);
        var luecke = new FrageState(new Frage { Fragentyp = FragenTyp.Select }) { Antworten = [new Antwort { Antworttext = "Der Bremsweg wird [select]1;2[/select]." }] };
        // A gap answer for a two-option select is rated wrong here.
        TestApp.Service<IFragelernenFunc>().GetFragetypAlgo(FragenTyp.Select).CheckAnswer(luecke, "1♠1♠1♦");
        Assert.False(luecke.IsCorrect);
        var wischen = new FrageState(new Frage { Fragentyp = FragenTyp.ImageSwipe }) { Antworten = [new Antwort { obj_id = "w-1", IsKorrekt = true, Zuordnung = 1 }] };
        // The swipe input is the answer id with two #-separated values, and this one is rated
        // wrong.
        TestApp.Service<IFragelernenFunc>().GetFragetypAlgo(FragenTyp.ImageSwipe).CheckAnswer(wischen, "w-1#1#1");
        Assert.False(wischen.IsCorrect);
    }

    [Fact]
    public async Task BbCode_BecomesHtml_IncludingNestedTagsAndLineBreaks()
    {
        var html = await TestApp.Service<IBbCodeConverter>().ConvertBBCodeToHtml("[u]wichtig[/u] und [color=red][s]alt[/s][/color]\nneu");
        // Each tag becomes a styled span, nested tags nest their spans, the newline becomes <br/>
        // and an outer span wraps the whole text.
        Assert.Equal("<span><span style='text-decoration:underline;'>wichtig</span> und <span style='color:red'><span style='text-decoration:line-through;'>alt</span></span><br/>neu</span>", html);
    }

    [Fact]
    public void Taschenrechner_ComputesFormula_WithPrioritiesAndFunction()
    {
        ITaschenrechner rechner = new Taschenrechner();
        rechner.Clear();
        rechner.AddNummer(8);
        rechner.AddOperator("÷");
        rechner.AddNummer(2);
        rechner.AddOperator("+");
        rechner.AddNummer(3);
        rechner.AddOperator("×");
        rechner.AddWurzel();
        // Digits are entered one at a time, so 1 then 6 form 16. The root's bracket stays open in
        // the formula, and the result follows the priorities: 8÷2=4, √16=4, 3×4=12, 4+12=16.
        rechner.AddNummer(1);
        rechner.AddNummer(6);
        Assert.Equal("8÷2+3×√(16", rechner.GetFormel());
        Assert.Equal("16", rechner.GetErgebnis());

        // the product after a minus binds alone: the term after it is not subtracted as well
        rechner.Clear();
        rechner.AddNummer(1);
        rechner.AddNummer(0);
        rechner.AddOperator("-");
        rechner.AddNummer(3);
        rechner.AddOperator("×");
        rechner.AddNummer(4);
        rechner.AddOperator("+");
        rechner.AddNummer(1);
        // 10−12+1 gives −1; subtracting the following term as well would give 10−(12+1) = −3.
        Assert.Equal("-1", rechner.GetErgebnis());
    }

    [Fact]
    public void Validation_RejectsEmptyUsernameAndShortPassword()
    {
        var validation = TestApp.Service<IValidationFunc>();
        Assert.Throws<InvalidInputException>(() => validation.Username(" "));
        Assert.Throws<InvalidInputException>(() => validation.Password("abc"));
        // The valid values must pass without throwing, since any exception fails the test.
        validation.Username("Lernender");
        validation.Password("geheim12");
    }
}
