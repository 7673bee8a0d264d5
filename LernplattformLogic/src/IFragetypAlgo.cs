/*
 * Declares one question type's handling: rendering HTML from a FrageState, recording input and
 * checking answers, and reading the question aloud and processing voice input.
 */
using System.Threading;
using System.Threading.Tasks;
using Lernplattform.Core;

namespace Lernplattform.Logic
{
    public interface IFragetypAlgo
    {
        Task<string> GetFrageHtml(FrageState frageState);
        void SetUserInput(FrageState frageState, string resolveParams);
        /// <summary>
        /// One overload takes resolveParams and the other takes only the FrageState.
        /// </summary>
        void CheckAnswer(FrageState frageState, string resolveParams);
        void CheckAnswer(FrageState frageState);

        Task ReadQuestion(FrageState frageState, CancellationToken cancellationToken);
        bool ProcessVoiceInput(string resolveParams, FrageState frageState, CancellationToken cancellationToken);
        Task VoiceResolveAnswer(FrageState frageState);
    }
}
