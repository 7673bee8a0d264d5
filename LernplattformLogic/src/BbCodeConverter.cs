/*
 * Turns bracketed markup into HTML for an embedded browser view, or into plain text, and also
 * builds a read-aloud button and a simplified exam-mode string. Both conversions use the same
 * loop. BBCodeRegex finds tag pairs whose content holds no unescaped '[', which are the innermost
 * ones. Each match's "alles" text is swapped for the output of a per-tag switch, and the text is
 * scanned again until no pair is left, so nesting resolves from the inside out. Caller-supplied
 * handlers keyed by tag name are tried before the built-in switch. The HTML path then turns legacy
 * #file.ext# markers into embedded media through the storage services, while the text path strips
 * them.
 */
using Lernplattform.Core;
using static Lernplattform.Core.Helper;
using Lernplattform.Database;
using System.Text;
using System.Text.RegularExpressions;

namespace Lernplattform.Logic;

public partial class BbCodeConverter : BasisFunc, IBbCodeConverter
{
    /// <summary>
    /// Converts a bbcode formated string to html complatible with the browser
    /// </summary>
    /// <param name="inputText">The text to convert</param>
    /// <param name="parentObjId">The parentObjId of the text</param>
    /// <param name="CustomeBBCodes">Custom bbCodes as a Dictionary with as Key the bbCode without squer bracets as string and as value a Func with the System.Text.RegularExpressions.Match as paramiter who must return a Task<string> when the bbCode is matched</param>
    /// <param name="allowInvokeCSCode">Example: If an answer is false with the value true i will no longer be made clickable to have the information that it was the wrong answer</param>
    /// <returns>html text</returns>
    public async Task<string> ConvertBBCodeToHtml(string inputText, string? parentObjId = null, Dictionary<string, Func<Match, int, Task<string>>>? CustomeBBCodes = null, bool allowInvokeCSCode = true, bool autoPlay = false)
    {

        // Blank input returns an empty string without scanning and without any report.
        if (string.IsNullOrWhiteSpace(inputText))
        {
            return string.Empty;
        }

        // An empty parent id makes ConvertDeprecatedTagsToHtml skip every media lookup, so legacy
        // #file.ext# markers stay as literal text.
        if (parentObjId == null)
        {
            parentObjId = string.Empty;
        }

        // inputText is reassigned inside this block, so if an exception occurs the catch returns
        // the text as far as it had been converted, not the original argument.
        try
        {
            //replace all \r\n by the html element <br/>
            inputText = NewLineRegex().Replace(inputText, "<br/>");

            //get the list with all apereance of bbCode in the the text
            MatchCollection matches = BBCodeRegex().Matches(inputText);

            //search to the text is not converted completely and replace all bbCodes with html codes
            while (BBCodeRegex().IsMatch(inputText))
            {
                //convert the bbCodes from the inside to the autside and replace the bbCodes with html codes
                int matchIndex = 0;
                // Each pass handles every match from the previous scan, and a new scan follows
                // only after the whole pass. For example, "[b][i]x[/i][/b]" first matches only the
                // i pair, because the b content would contain '['. The next pass then sees "[b]<i
                // >x</i>[/b]" and converts the b pair.
                while (matches.Count > matchIndex)
                {
                    string inProzess = inputText;
                    // The "alles" group excludes the "start" character in front of the tag, so
                    // that character stays in the text and only the tag pair itself is replaced.
                    string replaceThis = matches[matchIndex].Groups["alles"].Value;

                    //after the bbCode is replaced with the html code it other whould be nested bbCodes converted properly and could get replaced in a other itteation of the while loop
                    string replaceWithThis = await ReplaceToHtml(matchIndex, matches[matchIndex], parentObjId, CustomeBBCodes, allowInvokeCSCode, autoPlay);
                    // The replacement is located by text, not by match position, so it still
                    // applies after earlier replacements in the same pass have shifted the string.
                    inputText = inProzess.ReplaceStringBuilder(replaceThis, replaceWithThis);
                    matchIndex++;
                }

                //recreate the bbCode List
                matches = BBCodeRegex().Matches(inputText);
            }

            //pro-processing as formatting and languge tag #xyz# is to be replaced by an audio plaier and for this process the whole text is needed to correctly detect the starting tag #
            return await ConvertDeprecatedTagsToHtml(inputText, parentObjId, false, allowInvokeCSCode, autoPlay);
        }
        catch (Exception ex)
        {
            // The exception carries the current text, and the caller receives that text instead of
            // an error.
            await Context.ReportException(new BBCodeConverterException(inputText, innerException: ex));
            return inputText;
        }
    }

    /// <summary>
    /// Builds the replacement for one tag pair from the match's groups. "bbCode" is the tag name,
    /// "bbCodeAtributes" is the part after '=' in the opening tag, "htmlAttributes" is any
    /// whitespace-separated remainder, and "value" is the content between the tags. matchIndex is
    /// the match's position in the current pass and is passed only to custom handlers.
    /// </summary>
    private static async Task<string> ReplaceToHtml(int matchIndex, Match match, string? parentObjId = null, Dictionary<string, Func<Match, int, Task<string>>>? CustomeBBCodes = null, bool allowInvokeCSCode = true, bool autoPlay = false)
    {
        try
        {
            string replaceStr = string.Empty;
            // A custom handler takes precedence even when it uses a built-in tag name; its result
            // is used unchanged in place of the switch.
            if (CustomeBBCodes != null && CustomeBBCodes.TryGetValue(match.Groups["bbCode"].Value, out Func<Match, int, Task<string>>? replacmant))
            {
                return replaceStr + await replacmant.Invoke(match, matchIndex);
            }

            switch (match.Groups["bbCode"].Value)
            {
                case "a":
                    // The link is read from an href="..." in the extra attributes. For example, [a
                    // href="x"]text[/a] yields x, which is handed to invokeCSharpAction with
                    // "openLink" on click rather than placed in the element's href.
                    Match aHrefAttributeMatch = ExtractHtmlLink().Match(match.Groups["htmlAttributes"].Value);
                    replaceStr += $"<a href='#' onclick='javascript:invokeCSharpAction(\"openLink\", \"\" ," +
                        $"\"{aHrefAttributeMatch.Groups[1].Value}\");'/>{match.Groups["value"].Value}</a>";
                    break;
                case "u":
                    replaceStr += $"<span style='text-decoration:underline;'>{match.Groups["value"].Value}</span>";
                    break;
                case "s":
                    replaceStr += $"<span style='text-decoration:line-through;'>{match.Groups["value"].Value}</span>";
                    break;
                case "center":
                    replaceStr += $"<p style='text-align:center;'>{match.Groups["value"].Value}</p>";
                    break;
                case "font":
                    // font, color and size take their value from the '=' part; for example,
                    // [color=red]x[/color] produces a span with color:red around x.
                    replaceStr += $"<span style='font-family:{match.Groups["bbCodeAtributes"].Value}'>{match.Groups["value"].Value}</span>";
                    break;
                case "color":
                    replaceStr += $"<span style='color:{match.Groups["bbCodeAtributes"].Value}'>{match.Groups["value"].Value}</span>";
                    break;
                case "size":
                    replaceStr += $"<span style='font-size:{match.Groups["bbCodeAtributes"].Value}'>{match.Groups["value"].Value}</span>";
                    break;
                case "list":
                    replaceStr += $"<ul {match.Groups["optionalAttributes"].Value}>";
                    // Splits the content at each [*] marker (spaces allowed inside the brackets).
                    // An item's text runs lazily up to the next marker or the end of the content,
                    // and text before the first marker is kept unchanged.
                    replaceStr += Regex.Replace(match.Groups["value"].Value, "(?<alles>\\[\\s*\\*\\s*\\](?<text>.*?)(?=\\[\\s*\\*\\s*\\]|$))", delegate (Match y)
                    {
                        return $"<li>{y.Groups["text"].Value}</li>";
                    });
                    replaceStr += $"</ul>";
                    break;
                case "url":
                    replaceStr += $"<a {match.Groups["optionalAttributes"].Value} href='{match.Groups["bbCodeAtributes"].Value}'>{match.Groups["value"].Value}</a>";
                    break;
                case "code":
                    replaceStr += $"<pre {match.Groups["optionalAttributes"].Value}>{match.Groups["value"].Value}</pre>";
                    break;
                case "quote":
                    replaceStr += $"<blockquote {match.Groups["optionalAttributes"].Value}>{match.Groups["value"].Value}</blockquote>";
                    break;
                //deprecated
                case "de":
                    // de keeps only its content, while en below removes both the tag and its
                    // content.
                    replaceStr += match.Groups["value"].Value;
                    break;
                case "en":
                    replaceStr += string.Empty;
                    break;
                case "phon":
                    // replaceStr is still empty here, so the leading interpolation adds nothing.
                    // Single quotes in the spoken text become &#39; so they cannot end the
                    // single-quoted onclick attribute. The '=' part is shown in italics beside a
                    // play icon that is loaded as a resource and embedded as a base64 PNG.
                    replaceStr +=   $"{replaceStr}" +
                                    $"{match.Groups["value"].Value}" +
                                    $"<a href='#' onclick='javascript:invokeCSCode(\"textToSpeechAction\",\"{match.Groups["value"].Value.Replace("'", "&#39;")}\");return false;'/>" +
                                    $"<i>{match.Groups["bbCodeAtributes"].Value}</i>&nbsp;&nbsp;" +
                                    $"<img style='width:20px;height:20px;' alt='play' src='data:image/png;base64,{Convert.ToBase64String(await Context.GetResourceByte(ResourcenType.Bild, "FragePlaySound"))}' />" +
                                    $"</a>";

                    break;
                case "read":
                    // Same as phon, but without the italic annotation.
                    replaceStr +=   $"{replaceStr}" +
                                    $"{match.Groups["value"].Value}" +
                                    $"<a href='#' onclick='javascript:invokeCSCode(\"textToSpeechAction\",\"{match.Groups["value"].Value.Replace("'", "&#39;")}\");return false;'/>" +
                                    $"<img style='width:20px;height:20px;' alt='play' src='data:image/png;base64,{Convert.ToBase64String(await Context.GetResourceByte(ResourcenType.Bild, "FragePlaySound"))}' />" +
                                    $"</a>";

                    break;
                case "img":
                    // The image is looked up by the tag content within the parent object. The
                    // click handler that opens the picture is added only when the image has a
                    // Frage_id and allowInvokeCSCode is true.
                    Bild? bild = await Service<IBildAccess>().GetImage(match.Groups["value"].Value, parentObjId);
                    if (bild != null)
                    {
                        replaceStr += $"<img alt='{bild.Filename}' src='data:{bild.ContentType};base64,{Convert.ToBase64String(bild.Daten)}' {(bild.Frage_id is null || !allowInvokeCSCode ? string.Empty : $"onclick='javascript:invokeCSCode(\"showPictureAction\",\"{bild.obj_id}\");return false;'")} />";
                    }
                    else
                    {
                        // A missing image is replaced with visible placeholder text that shows the
                        // requested name.
                        replaceStr += $"\\[Image:{match.Groups["value"].Value}(Not Found)]";
                    }

                    break;
                case "vid":
                    // autoPlay is a local copy of the parameter, so an "autoplay" attribute
                    // affects only this tag.
                    autoPlay |= match.Groups["bbCodeAtributes"].Value.Contains("autoplay");
                    // A leading '$' in the content or "loop" in the '=' part turns on looping;
                    // when looping is on, the first character of the content is dropped before
                    // lookup, so [vid]$clip.mp4[/vid] looks up clip.mp4.
                    bool loopVideoVid = match.Groups["value"].Value.StartsWith('$') || match.Groups["bbCodeAtributes"].Value.Contains("loop");
                    Video? videoVid = await Service<IVideoAccess>().GetVideo(loopVideoVid ? match.Groups["value"].Value[1..] : match.Groups["value"].Value, parentObjId);
                    if (videoVid != null)
                    {
                        // The poster image and the media file are fetched by the ids stored on the
                        // video record.
                        Bild? vorschauBildVid = await Service<IGeneralAccess>().GetObjectWhere<Bild>(x => x.obj_id == videoVid.Vorschaubild_id);
                        Datei? dateiVid = await Service<IGeneralAccess>().GetObjectWhere<Datei>(x => x.obj_id == videoVid.Datei_id);

                        // Without a poster image, replaceStr stays empty and the tag disappears
                        // from the output.
                        if (vorschauBildVid != null)
                        {
                            // The two branches differ only in the autoplay attribute. Both players
                            // are muted and inline, and they carry the poster and the video data
                            // as base64 data URIs.
                            if (!autoPlay)
                            {
                                replaceStr += $"<video muted playsinline controls {(loopVideoVid ? "loop " : "")}" +
                                              $"style='max-width:400px;width:100%' " +
                                              $"poster='data:{vorschauBildVid.ContentType};base64," +
                                              $"{Convert.ToBase64String(vorschauBildVid.Daten)}'>" +

                                              $"<source type='{dateiVid.ContentType}' " +
                                              $"src='data:{dateiVid.ContentType};base64," +
                                              $"{Convert.ToBase64String(dateiVid.Daten)}' />" +

                                              $"</video>";
                            }
                            else
                            {
                                replaceStr += $"<video autoplay muted playsinline controls {(loopVideoVid ? "loop " : "")}" +
                                              $"style='max-width:400px;width:100%' " +
                                              $"poster='data:{vorschauBildVid.ContentType};base64," +
                                              $"{Convert.ToBase64String(vorschauBildVid.Daten)}'>" +

                                              $"<source type='{dateiVid.ContentType}' " +
                                              $"src='data:{dateiVid.ContentType};base64," +
                                              $"{Convert.ToBase64String(dateiVid.Daten)}' />" +

                                              $"</video>";
                            }
                        }
                    }
                    else
                    {
                        replaceStr += $"\\[Video:{match.Groups["value"].Value}(Not Found)]";
                    }
                    break;
                // Handled the same way as vid, with a separate set of local variables.
                case "lvid":
                    autoPlay |= match.Groups["bbCodeAtributes"].Value.Contains("autoplay");
                    bool loopVideo = match.Groups["value"].Value.StartsWith('$') || match.Groups["bbCodeAtributes"].Value.Contains("loop");
                    Video? video = await Service<IVideoAccess>().GetVideo(loopVideo ? match.Groups["value"].Value[1..] : match.Groups["value"].Value, parentObjId);
                    if (video != null)
                    {
                        Bild? vorschauBild = await Service<IGeneralAccess>().GetObjectWhere<Bild>(x => x.obj_id == video.Vorschaubild_id);
                        Datei? datei = await Service<IGeneralAccess>().GetObjectWhere<Datei>(x => x.obj_id == video.Datei_id);

                        if (vorschauBild != null)
                        {
                            if (!autoPlay)
                            {
                                replaceStr += $"<video muted playsinline controls {(loopVideo ? "loop " : "")}" +
                                              $"style='max-width:400px;width:100%' " +
                                              $"poster='data:{vorschauBild.ContentType};base64," +
                                              $"{Convert.ToBase64String(vorschauBild.Daten)}'>" +

                                              $"<source type='{datei.ContentType}' " +
                                              $"src='data:{datei.ContentType};base64," +
                                              $"{Convert.ToBase64String(datei.Daten)}' />" +

                                              $"</video>";
                            }
                            else
                            {
                                replaceStr += $"<video autoplay muted playsinline controls {(loopVideo ? "loop " : "")}" +
                                              $"style='max-width:400px;width:100%' " +
                                              $"poster='data:{vorschauBild.ContentType};base64," +
                                              $"{Convert.ToBase64String(vorschauBild.Daten)}'>" +

                                              $"<source type='{datei.ContentType}' " +
                                              $"src='data:{datei.ContentType};base64," +
                                              $"{Convert.ToBase64String(datei.Daten)}' />" +

                                              $"</video>";
                            }
                        }
                    }
                    else
                    {
                        // This placeholder uses the "start" group, the character before the tag,
                        // where vid uses the content.
                        replaceStr += $"\\[Video:{match.Groups["start"].Value}(Not Found)]";
                    }

                    break;
                case "dat":
                    // dat and audio both render a native audio player with the file embedded as a
                    // data URI, or a placeholder if the file is not found.
                    Datei? datDatei = await Service<IDateiAccess>().GetDatei(match.Groups["value"].Value, parentObjId);
                    if (datDatei != null)
                    {
                        replaceStr += $"<audio controls>" +
                                      $"<source type='{datDatei.ContentType}' src='data:{datDatei.ContentType};base64,{Convert.ToBase64String(datDatei.Daten)}' />" +
                                      $"</audio>";
                    }
                    else
                    {
                        replaceStr += $"\\[Audio:{match.Groups["value"].Value}(Not Found)]";
                    }

                    break;
                case "audio":
                    Datei? audioDatei = await Service<IDateiAccess>().GetDatei(match.Groups["value"].Value, parentObjId);
                    if (audioDatei != null)
                    {
                        replaceStr += $"<audio controls>" +
                                      $"<source type='{audioDatei.ContentType}' src='data:{audioDatei.ContentType};base64,{Convert.ToBase64String(audioDatei.Daten)}' />" +
                                      $"</audio>";
                    }
                    else
                    {
                        replaceStr += $"\\[Audio:{match.Groups["value"].Value}(Not Found)]";
                    }

                    break;
                default:
                    // Any other tag name becomes an HTML element of the same name with the extra
                    // attributes copied in, so [b]x[/b] becomes a b element around x.
                    replaceStr += $"<{match.Groups["bbCode"].Value} {match.Groups["optionalAttributes"].Value} {match.Groups["htmlAttributes"].Value}>{match.Groups["value"].Value}</{match.Groups["bbCode"].Value}>";
                    break;
            }

            return replaceStr;
        }
        catch (Exception ex)
        {
            await Context.ReportException(new BBCodeConverterException(match, innerException: ex));
            // On failure the character before the tag and the tag content are returned, so the
            // markup is dropped but the text is kept.
            return match?.Groups["start"]?.Value + match?.Groups["value"]?.Value;
        }
    }

    #region Deprecated

    /// <summary>
    /// Matches #name.ext# with no '#' inside the name and an extension of 3 or 4 letters, digits or
    /// underscores, ignoring case; "#abc_pic.png#" gives filename "abc_pic.png".
    /// </summary>
    [GeneratedRegex("(?<tag>#(?<filename>[^#]*(?<ext>\\.[a-zA-Z0-9_]{3,4}))#)", RegexOptions.IgnoreCase, "en-GB")]
    private static partial Regex DeprecatedMediaRegex();

    /// <summary>
    /// Wandelt Media-Tags im deprecated Format (#file.ext#) in HTML-Elemente wie z.B. Video- oder Audio-Player um.
    /// Bspw. wird ein Bild (abcd1234_picture.png) zum <img> Tag: #abcd1234_picture.png# -> <img src="...">
    /// </summary>
    /// <param name="html">Der zu parsende html-kompatible string.</param>
    /// <returns>Der String mit den umgewandelten Tag-Elementen</returns>
    public static async Task<string> ConvertDeprecatedTagsToHtml(string html, string? parentObjId, bool isSingleLine, bool allowInvokeCSCode, bool autoplayVideo)
    {
        // For single-line display, every span produced by a media replacement floats left so media
        // sits beside the text.
        var spanStyle = isSingleLine ? " style='float:left;'" : "";

        // The whole text is wrapped in one span so that each replacement can close the current
        // span, emit the media in its own span, and open a new span for the text that follows.
        var result = $"<span>{html}</span>";
        // Declared outside the loop, so once a '$' marker sets it, it stays true for the later
        // markers in the same text.
        var loopVideo = false;
        // Media can only be resolved within a parent object, so without one the markers are left
        // as they are.
        if (!string.IsNullOrEmpty(parentObjId))
        {
            var mediaMatches = DeprecatedMediaRegex().Matches(result);

            foreach (var mediaMatch in mediaMatches.Cast<Match>())
            {
                var group = mediaMatch.Groups;
                var filename = group["filename"].Value;
                if (filename.StartsWith('$'))
                {
                    loopVideo = true;
                    filename = filename[1..];
                }
                // All three lookups run for every marker. An image wins over a video, and a video
                // over a plain file, and a marker that matches none of them stays in the text.
                var bild = await Service<IBildAccess>().GetImage(filename, parentObjId);
                var video = await Service<IVideoAccess>().GetVideo(filename, parentObjId);
                Datei? datei = await Service<IDateiAccess>().GetDatei(filename, parentObjId);

                if (bild != null)
                {
                    var replacement = $"</span><span{spanStyle}>";
                    replacement += $"<img alt='{bild.Filename}' src='data:{bild.ContentType};base64,{Convert.ToBase64String(bild.Daten)}' {(bild.Frage_id == null || !allowInvokeCSCode ? "" : $"onclick='javascript:invokeCSCode(\"showPictureAction\",\"{bild.obj_id}\");return false;'")} />";
                    replacement += $"</span><span{spanStyle}>";

                    // string.Replace swaps every occurrence of the same marker at once, so a
                    // repeated marker is resolved on its first match.
                    result = result.Replace(group["tag"].Value, replacement);
                }
                else
                {
                    if (video != null)
                    {
                        var vorschauBild = await Service<IGeneralAccess>().GetObjectWhere<Bild>(x => x.obj_id == video.Vorschaubild_id);
                        // A video without a poster image leaves its marker unchanged.
                        if (vorschauBild != null)
                        {
                            Datei videobDatei = await Service<IGeneralAccess>().GetObjectWhere<Datei>(x => x.obj_id == video.Datei_id);
                            var replacement = $"</span><span{spanStyle}>";
                            // With autoplay the player is embedded directly. Otherwise a clickable
                            // poster calls playVideoAction with "id|True" or "id|False", which is
                            // the bool's ToString.
                            if (autoplayVideo)
                            {
                                replacement += $"<video {(loopVideo ? "loop " : "")}style='max-width:400px;width:100%' poster='data:{vorschauBild.ContentType};base64,{Convert.ToBase64String(vorschauBild.Daten)}' controls autoplay playsinline>";
                                replacement += $"<source type='{videobDatei.ContentType}' src='data:{videobDatei.ContentType};base64,{Convert.ToBase64String(videobDatei.Daten)}' />";
                                replacement += $"</video>";
                            }
                            else
                            {
                                replacement += $"<div id='vid_{video.obj_id}'>";
                                replacement += $"<a class='{(loopVideo ? "lvid" : "vid")}' href='_' onclick='javascript:invokeCSCode(\"playVideoAction\",\"{video.obj_id}|{loopVideo.ToString()}\");return false;'>";
                                replacement += $"<img style='max-width:400px;width:100%' alt='{vorschauBild.Filename}' src='data:{vorschauBild.ContentType};base64,{Convert.ToBase64String(vorschauBild.Daten)}' />";
                                replacement += $"</a>";
                                replacement += $"</div>";
                            }
                            replacement += $"</span><span{spanStyle}>";

                            result = result.Replace(group["tag"].Value, replacement);
                        }
                    }
                    else if (datei != null)
                    {
                        var replacement = $"</span><span{spanStyle}>";
                        replacement += $"<audio controls>";
                        replacement += $"<source type='{datei.ContentType}' src='data:{datei.ContentType};base64,{Convert.ToBase64String(datei.Daten)}' />";
                        replacement += $"</audio>";
                        replacement += $"</span><span{spanStyle}>";

                        result = result.Replace(group["tag"].Value, replacement);
                    }
                }
            }
        }

        // The placeholder href='_' from the poster links becomes '#'; this rewrites every
        // occurrence in the result, including any present in the input.
        return result.Replace("href='_'", "href='#'");
    }

    #endregion Deprecated

    /// <summary>
    /// Without RegexOptions.Multiline, '^' matches only at the start of the string, so only leading
    /// whitespace is removed.
    /// </summary>
    [GeneratedRegex("^\\s+")]
    private static partial Regex EmptyLineRemove();

    /// <summary>
    /// Uses the same scan-and-replace loop as ConvertBBCodeToHtml, but line breaks are kept as they
    /// are and each tag is reduced to text by ReplaceToText.
    /// </summary>
    public async Task<string> ConvertBBCodeToText(string inputText, Dictionary<string, Func<Match, int, Task<string>>>? CustomeBBCodes = null)
    {
        if (string.IsNullOrWhiteSpace(inputText))
        {
            return string.Empty;
        }

        try
        {
            inputText = EmptyLineRemove().Replace(inputText, "").Trim();
            MatchCollection matches = BBCodeRegex().Matches(inputText);

            while (BBCodeRegex().IsMatch(inputText))
            {
                int matchIndex = 0;
                while (matches.Count > matchIndex)
                {
                    string inProzess = inputText;
                    string replaceThis = matches[matchIndex].Groups["alles"].Value;
                    string replaceWithThis = await ReplaceToText(matchIndex, matches[matchIndex], CustomeBBCodes);
                    inputText = inProzess.ReplaceStringBuilder(replaceThis, replaceWithThis);
                    matchIndex++;
                }

                matches = BBCodeRegex().Matches(inputText);
            }

            // Legacy markers are removed rather than resolved, so no parent id is needed here.
            return ConvertDeprecatedTagsToText(inputText);
        }
        catch (Exception ex)
        {
            await Context.ReportException(new BBCodeConverterException(inputText, innerException: ex));
            return inputText;
        }
    }

    /// <summary>
    /// Returns the spoken or plain-text form of one tag. Custom handlers take precedence as in
    /// ReplaceToHtml, and any tag not listed below keeps only its content.
    /// </summary>
    private static async Task<string> ReplaceToText(int matchIndex, Match match, Dictionary<string, Func<Match, int, Task<string>>>? CustomeBBCodes = null)
    {
        try
        {
            string replaceStr = string.Empty;

            if (CustomeBBCodes != null && CustomeBBCodes.TryGetValue(match.Groups["bbCode"].Value, out Func<Match, int, Task<string>>? replacmant))
            {
                return replaceStr + await replacmant.Invoke(match, matchIndex);
            }

            switch (match.Groups["bbCode"].Value)
            {
                case "list":
                    // With Multiline, each exact "[*]" marker up to the end of its line becomes "-
                    // " plus the item text; markers with spaces inside the brackets are not
                    // matched here.
                    replaceStr += Regex.Replace(match.Groups["value"].Value, "(?<alles>\\[\\*\\](?<text>.*?)$)", delegate (Match y)
                    {
                        return $"- {y.Groups["text"].Value}";
                    }, RegexOptions.Multiline);
                    break;
                case "phon":
                    // The phon annotation follows the word in brackets; for example, content "cat"
                    // with '=' part "kæt" gives "cat [kæt]".
                    replaceStr += $"{match.Groups["value"].Value} [{match.Groups["bbCodeAtributes"].Value}]";
                    break;
                case "img":
                    // img, vid and dat produce nothing. lvid and audio are not listed, so they
                    // fall to the default and keep their content.
                    replaceStr += string.Empty;
                    break;
                case "vid":
                    replaceStr += string.Empty;
                    break;
                case "dat":
                    replaceStr += string.Empty;
                    break;
                case "sup":
                    // Superscript and subscript are spelled out with the words " hoch " and "
                    // index " in front of the content.
                    replaceStr += $" hoch {match.Groups["value"].Value}";
                    break;
                case "sub":
                    replaceStr += $" index {match.Groups["value"].Value}";
                    break;
                //deprecated
                case "de":
                    replaceStr += match.Groups["value"].Value;
                    break;
                case "en":
                    replaceStr += string.Empty;
                    break;
                case "select":
                    // A select tag is replaced by the word " Platzhalter " instead of its content.
                    replaceStr += " Platzhalter ";
                    break;
                default:
                    replaceStr += match.Groups["value"].Value;
                    break;
            }

            return replaceStr;
        }
        catch (Exception ex)
        {
            await Context.ReportException(new BBCodeConverterException(match, innerException: ex));
            // On failure the character before the tag and the tag content are returned.
            return match?.Groups["start"]?.Value + match?.Groups["value"]?.Value;
        }
    }

    /// <summary>
    /// Removes every span from one '#' to the next, inclusive, until fewer than two '#' remain. "a
    /// #x.png# b" becomes "a  b" and then "a  b" after Trim. Any pair is removed, not only media
    /// markers: "#1 and #2" becomes "2".
    /// </summary>
    public static string ConvertDeprecatedTagsToText(string inputText)
    {
        //remove media tags (fileatt's)

        while (inputText.IndexOf('#') < inputText.LastIndexOf('#'))
        {
            int firstIndex = inputText.IndexOf('#');
            inputText = $"{inputText.AsSpan(0, firstIndex)}{inputText.AsSpan(inputText.IndexOf('#', firstIndex + 1) + 1)}";
        }

        return inputText.Trim();
    }

    public bool ContainsBbCode(string text)
    {
        // Any single '#' counts, so text that only contains a hash sign is also reported as
        // markup.
        if (BBCodeRegex().IsMatch(text) || text.Contains('#'))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns only a play button, not the text. Its click handler passes the plain text of the
    /// markup to textToSpeechAction.
    /// </summary>
    public async Task<string> ToTextToSpeech(string textToSpeech)
    {
        if (string.IsNullOrWhiteSpace(textToSpeech))
        {
            return string.Empty;
        }

        // Line breaks and double quotes are removed because the text is placed inside a
        // double-quoted script string; single quotes become &#39; because the onclick attribute is
        // single-quoted.
        string plainTextToSpeech = (await ConvertBBCodeToText(textToSpeech))
            .Replace("\r", "")
            .Replace("\n", "")
            .Replace("\"", "")
            .Replace("'", "&#39;");

        // The play icon comes from the same image resource that phon and read use.
        byte[] voice = await Context.GetResourceByte(ResourcenType.Bild, "FragePlaySound");

        var button = $"<img class='vorlesen-img noAction' " +
                     $"onclick='javascript:invokeCSCode(\"textToSpeechAction\",\"{plainTextToSpeech}\");return false;' " +
                     $"alt='play' " +
                     $"src='data:image/png;base64,{Convert.ToBase64String(voice)}'></img>";

        return button;
    }

    /// <summary>
    /// Returns a string that is formatted to be displayed in the "Prüfungsmodus" exam mode.
    /// </summary>
    /// <param name="text">Original string</param>
    /// <returns></returns>
    public string ToPruefungsmodusInfoText(string text)
    {
        // Only the exact lowercase b, i and u tags are affected. A closing [/b] becomes a colon,
        // so "[b]Zeit[/b] 30 min" becomes "Zeit: 30 min", and all other tags are left as they are.
        StringBuilder sb = new StringBuilder(text);

        //remove some common bbcodes
        return sb.Replace("[b]", "")
            .Replace("[/b]", ":")
            .Replace("[i]", "")
            .Replace("[/i]", "")
            .Replace("[u]", "")
            .Replace("[/u]", "").ToString();
    }

    /// <summary>
    /// matches the bbCode beginning tag with optianal atributes and <see href="https://tool.lmm.io/bbcode/#playground">bbCode tool</see>
    /// </summary>
    [GeneratedRegex("(?<start>[^\\\\]|^|)(?<alles>\\[\\s*(?<bbCode>[A-Za-zöäü]*)\\s*(=\\s*(?<bbCodeAtributes>(((?<=\\\\)\\[)|[^\\[\\>\\s])+)\\s*|)(\\s+(?<htmlAttributes>(((?<=\\\\)\\[)|[^\\[\\>])+)|)\\](?<value>(((?<=\\\\)\\[)|[^\\[])*?)\\[\\s*\\/\\s*\\k<bbCode>\\s*\\])")]
    private static partial Regex BBCodeRegex();

    /// <summary>
    /// matches the line breaks
    /// </summary>
    [GeneratedRegex("(\\r\\n|\\r|\\n)")]
    private static partial Regex NewLineRegex();

    /// <summary>
    /// matches the link from a href
    /// </summary>
    [GeneratedRegex("href=\"(.*)\"")]
    private static partial Regex ExtractHtmlLink();
}
