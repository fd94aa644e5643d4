// Stand-in for the host program's translation helper, which cannot be had here: there is no
// translation catalogue, so the text comes back as it is given.
namespace Geosoft.GX.Controls.Helpers
{
    public class TranslateClass
    {
        /// <summary>
        /// Text shown to a person.
        /// </summary>
        protected static string _(string text) { return text; }

        /// <summary>
        /// Text not to translate.
        /// </summary>
        protected static string _n(string text) { return text; }
    }
}

// The host's modelling and GX namespaces, which the project's files import without calling
// anything in them.
namespace Geosoft.GmsCoreGx3d
{
    internal static class Namespace { }
}

namespace Geosoft.GxNet
{
    internal static class Namespace { }
}
