namespace Lernplattform.Core
{
    /// <summary>
    /// Represents types of app resources, including assets, UI, and i18n.
    /// Used to specify resource kind when loading content via IHelper.
    /// </summary>
    public enum ResourcenType
    {
        /// <summary>
        /// General application asset resource (e.g. embedded files or images).
        /// </summary>
        Asstes,
        /// <summary>
        /// UI-related resources (e.g. HTML files, JS/CSS assets, or other web-visible UI).
        /// </summary>
        UserInterface,
        /// <summary>
        /// Internationalization (i18n) resources for all supported languages.
        /// </summary>
        I18n,
        /// <summary>
        /// Kinds of resource a registered resource can hold.
        /// </summary>
        Text,
        XAML,
        Font,
        Image,
        HtmlResource,
        Language = Text,
        Vocabulary = Text,
        Txt = Text,
        Style = XAML,
        XamlStyle = XAML,
        Bild = Image,
        Images = Image,
        getImg = Image,
        ImageSource = Image,
        CSSFragelernenStyle = HtmlResource,
        TTFFragelernenRes = Font
    }
}
