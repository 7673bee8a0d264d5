/*
 * Implements ISoundFunc on BasisFunc without adding any members of its own.
 */
using Lernplattform.Logic;

namespace Lernplattform.Maui;

public class SoundFunc : BasisFunc, ISoundFunc
{
}
