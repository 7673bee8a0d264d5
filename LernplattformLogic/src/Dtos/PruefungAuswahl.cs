/*
 * Pairs an integer Id with a Name that defaults to empty, not null.
 */
namespace Lernplattform.Logic.Dtos
{
    public class PruefungAuswahl
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
