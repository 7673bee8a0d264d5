namespace Lernplattform.Logic;

/// <summary>
/// Sound output of the device; the platform part implements it.
/// </summary>
public interface ISoundFunc
{
}
