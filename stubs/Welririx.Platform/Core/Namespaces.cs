// Stand-in for the Welririx platform: namespaces the module imports, UrlCombine and IAddress. Not the real product.
namespace Welririx.Core.AppletSupport
{
    /// <summary>Marks the namespace; the stand-in has nothing else in it.</summary>
    public static class AppletSupportNamespace
    {
    }
}

namespace Welririx.Core.Serializable
{
    public static class SerializableNamespace
    {
    }
}

namespace Welririx.Core.Localization
{
    public static class LocalizationNamespace
    {
    }
}

namespace Welririx.Core.Prefs.CoreApp
{
    public static class CoreAppPrefsNamespace
    {
    }
}

namespace Welririx.UI.Criteria
{
    public static class CriteriaNamespace
    {
    }
}

namespace Welririx.UI.Web.ValidationFramework
{
    public static class ValidationFrameworkNamespace
    {
    }
}

namespace Welririx.Property
{
    /// <summary>A component that is an address (the module only tests for it).</summary>
    public interface IAddress
    {
    }
}

namespace Welririx.Core.Web
{
    public static class HttpUtility
    {
        /// <summary>Joins two URL parts with exactly one "/".</summary>
        public static string UrlCombine(string first, string second)
        {
            first = first ?? "";
            second = second ?? "";
            if (first.Length == 0)
            {
                return second;
            }
            if (second.Length == 0)
            {
                return first;
            }
            return first.TrimEnd('/') + "/" + second.TrimStart('/');
        }
    }
}
