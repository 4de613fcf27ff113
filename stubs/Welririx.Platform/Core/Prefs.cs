// Stand-in for the Welririx platform: dashboard ("My Welririx") item preferences. Not the real product.
using System;

namespace Welririx.Core.Prefs
{
    /// <summary>The settings of one dashboard item, given to its preference applet.</summary>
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

        /// <summary>Refresh interval in minutes (0 = never).</summary>
        public int RefreshRate { get; set; }

        public string ConfigName { get; set; }
    }

    /// <summary>An applet that edits the preferences of a dashboard item.</summary>
    public interface IMyWelririxPreferenceApplet
    {
    }
}
