using System.Collections.Generic;

namespace DSS.DSSLogger
{
    /// <summary>Whether logging is switched on, per module. Off until switched on.</summary>
    public static class LogManager
    {
        private static readonly HashSet<ComponentType> enabled = new HashSet<ComponentType>();

        /// <summary>Switches the logging of a module on or off.</summary>
        public static void SetEnableLogging(ComponentType type, bool enable)
        {
            lock (enabled)
            {
                if (enable)
                {
                    enabled.Add(type);
                }
                else
                {
                    enabled.Remove(type);
                }
            }
        }

        /// <summary>True when the logging of the module is switched on.</summary>
        public static bool IsEnableLogging(ComponentType type)
        {
            lock (enabled)
            {
                return enabled.Contains(type);
            }
        }
    }
}
