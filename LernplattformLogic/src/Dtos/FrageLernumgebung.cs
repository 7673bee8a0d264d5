/*
 * Holds one question's score, due flag, question id and follow-up date.
 */
using System;
using Lernplattform.Core;
using Lernplattform.Database;

namespace Lernplattform.Logic.Dtos
{
	public class FrageLernumgebung
	{
		public double Score { get; set; }
		public bool IsFaellig { get; set; }
		public string frage_id { get; set; } = "";
		/// <summary>
		/// DateTime.MinValue sorts before any real date until one is assigned.
		/// </summary>
		public DateTime FollowUpDate { get; set; } = DateTime.MinValue;
    }
}
