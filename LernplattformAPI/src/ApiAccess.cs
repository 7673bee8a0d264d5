/*
 * Wraps each web-service function of the learning platform in an async method. Each call method
 * resolves IApiClient from Context, plus IObjectConverter where it needs one, and builds a list of
 * named string parameters that always starts with the app token "sAT". It sends that list under a
 * fixed function name through SendRequest and wraps the reply in an ApiResponse whose Type is set
 * to Success without looking at the reply's content. Replies that arrive as lists of strings are
 * split row by row on '|' and passed to ConvertToObject, whose results are cast to the expected
 * model type. The class holds no fields, so calls share no state and may be made in any order.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;

namespace Lernplattform.API;

public class ApiAccess : IApiAccess
{
    /// <summary>
    /// Computed again on every call, so each request carries a value taken from the current UTC
    /// time rather than a cached token; the result is just the string form of what
    /// ToUnixTimeSeconds(true) returns.
    /// </summary>
    public string GetAppToken()
    {
        return $"{DateTime.UtcNow.ToUnixTimeSeconds(true)}";
    }

    /// <summary>
    /// Legt einen neuen Benutzer an. Die Versionierung übernimmt API
    /// </summary>
    public virtual async Task<ApiResponse<bool>> Register(string username, string email, string password, bool newsletter)
    {
        // Both services are looked up per call instead of being stored, so this method depends
        // only on what Context returns at the moment it runs.
        var objConv = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();


        const string apiFunction = "AT_RegisterUser";
        // If no Mandant is set in the application info, an empty string is sent instead of null.
        // The login name and password go through objConv.Encode, but the email is sent exactly as
        // given.
        var sendData = new List<KeyValuePair<string, string>>(6)
        {
            new("sAT", GetAppToken()),
            new("sMandant", Context.GetApplicationInfo<string>(x => x.Mandant) ?? string.Empty),
            new("sLoginName", objConv.Encode(username)),
            new("sEmail", email),
            new("sPwd", objConv.Encode(password)),
            new("sNewsletter", newsletter ? "1" : "0"),
        };

        // The bool reply is passed through as Data unchanged, so false from the server still
        // yields an ApiResponse with Type Success.
        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);

        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Benutzer an der Lernplattform anmelden
    /// </summary>
    public virtual async Task<ApiResponse<string>> Login(string username, string password)
    {
        var objConv = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "AT_AppLogin";
        var sendData = new List<KeyValuePair<string, string>>
        {
            new("sAT", GetAppToken()),
            new("sUsr", objConv.Encode(username)),
            new("sPwd", objConv.Encode(password))
        };
        // Whatever string the server returns for the login is handed back in Data as is; this
        // method neither parses it nor stores it.
        var sResponse = await apiClient.SendRequest<string>(sApiFunction, sendData);
        return new ApiResponse<string> { Type = WebServiceSyncResultType.Success, Data = sResponse };
    }

    /// <summary>
    /// Fordert ein neues Passwort an. Es wird an die hinterlegte Email-Adresse gesendet.
    /// </summary>
    public virtual async Task<ApiResponse<bool>> PasswordForgotten(string usernameOrEmail)
    {
        var objConv = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "AT_PasswortVergessen";
        var sendData = new List<KeyValuePair<string, string>>(2)
        {
            new("sAT", GetAppToken()),
            new("sUserOrEmail", objConv.Encode(usernameOrEmail)),
        };

        // Only the token and one combined user-or-email field are sent, so the server has to
        // decide which of the two was given.
        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);

        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Password des angemeldeten Benutzers ändern
    /// </summary>
    public virtual async Task<ApiResponse<bool>> ChangePassword(string passwordOld, string passwordNew)
    {
        var objConv = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "UT_PasswortAendern";
        var sendData = new List<KeyValuePair<string, string>>(3)
        {
            new("sAT",GetAppToken()),
            new("sPwdOld",objConv.Encode(passwordOld)),
            new("sPwdNew",objConv.Encode(passwordNew)),
        };

        // Both the old and the new password are encoded the same way before sending; neither is
        // checked locally first.
        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);

        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Legt die Email-Adresse neu fest
    /// </summary>
    public virtual async Task<ApiResponse<bool>> ChangeEmail(string password, string newEmail)
    {
        var objConv = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "UT_SetEmail";
        // The password is encoded, but newEmail is sent raw, the same way Register sends its
        // email.
        var sendData = new List<KeyValuePair<string, string>>(3)
        {
            new("sAT",GetAppToken()),
            new("sPwd",objConv.Encode(password)),
            new("sEmail",newEmail),
        };
        // As in the other bool calls, the server's answer is copied into Data and Type is Success
        // regardless of its value.
        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);

        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Email-Adresse des angemeldeten Benutzers abfragen
    /// </summary>
    public virtual async Task<ApiResponse<string>> GetEmail()
    {
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "UT_GetEmail";
        var sendData = new List<KeyValuePair<string, string>>(1)
        {
            new("sAT", GetAppToken())
        };
        // Only the app token is sent, so the server has to identify the user from it alone.
        var response = await apiClient.SendRequest<string>(apiFunction, sendData);

        return new ApiResponse<string> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Benutzerdaten löschen (automatischer Abmeldung)
    /// </summary>
    public virtual async Task<ApiResponse<bool>> DeleteUser()
    {
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "UT_DeleteUser";
        var sendData = new List<KeyValuePair<string, string>>(1)
        {
            new("sAT", GetAppToken())
        };

        // Nothing local is cleared here; the method only forwards the server's bool.
        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);

        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Abruf einzelner Informationen (objs) zu den angeführten Datensätzen (obj_ids)
    /// </summary>
    public async Task<ApiResponse<List<dynamic>>> GetObjects(string themaId, IEnumerable<string> objIds, string objTyp)
    {
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "UT_GetObjects";
        // The ids are joined with '|', so ["a","b"] becomes "a|b" and an empty sequence becomes an
        // empty string. The parameter names must match what the server expects.
        var sendData = new List<KeyValuePair<string, string>>(3)
        {
            new("sAT", GetAppToken()),
            new("sObjIds", string.Join("|", objIds)),//!deviation from proposed API: windows implementation expects "sObjIds" instead of "ObjIds"
            new("sObjType", objTyp)
        };
        // The reply is a list of rows, each one a '|'-separated record.
        var response = await apiClient.SendRequest<List<string>>(apiFunction, sendData);
        var result = new ApiResponse<List<dynamic>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = []
        };
        var objectConverter = Context.GetService<IObjectConverter>();

        // Each row is split on '|' and converted in the context of themaId. A row can add any
        // number of objects to Data, and they keep the server's order.
        for (int i = 0; i < response.Count; i++)
            result.Data.AddRange(
                await objectConverter.ConvertToObject(themaId, response[i].Split('|'))
                );

        return result;
    }

    /// <summary>
    /// Das Programm kann automatische Updates durchführen, da SMS-TAN aktiv ist.
    /// </summary>
    public virtual async Task<ApiResponse<bool>> IsAutoSyncAvailable()
    {
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "UT_IsAutoSync2";
        var sendData = new List<KeyValuePair<string, string>>(1)
        {
            new("sAT", GetAppToken())
        };
        // The bool decides whether automatic sync may run; it is forwarded without interpretation.
        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);
        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Synchronisiert In-App-Käufe, die in diesen Thema-Ids durchgeführt wurden
    /// </summary>
    public async Task<ApiResponse<List<string>>> SyncPurchases(IEnumerable<string> inAppPurchasedThemenIds)
    {
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_SyncPurchases";
        // The store value from the application info is sent as its integer text, and the purchased
        // thema ids are joined with '|', as in GetObjects.
        var sendData = new List<KeyValuePair<string, string>>(3)
        {
            new("sAT", GetAppToken()),
            new("iDevice", Context.GetApplicationInfo<int>(x => x.Store).ToString()),
            new("sThemenIds", string.Join("|", inAppPurchasedThemenIds))
        };
        var response = await apiClient.SendRequest<string>(sApiFunction, sendData);

        // The single reply string is split on '|'; an empty reply gives a list with one empty
        // string, not an empty list.
        return new ApiResponse<List<string>> { Type = WebServiceSyncResultType.Success, Data = [.. response.Split("|")] };
    }

    #region sicher sync

    /// <summary>
    /// Liest die zuletzt aktualisierten bzw. gemerkten Fragen ab
    /// </summary>
    public async Task<ApiResponse<(DateTime LastResetDate, List<GemerkteFrage> Marks)>> SyncGemerkteFragen(string themaId, IEnumerable<GemerkteFrage> gemerkteFragen, DateTime lastResetDate)
    {
        //Format: FrageId|Gemerkt (1 oder 0)|TimeUTC
        var sGemerktArr = gemerkteFragen.Aggregate(string.Empty, (current, gemerkteFrage) => current + $"{gemerkteFrage.frage_id}|{gemerkteFrage.IsGemerkt}|{gemerkteFrage.SaveTime}\n");

        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_SyncGemerkteFragen";
        // The rows built above are "FrageId|IsGemerkt|SaveTime" lines, each ending in a newline;
        // no input gives an empty string. The reset date is formatted with the invariant culture
        // as "yyyy-MM-dd HH:mm:ss", so the client's locale cannot change the text.
        var lstData = new List<KeyValuePair<string, string>>(4)
        {
            new("sAT", GetAppToken()),
            new("sThemaId", themaId),
            new("sLastDelDate", lastResetDate.ToString("yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture)),
            new("sGemerktArr", sGemerktArr),
        };

        var response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);
        var converter = Context.GetService<IObjectConverter>();

        // The first reply element must carry the server's new reset date; a null or empty reply is
        // treated as a parse failure, not as "no marks".
        var dtNewResetDate = DateTime.MinValue;
        if (response != null && response.Count >= 1)
        {
            dtNewResetDate = converter.ToDateWebServiceFormat(response.First());
        }
        else
        {
            // The exception carries the raw reply, or an empty array when the reply is null, so
            // the caller can see what arrived.
            throw new ObjectParserException(response?.ToArray() ?? Array.Empty<string>(), "UT_SyncGemerkteFragen - No reset date found");
        }

        var result = new ApiResponse<(DateTime LastResetDate, List<GemerkteFrage> Marks)>
        {
            Type = WebServiceSyncResultType.Success,
            Data = (dtNewResetDate, [])
        };
        // The loop also visits the first element, but only rows that contain '|' are converted, so
        // the date row is skipped as long as it has no '|'.
        for (int i = 0; i < response.Count; i++)
            if (response[i].Contains('|'))
            {
                // "GemerkteFrage|" is added in front before splitting, so the converter gets a
                // leading element the server row lacks. SyncScoresAsync, GetNews and
                // GetChangeLogAsync add such an element too; GetObjects, GetGebiete, GetLegals and
                // GetThemen do not.
                var gemerktFragen = await converter.ConvertToObject(themaId, ("GemerkteFrage|" + response[i]).Split('|'));
                result.Data.Marks.AddRange(gemerktFragen.Cast<GemerkteFrage>());
            }

        return result;
    }

    /// <summary>
    /// Liest die zuletzt aktualisierten bzw. gemerkten Scores ab
    /// </summary>
    public async Task<ApiResponse<List<Score>>> SyncScoresAsync(string themaId, IEnumerable<Score> scores, DateTime lastUpdateTime)
    {
        //Format: FrageId|TimeUTC|Score
        var sScoreArr = scores.Aggregate(string.Empty, (current, score) => current + $"{score.frage_id}|{score.SaveTime}|{score.ScoreVal}\n");

        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_SyncScoresUTC";
        // The scores go up as newline-ended "FrageId|SaveTime|ScoreVal" rows, along with the last
        // update time in the same invariant format as the marks sync.
        var lstData = new List<KeyValuePair<string, string>>(4)
        {
            new("sAT", GetAppToken()),
            new("sThemaId", themaId),
            new("sLastDate", lastUpdateTime.ToString("yyyy-MM-dd HH:mm:ss",System.Globalization.CultureInfo.InvariantCulture)),
            new("sScoreArr", sScoreArr),
        };

        var response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);

        var result = new ApiResponse<List<Score>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = new List<Score>()
        };
        var converter = Context.GetService<IObjectConverter>();

        // Each reply row starts with a FrageId followed by pairs of values, so one row can yield
        // several Score objects for the same question.
        for (int i = 0; i < response.Count; i++)
        {
            var splitString = response[i].Split('|');
            // Index 0 is the FrageId, shared by every pair in the row, so reading starts at 1.
            int readerIndex = 1;
            // The loop needs two unread elements. For "id|a|b|c|d" it reads (a,b) then (c,d) and
            // stops at index 5. For "id|a|b|c" the lone c is ignored.
            while (readerIndex + 1 < splitString.Length)
            {
                // The converter gets "Score", the row's FrageId and the next two elements in the
                // order they appear; readerIndex moves forward by two per pass.
                var scoresSynced = await converter.ConvertToObject(themaId, ["Score",
                                                                                splitString[0],
                                                                                splitString[readerIndex++],
                                                                                splitString[readerIndex++]]);
                result.Data.AddRange(scoresSynced.Cast<Score>());
            }
        }
        return result;
    }
    #endregion

    /// <summary>
    /// Sendet eine Fehlerbeschreibung per Email an die Entwickler.
    /// </summary>
    public async Task<ApiResponse<bool>> ProtokollEmailAsync(string sTitle, string sBody)
    {
        var objConv = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string apiFunction = "AT_ProtokollEmail";
        // Title and body are encoded, and the store value is sent as an integer string, as in
        // SyncPurchases and GetNews.
        var sendData = new List<KeyValuePair<string, string>>(4)
        {
            new("sAT", GetAppToken()),
            new("iDevice", Context.GetApplicationInfo<int>(x => x.Store).ToString()),
            new("sTitle", objConv.Encode(sTitle)),
            new("sBody", objConv.Encode(sBody)),
        };

        var response = await apiClient.SendRequest<bool>(apiFunction, sendData);

        return new ApiResponse<bool> { Type = WebServiceSyncResultType.Success, Data = response };
    }

    /// <summary>
    /// Alle im Verzeichnis vorhandenen Gebiete werden vom Server abgerufen. (Gesamtdaten jedes einzelnen Gebietes sind über den Thema-Aufruf verfügbar.)
    /// </summary>
    public virtual async Task<ApiResponse<List<dynamic>>> GetGebiete()
    {
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_GetGebiete";
        var lstData = new List<KeyValuePair<string, string>>(1)
        {
            new("sAT", GetAppToken())
        };

        var response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);

        var result = new ApiResponse<List<dynamic>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = new List<dynamic>()
        };
        var objectConverter = Context.GetService<IObjectConverter>();
        // An empty thema id is passed because areas are not tied to a thema; each row is split on
        // '|' without a leading element.
        for (int i = 0; i < response.Count; i++)
            result.Data.AddRange(
            await objectConverter.ConvertToObject("", response[i].Split('|')));

        return result;
    }

    /// <summary>
    /// Datenbank News abrufen
    /// </summary>
    public async Task<ApiResponse<List<News>>> GetNews(string? themaId = null)
    {
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_GetNews";
        // A null themaId becomes an empty string here and again in the converter call. A missing
        // version throws while the parameter list is being built, so no request is sent.
        var lstData = new List<KeyValuePair<string, string>>(4)
        {
            new("sAT", GetAppToken()),
            new("iDevice", Context.GetApplicationInfo<int>(x => x.Store).ToString()),
            new( "sThemaId", themaId??""),
            new( "sVersion", Context.GetApplicationInfo<string>(x => x.Version) ?? throw new Exception("No Version is set in ApplicationInfo")),
        };

        var response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);

        var result = new ApiResponse<List<News>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = new List<News>()
        };
        var objectConverter = Context.GetService<IObjectConverter>();
        for (int i = 0; i < response.Count; i++)
        {
            // "News|" is added in front of each row, as with the other prefixed sync results; a
            // converted object that is not a News makes Cast throw during AddRange.
            var news = await objectConverter.ConvertToObject(themaId ?? "", ("News|" + response[i]).Split("|"));
            result.Data.AddRange(news.Cast<News>());
        }
        return result;
    }

    /// <summary>
    /// Datenbankdatei eines einzelnen Themas in den Caches-Ordner holen. Pfad der heruntergeladenen Datei wird als Ergebnis zurückgegeben.
    /// </summary>
    public virtual async Task<ApiResponse<(string Path, long ByteLength, DateTime LastModified)>> GetDatabaseFileInfo(string themaId, bool bFull)
    {
        var objectConverter = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_GetDBPath";
        var lstData = new List<KeyValuePair<string, string>>(3)
        {
            new("sAT", GetAppToken()),
            new("sThemaId", themaId),
            new("bFull", bFull.ToString().ToLower())
        };

        // The reply must be one string of exactly three '|'-separated parts: path, byte length and
        // modification time.
        var response = await apiClient.SendRequest<string>(sApiFunction, lstData);
        var result = new ApiResponse<(string Path, long ByteLength, DateTime LastModified)>();
        var split = response.Split('|');
        // Any other part count returns the response without setting Type or Data, so callers get
        // the default values instead of an exception.
        if (split.Length != 3)
        {
            return result;
        }
        // long.Parse throws if the middle part is not a whole number. For "p|2048|t", Path is "p",
        // ByteLength is 2048, and t is parsed by ToDateWebServiceFormat.
        result.Data = new()
        {
            Path = split[0],
            ByteLength = long.Parse(split[1]),
            LastModified = objectConverter.ToDateWebServiceFormat(split[2]),
        };
        return result;
    }

    /// <summary>
    /// Rechtstexte für Mandant-Id abrufen
    /// </summary>
    public virtual async Task<ApiResponse<List<Legal>>> GetLegals(string sMandantId)
    {
        // The mandant id is sent as given; the token and this id are the only parameters.
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "AT_GetLegals";
        var lstData = new List<KeyValuePair<string, string>>(2)
        {
            new("sAT",GetAppToken()),
            new ("sMdtId",sMandantId)
        };
        var response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);
        var result = new ApiResponse<List<Legal>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = new List<Legal>()
        };
        var objectConverter = Context.GetService<IObjectConverter>();
        // Each row is split on '|' with an empty thema id and must convert to Legal objects, or
        // Cast throws while AddRange enumerates it.
        for (int i = 0; i < response.Count; i++)
        {
            var data = await objectConverter.ConvertToObject("", response[i].Split('|'));
            result.Data.AddRange(data.Cast<Legal>());
        }
        return result;
    }

    /// <summary>
    /// Liefert die Themen eines Containers, die der Benutzer in Verwendung hat.
    /// </summary>
    public async Task<ApiResponse<List<string>>> GetContainerThemenFromUsr(string sContainerId)
    {
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_GetContainerThemenFromUsr";
        var lstData = new List<KeyValuePair<string, string>>(2)
        {
            new("sAT",GetAppToken()),
            new("sContainerId",sContainerId)
        };
        // The server's list of thema ids is returned unchanged, with no splitting or conversion.
        var themenIds = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);
        return new ApiResponse<List<string>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = themenIds
        };
    }

    /// <summary>
    /// Themen eines Containers mit Hauptthema und Begriffen abrufen
    /// </summary>
    public virtual async Task<ApiResponse<List<Thema>>> GetThemen(string sContainerId, string sGebietId = "")
    {
        List<string> response;
        // An empty or whitespace gebiet id asks for all themen of the container; any other value
        // asks only for that gebiet's themen in the container.
        if (string.IsNullOrWhiteSpace(sGebietId))
        {
            var apiClient = Context.GetService<IApiClient>();
            const string sApiFunction = "UT_GetContainerThemenFull";
            var lstData = new List<KeyValuePair<string, string>>(2)
            {
                new("sAT",GetAppToken()),
                new("sContainerId",sContainerId)
            };
            response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);
        }
        else
        {
            var apiClient = Context.GetService<IApiClient>();
            const string sApiFunction = "UT_GetContainerGebietThemenFull";
            var lstData = new List<KeyValuePair<string, string>>(3)
            {
                new("sAT",GetAppToken()),
                new("sContainerId",sContainerId),
                new("sGebietId",sGebietId)
            };
            response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);
        }
        var result = new ApiResponse<List<Thema>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = new List<Thema>()
        };
        var objectConverter = Context.GetService<IObjectConverter>();
        // Both branches give the same row format, so one loop converts either reply; every
        // converted object must be a Thema.
        for (int i = 0; i < response.Count; i++)
        {
            var themen = await objectConverter.ConvertToObject("", response[i].Split('|'));
            result.Data.AddRange(themen.Cast<Thema>());
        }
        return result;
    }

    /// <summary>
    /// Die Liste der vorhandenen Fragen mit geänderter Antwort oder Kommentar wird vom Server abgerufen.  
    /// </summary>
    public async Task<ApiResponse<List<ItemChange>>> GetChangeLogAsync(Thema thema)
    {
        var converter = Context.GetService<IObjectConverter>();
        var apiClient = Context.GetService<IApiClient>();
        const string sApiFunction = "UT_GetChangeLogUTC";
        // Falls back to the fixed timestamp constant when the thema has no LastUpdate, so a thema
        // that was never updated still sends a valid date string.
        var lstData = new List<KeyValuePair<string, string>>(3)
        {
            new("sAT",GetAppToken()),
            new("sThemaId",thema.obj_id),
            new("sLastDateUTC",string.IsNullOrWhiteSpace(thema.LastUpdate) ?  "2024-01-01 00:00:00" : thema.LastUpdate)//Uses sLastDateUTC instead of sLastDate because sLastDate obscures summertime conversions
        };

        var response = await apiClient.SendRequest<List<string>>(sApiFunction, lstData);
        var result = new ApiResponse<List<ItemChange>>
        {
            Type = WebServiceSyncResultType.Success,
            Data = new List<ItemChange>()
        };
        // Each row gets "ItemChange|" in front and is converted under the thema's obj_id, so every
        // change is tied to the thema it was requested for.
        for (int i = 0; i < response.Count; i++)
        {
            var data = await converter.ConvertToObject(thema.obj_id, ("ItemChange|" + response[i]).Split("|"));
            result.Data.AddRange(data.Cast<ItemChange>());
        }
        return result;
    }
}
