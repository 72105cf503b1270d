/*
 * Shares one dictionary of the application's appSettings, built on the first read of Default and
 * then reused, with an integer getter that returns the given default as a fallback.
 */
using System.Configuration;

namespace g
{
    class xcfg : xdic
    {
        static xcfg _default = null;

        public static xcfg Default
        {
            get
            {
                if (_default == null)
                {
                    var cfg = new xcfg();
                    foreach (string key in ConfigurationManager.AppSettings.AllKeys)
                    {
                        cfg[key] = ConfigurationManager.AppSettings[key];
                    }
                    _default = cfg;
                }
                return _default;
            }
        }

        public int GetInt32(string name, int defval)
        {
            return GetValue<int>(name, defval, int.TryParse);
        }
    }
}
