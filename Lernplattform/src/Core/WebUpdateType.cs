/*
 * Change kinds; Deleted and Updated alias Delete and Edit, so they compare equal.
 */
namespace Lernplattform.Core;

public enum WebUpdateType
{
    New,
    Edit,
    Delete,
    Deleted = Delete,
    Updated = Edit
}
