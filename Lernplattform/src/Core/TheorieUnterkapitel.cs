/*
 * Maps a TheorieUnterkapitel row for sqlite-net with Oberkapitel and Thema_id strings, the latter
 * stored in column thema_id.
 */
using SQLite;

namespace Lernplattform.Core;

public class TheorieUnterkapitel
{
    [PrimaryKey, NotNull]
	public string obj_id { get; set; } = string.Empty;
	public int Nr {get; set; }
	public string Oberkapitel { get; set; } = string.Empty;
	public string Bezeichnung { get; set; } = string.Empty;
	[Column("thema_id")]
	public string Thema_id {get; set; } = string.Empty;
}
