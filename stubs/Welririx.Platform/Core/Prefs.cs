// Stand-in for the Welririx platform: dashboard ("My Welririx") item preferences. Not the real product.
using System;

namespace Welririx.Core.Prefs
{
    [Serializable]
    public class MyWelririxItemUserConfig
    {
        public MyWelririxItemUserConfig()
        {
            Title = "";
            ConfigName = "";
        }

        public MyWelririxItemUserConfig(string configName, string title, int refreshRate)
        {
            ConfigName = configName ?? "";
            Title = title ?? "";
            RefreshRate = refreshRate;
        }

        public string Title { get; set; }

        public int RefreshRate { get; set; }

        public string ConfigName { get; set; }
    }

    public interface IMyWelririxPreferenceApplet
    {
    }
}
