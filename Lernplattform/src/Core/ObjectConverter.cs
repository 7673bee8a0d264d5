/*
 * Turns raw web-service data into app model objects: Base64 text fields are decoded, date strings
 * are parsed, and split record arrays are mapped to entity instances. ConvertToObject is the entry
 * point; it switches on the type token in the first array element, reads fields by fixed position,
 * and calls Decode and ToDateWebServiceFormat for encoded text and dates. Parse failures are
 * wrapped in ObjectParserException, reported through Helper.Context, and turned into an empty
 * list, so callers get either a filled list or nothing. ConvertToType maps the same tokens to CLR
 * types, but it throws on an unknown name instead of reporting it.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using static System.Text.Encoding;

namespace Lernplattform.Core
{
    /// <summary>
    /// Implementation of the <see cref="IObjectConverter"/> interface.
    /// <para>Handles encoding, decoding, date conversion, and type/object mapping for web service, database and API responses.</para>
    /// </summary>
    public partial class ObjectConverter : IObjectConverter
    {
        /// <summary>
        /// Decodes a Base64-encoded string to its original plain text representation using the specified encoding.
        /// </summary>
        /// <param name="encoded">The Base64-encoded string to decode. Cannot be null.</param>
        /// <param name="encoding">The character encoding to use for converting the decoded bytes to a string. Cannot be null.</param>
        /// <returns>A string containing the decoded plain text.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="encoded"/> or <paramref name="encoding"/> is null.</exception>
        /// <exception cref="FormatException">Thrown if <paramref name="encoded"/> is not a valid Base64 string.</exception>
        public string Decode(string encoded, Encoding encoding)
        {
            // Throws FormatException on input that is not valid Base64. Inside ConvertToObject
            // this is caught by the general handler, and the whole record is dropped.
            byte[] decodedBytes = System.Convert.FromBase64String(encoded);

            // The whole byte array is decoded with the caller's encoding. Every call in this file
            // passes UTF-8, which matches the encoding Encode uses.
            return encoding.GetString(decodedBytes, 0, decodedBytes.Length);
        }

        /// <summary>
        /// Encodes a plain text string to Base64 using UTF-8.
        /// </summary>
        /// <param name="decoded">The plain text string to encode. Cannot be null.</param>
        /// <returns>A Base64-encoded string representation of the input.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="decoded"/> is null.</exception>
        public string Encode(string decoded)
        {
            // Always UTF-8, whatever encoding a later Decode call is given. For example, "Hi"
            // gives the bytes 0x48 0x69.
            byte[] toEncodeAsBytes = Encoding.UTF8.GetBytes(decoded);

            // Continuing the example, those two bytes become "SGk=", and Decode("SGk=", UTF8)
            // gives back "Hi".
            return System.Convert.ToBase64String(toEncodeAsBytes, 0, toEncodeAsBytes.Length);
        }

        /// <summary>
        /// Matches a date with no time, such as "05.03.2024". The pattern is anchored at both ends,
        /// so a string that also has a time part fails here and moves on to the next pattern.
        /// </summary>
        [GeneratedRegex("^\\d{1,2}\\.\\d{1,2}\\.\\d{2,4}$")]
        private static partial Regex DateRegexOne();


        /// <summary>
        /// Dotted date followed by a time, such as "05.03.2024 14:30:00". Because of \s*, the
        /// separator between date and time may also be missing or be several spaces.
        /// </summary>
        [GeneratedRegex("^\\d{1,2}\\.\\d{1,2}\\.\\d{2,4}\\s*\\d{1,2}\\:\\d{1,2}\\:\\d{1,2}$")]
        private static partial Regex DateRegexTwo();

        /// <summary>
        /// ISO-style date with a time, such as "2024-03-05 14:30:00". This is the only pattern that
        /// accepts dashes and a year-first order.
        /// </summary>
        [GeneratedRegex("^\\d{2,4}\\-\\d{1,2}\\-\\d{1,2}\\s*\\d{1,2}\\:\\d{1,2}\\:\\d{1,2}$")]
        private static partial Regex DateRegexThree();

        /// <summary>
        /// Converts a date string (various formats) to a <see cref="DateTime"/> instance.
        /// <para>
        /// Supported formats:
        /// <list type="bullet">
        ///   <item><description>dd.MM.yyyy</description></item>
        ///   <item><description>dd.MM.yyyy HH:mm:ss</description></item>
        ///   <item><description>yyyy-MM-dd HH:mm:ss</description></item>
        /// </list>
        /// Returns DateTime.MinValue if the input is null, empty, or does not match any supported format.
        /// </para>
        /// </summary>
        /// <param name="date">The string representation of the date to parse. Can be null or empty.</param>
        /// <returns>A <see cref="DateTime"/> parsed from the input, or <see cref="DateTime.MinValue"/> if parsing fails.</returns>
        public DateTime ToDateWebServiceFormat(string date)
        {
            // Null and empty input both give DateTime.MinValue rather than an exception. Callers
            // such as the News and ItemChange mappings depend on this for blank date fields.
            if (string.IsNullOrEmpty(date))
                return DateTime.MinValue;

            // The patterns are tried in a fixed order, and the first one that matches picks the
            // exact format. "05.03.2024" parses to 5 March 2024 with the invariant culture.
            if (DateRegexOne().IsMatch(date))
                return DateTime.ParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture);

            // Only reached when the string carries a time, because the date-only pattern is
            // anchored at the end.
            if (DateRegexTwo().IsMatch(date))
                return DateTime.ParseExact(date, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            // A year-first string never matches the two dotted patterns, so it lands here. For
            // example, "2024-03-05 14:30:00" parses to 5 March 2024, 14:30.
            if (DateRegexThree().IsMatch(date))
                return DateTime.ParseExact(date, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            // Any other shape, such as "2024/03/05", falls through to MinValue without an
            // exception.
            return DateTime.MinValue;
        }

        /// <summary>
        /// Converts a raw splitted string array (typically from a Tupple) and a themaId to a list of strongly-typed objects.
        /// <para>
        /// Handles generation and mapping for object types like Thema, Gebiet, Kapitel, Unterkapitel, Mandant, Frage, Antwort, AntwortAuswahl, Bild, Datei, Video, Legal, AppIcon, AppBanner1, AppBanner2, Theorie, TheorieKapitel, TheorieUnterkapitel, Score, ItemChange, GemerkteFrage, News.
        ///  Errors are reported and result in an empty list.
        /// </para>
        /// </summary>
        /// <param name="themaId">The unique identifier of the Thema to assign to the objects.</param>
        /// <param name="splittedResult">The raw array of string values, as split from the web service response.</param>
        /// <returns>A list of objects representing the parsed entities, or an empty list on error.</returns>
        public async Task<List<object>> ConvertToObject(string themaId, params string[] splittedResult)
        {
            // The whole mapping is inside one try block, so an IndexOutOfRangeException from a
            // short array, or a parse failure from int.Parse, bool.Parse or FromBase64String, ends
            // up in one of the two catch blocks below.
            try
            {
                // A null or empty array returns an empty list directly and reports nothing, unlike
                // the failure paths further down.
                if (splittedResult == null)
                    return new List<object>();

                if (splittedResult.Length == 0)
                    return new List<object>();

                // The type token is compared with ordinal, case-sensitive matching, so "thema"
                // falls to the default branch. Indices are fixed per type, and a position that a
                // case does not read is simply ignored.
                switch (splittedResult[0])
                {
                    // Indices 1 to 16 are required. 17 to 22 and 29 are read only when the array
                    // is long enough, and 23 to 28 are never read.
                    case "Thema":
                        return new List<object>(1)
                        {
                            new Thema
                            {
                                // Flags that arrive as "True"/"False" are stored as 1/0 for
                                // PruefungAktiv and PruefungKapitelweise. For an array of length
                                // 20, indices 17 to 19 are read, AppKostenlos stays false,
                                // WerbungIntervall and PruefungAbLernstand stay 0, and Icon stays
                                // "".
                                obj_id = splittedResult[1],
                                Bezeichnung = Decode(splittedResult[2], UTF8),
                                Beschreibung = Decode(splittedResult[3], UTF8),
                                IPhoneTitel = Decode(splittedResult[4], UTF8),
                                IPhoneBeschreibung = Decode(splittedResult[5], UTF8),
                                Copyright = Decode(splittedResult[6], UTF8),
                                ServiceEmail = Decode(splittedResult[7], UTF8),
                                PruefungAktiv = (bool.Parse(splittedResult[8]) ? 1 : 0),
                                PruefungDauer = int.Parse(splittedResult[9]),
                                PruefungKapitelweise = (bool.Parse(splittedResult[10]) ? 1 : 0),
                                PruefungAnzFragen = int.Parse(splittedResult[11]),
                                PruefungKorrekt = int.Parse(splittedResult[12]),
                                PruefungKorrektProz = int.Parse(splittedResult[13]),
                                PruefungBeschreibung = Decode(splittedResult[14], UTF8),
                                InAppId = Decode(splittedResult[15], UTF8),
                                LastUpdate = splittedResult[16],
                                GruppenKz = splittedResult.Length > 17 ? Decode(splittedResult[17], UTF8) : "",
                                Gebiet_id = splittedResult.Length > 18 ? splittedResult[18] : string.Empty,
                                Mandant_id = splittedResult.Length > 19 ? splittedResult[19] : string.Empty,
                                AppKostenlos = splittedResult.Length > 20 ? bool.Parse(splittedResult[20]) : false,
                                WerbungIntervall = splittedResult.Length > 21 ? int.Parse(splittedResult[21]) : 0,
                                PruefungAbLernstand = splittedResult.Length > 22 ? double.Parse(splittedResult[22]) : 0,
                                Icon = (splittedResult.Length > 29 ? splittedResult[29] : ""),
                            }
                        };
                    // Only the name is Base64-decoded; the id and Icon_id are copied as they are.
                    case "Gebiet":
                        return new List<object>(1)
                        {
                            new Database.Gebiet
                            {
                                obj_id = splittedResult[1],
                                Bezeichnung = Decode(splittedResult[2], UTF8),
                                Icon_id = splittedResult[3],
                            }
                        };
                    // Thema_id comes from the themaId argument, not from the array. A Kapitel
                    // record therefore depends on the caller passing the right subject id.
                    case "Kapitel":
                        return new List<object>(1)
                        {
                            new Kapitel
                            {
                                // IsPruefung is stored as 1/0, like the Thema flags, while the
                                // other flags stay bool. InAppId is copied without decoding,
                                // unlike Thema.InAppId.
                                obj_id = splittedResult[1],
                                Nr = int.Parse(splittedResult[2]),
                                Bezeichnung = Decode(splittedResult[3], UTF8),
                                IsMitUnterkapiteln = bool.Parse(splittedResult[4]),
                                IsPruefung = (bool.Parse(splittedResult[5]) ? 1 : 0),
                                PruefungAnzFragen = int.Parse(splittedResult[6]),
                                PruefungKorrekt = int.Parse(splittedResult[7]),
                                IsProbekapitel = bool.Parse(splittedResult[8]),
                                IsPruefungOnly = bool.Parse(splittedResult[9]),
                                IsAktiv = bool.Parse(splittedResult[10]),
                                InAppId = splittedResult[11],
                                Thema_id = themaId
                            }
                        };
                    // Links to its parent through Kapitel_id at index 2. No subject id is set
                    // here.
                    case "Unterkapitel":
                        return new List<object>(1)
                        {
                            new Unterkapitel
                            {
                                obj_id = splittedResult[1],
                                Kapitel_id = splittedResult[2],
                                Nr = int.Parse(splittedResult[3]),
                                Bezeichnung = Decode(splittedResult[4], UTF8),
                                IsProbekapitel = bool.Parse(splittedResult[5])
                            }
                        };
                    // Same layout as Gebiet: id, encoded name, icon id.
                    case "Mandant":
                        return new List<object>(1)
                        {
                            new Mandant
                            {
                                obj_id = splittedResult[1],
                                Bezeichnung = Decode(splittedResult[2], UTF8),
                                Icon_id = splittedResult[3]
                            }
                        };
                    // Thema_id is read from index 2 here, not from the themaId argument. Indices 7
                    // to 9, 11 and 12 are skipped, and Theorie_id at index 20 is optional.
                    case "Frage":
                        return new List<object>(1)
                        {
                            new Frage()
                            {
                                // Fragentyp casts the raw integer to FragenTyp without a range
                                // check, so an undefined value such as 99 is kept as is.
                                obj_id = splittedResult[1],
                                Thema_id = splittedResult[2],
                                Kapitel_id = splittedResult[3],
                                Unterkapitel_id = splittedResult[4],
                                Nr = int.Parse(splittedResult[5]),
                                Fragentext = Decode(splittedResult[6], UTF8),
                                Hinweis = Decode(splittedResult[10], UTF8),
                                IsMultipleChoice = bool.Parse(splittedResult[13]),
                                Punkte = int.Parse(splittedResult[14]),
                                IsGrundstoff = bool.Parse(splittedResult[15]),
                                IsMultipleChoiceExt = bool.Parse(splittedResult[16]),
                                Org_id = Decode(splittedResult[17], UTF8),
                                MultipleChoiceExtAnz = int.Parse(splittedResult[18]),
                                Fragentyp = (FragenTyp)int.Parse(splittedResult[19]),
                                Theorie_id = splittedResult.Length > 20 ? splittedResult[20] : string.Empty
                            }
                        };
                    // Index 5 is skipped. Antworttext and Hinweis are Base64-decoded.
                    case "Antwort":
                        return new List<object>(1)
                        {
                            new Antwort()
                            {
                                // An empty Zuordnung field becomes "0" and then 0. Otherwise the
                                // field is Base64-decoded first and then parsed as an integer, so
                                // the decoded text must be digits.
                                obj_id = splittedResult[1],
                                frage_id = splittedResult[2],
                                Nr = int.Parse(splittedResult[3]),
                                Antworttext = Decode(splittedResult[4], UTF8),
                                Zuordnung = int.Parse(string.IsNullOrEmpty(splittedResult[6]) ? "0" : Decode(splittedResult[6], UTF8)),
                                IsKorrekt = bool.Parse(splittedResult[7]),
                                Hinweis = Decode(splittedResult[8], UTF8)
                            }
                        };
                    // Belongs to an Antwort through Antwort_id at index 2. AntwortSet and Nr are
                    // both integers.
                    case "AntwortAuswahl":
                        return new List<object>(1)
                        {
                            new AntwortAuswahl()
                            {
                                obj_id = splittedResult[1],
                                Antwort_id = splittedResult[2],
                                AntwortSet = int.Parse(splittedResult[3]),
                                Nr = int.Parse(splittedResult[4]),
                                Text = Decode(splittedResult[5], UTF8),
                                Hinweis = Decode(splittedResult[6], UTF8)
                            }
                        };
                    // Can belong to a Frage or an Antwort through indices 2 and 3. Indices 4, 7
                    // and 8 are skipped. The image bytes at index 9 are decoded straight to
                    // binary, and Theorie_id at index 10 is optional.
                    case "Bild":
                        return new List<object>(1)
                        {
                            new Bild()
                            {
                                obj_id = splittedResult[1],
                                Frage_id = splittedResult[2],
                                Antwort_id = splittedResult[3],
                                ContentType = splittedResult[5],
                                Filename = splittedResult[6],
                                Daten = System.Convert.FromBase64String(splittedResult[9]),
                                Theorie_id = splittedResult.Length > 10 ? splittedResult[10] : ""
                            }
                        };
                    // Unlike Bild, Theorie_id at index 8 is required, so a seven-field Datei
                    // record fails and is reported.
                    case "Datei":
                        return new List<object>(1)
                        {
                            new Datei()
                            {
                                obj_id = splittedResult[1],
                                Frage_id = splittedResult[2],
                                Antwort_id = splittedResult[3],
                                ContentType = splittedResult[5],
                                Filename = splittedResult[6],
                                Daten = System.Convert.FromBase64String(splittedResult[7]),
                                Theorie_id = splittedResult[8]
                            }
                        };
                    // One record yields two or three objects. The Video and its Datei share index
                    // 4 (Datei_id and the file's obj_id), and the optional preview Bild shares
                    // index 11 with Vorschaubild_id and points back through Video_id at index 1.
                    case "Video":
                        return new List<object>()
                        {
                            new Video
                            {
                                // Theorie_id needs length > 18, but Vorschaubild_id only needs
                                // length > 11. A 13-field record therefore gets a preview id but
                                // an empty Theorie_id.
                                obj_id = splittedResult[1],
                                Frage_id = splittedResult[2],
                                Antwort_id = splittedResult[3],
                                Datei_id = splittedResult[4],
                                Name = splittedResult[7],
                                Height = int.Parse(splittedResult[8]),
                                Width = int.Parse(splittedResult[9]),
                                Theorie_id = splittedResult.Length > 18 ? splittedResult[18] : "",
                                Vorschaubild_id = splittedResult.Length > 11 ? splittedResult[11] : string.Empty
                            },
                            new Datei()
                            {
                                obj_id = splittedResult[4],
                                ContentType = splittedResult[6],
                                Filename = splittedResult[7],
                                Daten = System.Convert.FromBase64String(splittedResult[10])
                            }
                        }.AddIf(splittedResult.Length > 12,
                        () => new Bild()
                        {
                            obj_id = splittedResult[11],
                            Video_id = splittedResult[1],
                            ContentType = splittedResult[13],
                            Filename = splittedResult[14],
                            Daten = System.Convert.FromBase64String(splittedResult[17])
                        });
                    // Bezeichnung is copied without decoding. The text has every "Legal" substring
                    // removed before the Base64 decode, and the change date goes through
                    // ToDateWebServiceFormat before it is turned into Unix seconds.
                    case "Legal":
                        return new List<object>(1)
                        {
                            new Legal()
                            {
                                obj_id = splittedResult[1],
                                Bezeichnung = splittedResult[2],
                                Aenderungsdatum = ToDateWebServiceFormat(splittedResult[3]).ToUnixTimeSeconds(),
                                Text = Decode(splittedResult[4].Replace("Legal", ""), UTF8)
                            }
                        };
                    // Same positions as Bild, but index 2 is the subject id rather than a question
                    // id. Type records the token so the three image kinds can be told apart, since
                    // ConvertToType maps all of them to Bild.
                    case "AppIcon":
                        return new List<object>(1)
                        {
                            new Bild()
                            {
                                obj_id = splittedResult[1],
                                Thema_id = splittedResult[2],
                                ContentType = splittedResult[5],
                                Filename = splittedResult[6],
                                Daten = System.Convert.FromBase64String(splittedResult[9]),
                                Type = nameof(GetTypeResult.AppIcon)
                            }
                        };
                    // Same layout as AppIcon; only the Type tag differs.
                    case "AppBanner1":
                        return new List<object>(1)
                        {
                            new Bild()
                            {
                                obj_id = splittedResult[1],
                                Thema_id = splittedResult[2],
                                ContentType = splittedResult[5],
                                Filename = splittedResult[6],
                                Daten = System.Convert.FromBase64String(splittedResult[9]),
                                Type = nameof(GetTypeResult.AppBanner1)
                            }
                        };
                    // Same layout as AppIcon; only the Type tag differs.
                    case "AppBanner2":
                        return new List<object>(1)
                        {
                            new Bild()
                            {
                                obj_id = splittedResult[1],
                                Thema_id = splittedResult[2],
                                ContentType = splittedResult[5],
                                Filename = splittedResult[6],
                                Daten = System.Convert.FromBase64String(splittedResult[9]),
                                Type = nameof(GetTypeResult.AppBanner2)
                            }
                        };
                    // Takes its subject id from index 2, while TheorieKapitel and
                    // TheorieUnterkapitel below take it from the themaId argument.
                    case "Theorie":
                        return new List<object>(1)
                        {
                            new Theorie
                            {
                                obj_id = splittedResult[1],
                                thema_id = splittedResult[2],
                                TheorieKapitelID = splittedResult[3],
                                TheorieUnterkapitelID = splittedResult[4],
                                Nr = int.Parse(splittedResult[5]),
                                Bezeichnung = Decode(splittedResult[6], UTF8),
                                Text = Decode(splittedResult[7], UTF8)
                            }
                        };
                    // HasUnterkapitel and IsAktiv are parsed from "True"/"False" text.
                    case "TheorieKapitel":
                        return new List<object>(1)
                        {
                            new TheorieKapitel
                            {
                                obj_id = splittedResult[1],
                                Nr = int.Parse(splittedResult[2]),
                                Bezeichnung = Decode(splittedResult[3], UTF8),
                                HasUnterkapitel = bool.Parse(splittedResult[4]),
                                IsAktiv = bool.Parse(splittedResult[5]),
                                Thema_id = themaId
                            }
                        };
                    // The parent chapter id at index 2 is stored in Oberkapitel.
                    case "TheorieUnterkapitel":
                        return new List<object>(1)
                        {
                            new TheorieUnterkapitel
                            {
                                obj_id = splittedResult[1],
                                Oberkapitel = splittedResult[2],
                                Nr = int.Parse(splittedResult[3]),
                                Bezeichnung = Decode(splittedResult[4], UTF8),
                                Thema_id = themaId
                            }
                        };
                    // A Score received from the server is always tagged with TalvoraAlgorithmus
                    // and SyncedFlag 1, so it counts as already synced.
                    case "Score":
                        // SaveTime is parsed as a long and ScoreVal as a double, so a blank field
                        // fails the whole record.
                        return new List<object>(1)
                        {
                            new Database.Score
                            {
                                frage_id = splittedResult[1],
                                SaveTime = long.Parse(splittedResult[2]),
                                ScoreVal = double.Parse(splittedResult[3]),

                                Lernalgorithmus = Lernalgorithmus.TalvoraAlgorithmus,
                                SyncedFlag = 1
                            }
                        };
                    // Describes one change to apply: the object type name, the kind of change, the
                    // object id and a timestamp.
                    case "ItemChange":
                        return new List<object>(1)
                        {
                            new ItemChange()
                            {
                                // Only the single letters "N", "E" and "D" are accepted. Any other
                                // code throws ObjectParserException, which the first catch block
                                // reports as it is.
                                ObjType = splittedResult[1],
                                ChangeType = (splittedResult[2]) switch {
                                    "N" => WebUpdateType.New,
                                    "E" => WebUpdateType.Edit,
                                    "D" => WebUpdateType.Delete,
                                    _ => throw new ObjectParserException(
                                        splittedResult,
                                        "No WebUpdateType found for "
                                        ) },
                                ObjId = splittedResult[3],
                                Zeitstempel = ToDateWebServiceFormat(splittedResult[4])
                            }
                        };

                    // IsGemerkt is parsed as a bool and SaveTime as a long.
                    case "GemerkteFrage":
                        return new List<object>(1)
                        {
                            new Database.GemerkteFrage
                            {
                                frage_id = splittedResult[1],
                                IsGemerkt = bool.Parse(splittedResult[2]),
                                SaveTime = long.Parse(splittedResult[3])
                            }
                        };
                    // Indices 7 and 8 are skipped. Blank or unmatched date fields become
                    // DateTime.MinValue instead of failing the record, while the image must be
                    // valid Base64.
                    case "News":
                        return new List<object>(1)
                        {
                            new News()
                            {
                                // AlreadyShowed starts as false for every News entry received
                                // here.
                                Nr = int.Parse(splittedResult[1]),
                                Datum = ToDateWebServiceFormat(splittedResult[2]),
                                Text = Decode(splittedResult[3], Encoding.UTF8),
                                Link = Decode(splittedResult[4], Encoding.UTF8),
                                Titeltext = Decode(splittedResult[5], Encoding.UTF8),
                                Image = System.Convert.FromBase64String(splittedResult[6]),
                                ShowFrom = ToDateWebServiceFormat(splittedResult[9]),
                                ShowTill = ToDateWebServiceFormat(splittedResult[10]),
                                ThemaId =   splittedResult[11],
                                ExcludedThemaId = splittedResult[12],
                                AlreadyShowed = false
                            }
                        };
                    // An unknown token is turned into an exception, so it is reported in the same
                    // way as a malformed record.
                    default:
                        throw new ObjectParserException(
                            splittedResult,
                            "Error converting typ not found."
                            );
                }
            }
            catch (ObjectParserException ex)
            {
                // ObjectParserException is reported as is, without a second wrapper. This covers
                // the unknown-token and bad change-code cases.
                await Helper.Context.ReportException(ex);
                // The caller gets an empty list, not an exception, so it cannot tell a failure
                // from an empty record except through the report.
                return new List<object>();
            }
            catch (Exception ex)
            {
                // Any other exception, such as an index or format error, is wrapped with the raw
                // array so the report shows which record failed.
                await Helper.Context.ReportException(
                    new ObjectParserException(
                        splittedResult,
                        "Error converting object from webserver.",
                        ex)
                );
                // Same outcome as the branch above: the failure has been reported, and the empty
                // list tells the caller to skip this record.
                return new List<object>();
            }
        }

        /// <summary>
        /// Converts a string type name (as used from backend type tokens, e.g. "Thema", "Frage") to the corresponding app model CLR <see cref="Type"/>.
        /// Used primarily for dynamic deserialization or reflection-based creation of objects.
        /// </summary>
        /// <param name="typeName">The string name of the type as used in API responses or internal calls.</param>
        /// <returns>The matching <see cref="Type"/> for the provided type name.</returns>
        /// <exception cref="ObjectParserException">Thrown if the type name cannot be resolved to a known object.</exception>
        public Type ConvertToType(string typeName)
        {
            // nameof gives the simple name, so "Gebiet" resolves to Database.Gebiet. The three
            // app-image tokens all map to Bild. Unlike ConvertToObject, an unknown name throws to
            // the caller here instead of being reported.
            return typeName switch
            {
                nameof(Thema) => typeof(Thema),
                nameof(Database.Gebiet)=> typeof(Database.Gebiet),
                nameof(Kapitel) => typeof(Kapitel),
                nameof(Unterkapitel) => typeof(Unterkapitel),
                nameof(Mandant) => typeof(Mandant),
                nameof(Frage) => typeof(Frage),
                nameof(Antwort) => typeof(Antwort),
                nameof(AntwortAuswahl) => typeof(AntwortAuswahl),
                nameof(Bild) => typeof(Bild),
                nameof(Datei) => typeof(Datei),
                nameof(Video) => typeof(Video),
                nameof(Legal) => typeof(Legal),
                nameof(GetTypeResult.AppIcon) => typeof(Bild),
                nameof(GetTypeResult.AppBanner1) => typeof(Bild),
                nameof(GetTypeResult.AppBanner2) => typeof(Bild),
                nameof(Theorie) => typeof(Theorie),
                nameof(TheorieKapitel) => typeof(TheorieKapitel),
                nameof(TheorieUnterkapitel) => typeof(TheorieUnterkapitel),
                nameof(Database.Score) => typeof(Database.Score),
                nameof(ItemChange) => typeof(ItemChange),
                nameof(Database.GemerkteFrage) => typeof(Database.GemerkteFrage),
                nameof(News) => typeof(News),
                _ => throw new ObjectParserException(new string[] { typeName }, "Cannot resolve Type")
            };
        }
    }
}
