/*
 * Maps a TheorieKapitel row for sqlite-net. Column attributes bind HasUnterkapitel, IsAktiv and
 * Thema_id to camel-case or lower-case columns.
 */
using SQLite;

namespace Lernplattform.Core;

public class TheorieKapitel
{
    [PrimaryKey, NotNull]
	public string obj_id { get; set; } = string.Empty;
	public int Nr {get; set; }
	[Column("hasUnterkapitel")]
	public bool HasUnterkapitel {get;set;}
	[Column("isAktiv")]
	public bool IsAktiv {get;set;}
	public string Bezeichnung { get; set; } = string.Empty;
	[Column("thema_id")]
	public string Thema_id {get; set; } = string.Empty;
}
