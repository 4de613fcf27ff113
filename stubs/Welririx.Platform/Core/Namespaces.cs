// Stand-in for the Welririx platform: namespaces the module imports, UrlCombine and IAddress. Not the real product.
namespace Welririx.Core.AppletSupport
{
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
    public interface IAddress
    {
    }
}

namespace Welririx.Core.Web
{
    public static class HttpUtility
    {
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
