/*
 * Maps the Setting table for sqlite-net with one Key per row and optional Thema and Gebiet ids.
 * The value is held as bytes in NewValue, and the string Value is marked Obsolete.
 */
using SQLite;
using System;

namespace Lernplattform.Core
{
	[Table("Setting")]
	public class Setting
	{
		/// <summary>
		/// Each new instance gets a fresh GUID string as its primary key.
		/// </summary>
		[PrimaryKey, NotNull] public string obj_id { get; set; } = Guid.NewGuid().ToString();
        public string Key { get; set; } = string.Empty;
        [Obsolete]public string Value { get; set; } = string.Empty;
        public string? Thema_id {get;set;}
        public string? Gebiet_Id {get;set;}
        public byte[]? NewValue {get;set;}
	}
}
