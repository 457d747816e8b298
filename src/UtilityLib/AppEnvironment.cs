namespace DSS.UtilityLib
{
    /// <summary>Environment of the running program.</summary>
    public static class AppEnvironment
    {
        private static ComponentType componentType = ComponentType.None;

        /// <summary>Sets the module that is running; the program does it once at start.</summary>
        public static void SetComponentType(ComponentType type)
        {
            componentType = type;
        }

        /// <summary>Module that is running (None until set).</summary>
        public static ComponentType GetComponentType()
        {
            return componentType;
        }
    }
}
