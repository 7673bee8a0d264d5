/*
 * Kinds of setting: Global, Gebiet or Thema, with implicit values 0 to 2.
 */
namespace Lernplattform.Core;

public enum SettingType
{
    Global,
    Gebiet,
    Thema
}
