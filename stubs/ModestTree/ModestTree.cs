// Stand-in for the two ModestTree members (shipped with Zenject) the game calls.
using System;

namespace ModestTree
{
    public static class Assert
    {
        public static void IsNotNull(object val, string message) { if (val == null) throw new Zenject.ZenjectException("Assert hit! Unexpected null value: " + message); }
    }

    public static class TypeExtensions
    {
        public static object GetDefaultValue(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
