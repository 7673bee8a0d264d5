/*
 * Lifetime options for a service; Singleton shares PreloadSingelton's value, so both compare
 * equal.
 */
namespace Lernplattform.Core;

public enum ServiceType
{
    PreloadSingelton,
    OnDemandSingeltion,
    Transient,
    Singleton = PreloadSingelton
}
