/*
 * Three kinds: a normal Thema, one with sub-Themas, or a sub-Thema itself.
 */
namespace Lernplattform.Maui
{
    public enum ThemaType
    {
        NormalThema,
        HasSubThema,
        IsSubThema
    }
}
