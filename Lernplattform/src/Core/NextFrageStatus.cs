/*
 * Outcome of asking for the next question: None, where it came from, or AlleFragenGelernt.
 */
namespace Lernplattform.Core;

public enum NextFrageStatus
{
    None,
    FrageGeladenAusListe,
    FrageGeladenAusFaelligenFragen,
    FrageGeladenAusNichtFaelligenFragen,
    AlleFragenGelernt
}
