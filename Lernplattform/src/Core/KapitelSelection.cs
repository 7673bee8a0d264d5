/*
 * A named selection of Kapitel ids in which the HashSet keeps each id at most once.
 */
using System.Collections.Generic;

namespace Lernplattform.Core
{
    public class KapitelSelection
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public HashSet<string> KapitelIds { get; set; } = [];
    }
}
