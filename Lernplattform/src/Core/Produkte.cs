/*
 * A plain data object holding the Gekauft and IsSynced flags together with a DatabaseId and a
 * StoreKey.
 */
namespace Lernplattform.Core;

public class Produkte
{
    public bool Gekauft { get; set; }
    public string DatabaseId { get; set; } = string.Empty;
    public bool IsSynced { get; set; }
    public string StoreKey { get; set; } = string.Empty;
}
