/*
 * Maps a Theorie row for sqlite-net that links a Text to its Thema, TheorieKapitel and
 * TheorieUnterkapitel by id strings. The property thema_id is lower case itself and needs no
 * Column attribute.
 */
using SQLite;

namespace Lernplattform.Core;

public class Theorie
{
    [PrimaryKey, NotNull]
	public string obj_id { get; set; } = string.Empty;
	public int Nr {get; set; }
	public string thema_id {get; set; } = string.Empty;
	public string TheorieKapitelID {get; set; } = string.Empty;
	public string TheorieUnterkapitelID {get; set; } = string.Empty;
	public string Bezeichnung { get; set; } = string.Empty;
	public string Text { get; set; } = string.Empty;
}
