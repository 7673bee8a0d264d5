/*
 * Store identifiers with implicit values: iTunes is 0, GooglePlay is 1.
 */
namespace Lernplattform.Core;

public enum StoreType
{
    iTunes,
    GooglePlay
}
