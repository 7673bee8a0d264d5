/*
 * Declares exam handling: drawing new exam questions for a topic, evaluating an ILernenAlgo for
 * it, the exam duration as an int, and predefined chapter and exam choices.
 */
using System.Threading.Tasks;
using Lernplattform.Core;
using System.Collections.Generic;
using Lernplattform.Database;
using Lernplattform.Logic.Dtos;

namespace Lernplattform.Logic
{
    public interface IPruefungFunc
    {
        Task<List<Frage>> GetNewPruefungsFragen(Thema thema);
        Task<bool> PruefungAuswerten(Thema thema, ILernenAlgo pruefungAlgo);
        Task<int> GetPruefungsdauer(Thema thema);
        List<KapitelSelection> GetPredefinedKapitels();
        List<PruefungAuswahl> GetPruefungAuswahl();
    }
}
